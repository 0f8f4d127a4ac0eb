/*
 * Stand-in for Windows' SQL Server ODBC driver ("SQL Server"), which can't be had on these
 * machines. It holds only what unixODBC's driver manager and evvoNo's Odbc.GetServers call: the
 * environment and connection handles and SQLBrowseConnect, which asks the SQL Server Browser on
 * 127.0.0.1 (UDP 1434, SSRP CLNT_UCAST_EX) for its instances, as the Windows driver does on the
 * network, and lists them: a default instance by its server name, a named one as server\instance.
 */
#include <arpa/inet.h>
#include <poll.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>
#include <sql.h>
#include <sqlext.h>

#define BROWSER_PORT 1434
#define WAIT_MS 1000

SQLRETURN SQL_API SQLAllocHandle(SQLSMALLINT type, SQLHANDLE input, SQLHANDLE *output)
{
    (void)input;
    if (type != SQL_HANDLE_ENV && type != SQL_HANDLE_DBC)
        return SQL_ERROR;
    *output = calloc(1, 16);
    return *output ? SQL_SUCCESS : SQL_ERROR;
}

SQLRETURN SQL_API SQLFreeHandle(SQLSMALLINT type, SQLHANDLE handle)
{
    (void)type;
    free(handle);
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLSetEnvAttr(SQLHENV env, SQLINTEGER attribute, SQLPOINTER value, SQLINTEGER length)
{
    (void)env; (void)attribute; (void)value; (void)length;
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLDisconnect(SQLHDBC dbc)
{
    (void)dbc;
    return SQL_SUCCESS;
}

/* Appends the instances of one SSRP answer ("ServerName;H;InstanceName;I;...;;...") to list. */
static void add_instances(const char *answer, char *list, size_t size)
{
    const char *record = answer;
    while (*record) {
        char server[256] = "", instance[256] = "", name[520];
        const char *end = strstr(record, ";;");
        const char *field = record;
        size_t length = end ? (size_t)(end - record) : strlen(record);
        while (field < record + length) {
            const char *key_end = memchr(field, ';', record + length - field);
            const char *value, *value_end;
            if (!key_end)
                break;
            value = key_end + 1;
            value_end = memchr(value, ';', record + length - value);
            if (!value_end)
                value_end = record + length;
            if (key_end - field == 10 && strncmp(field, "ServerName", 10) == 0)
                snprintf(server, sizeof server, "%.*s", (int)(value_end - value), value);
            else if (key_end - field == 12 && strncmp(field, "InstanceName", 12) == 0)
                snprintf(instance, sizeof instance, "%.*s", (int)(value_end - value), value);
            field = value_end + 1;
        }
        if (*server) {
            if (*instance && strcasecmp(instance, "MSSQLSERVER") != 0)
                snprintf(name, sizeof name, "%s\\%s", server, instance);
            else
                snprintf(name, sizeof name, "%s", server);
            if (strlen(list) + strlen(name) + 2 < size) {
                if (*list)
                    strcat(list, ",");
                strcat(list, name);
            }
        }
        if (!end)
            break;
        record = end + 2;
    }
}

/* Asks the SQL Server Browser for its instances and answers with the next browse level. */
SQLRETURN SQL_API SQLBrowseConnect(SQLHDBC dbc, SQLCHAR *in, SQLSMALLINT in_length,
                                   SQLCHAR *out, SQLSMALLINT out_max, SQLSMALLINT *out_length)
{
    char servers[4096] = "", result[4300];
    unsigned char request = 0x03, answer[65536];
    struct sockaddr_in browser;
    struct pollfd wait;
    int sock = socket(AF_INET, SOCK_DGRAM, 0);
    size_t length;
    (void)dbc; (void)in; (void)in_length;

    memset(&browser, 0, sizeof browser);
    browser.sin_family = AF_INET;
    browser.sin_port = htons(BROWSER_PORT);
    browser.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    if (sock >= 0 && sendto(sock, &request, 1, 0, (struct sockaddr *)&browser, sizeof browser) == 1) {
        wait.fd = sock;
        wait.events = POLLIN;
        while (poll(&wait, 1, WAIT_MS) > 0) {
            ssize_t received = recv(sock, answer, sizeof answer - 1, 0);
            if (received >= 3 && answer[0] == 0x05) {
                size_t size = answer[1] | (answer[2] << 8);
                if (size > (size_t)received - 3)
                    size = (size_t)received - 3;
                answer[3 + size] = '\0';
                add_instances((const char *)answer + 3, servers, sizeof servers);
            }
        }
    }
    if (sock >= 0)
        close(sock);
    if (*servers)
        snprintf(result, sizeof result, "SERVER:Server={%s};UID:Login ID=?;PWD:Password=?;*APP:AppName=?;*WSID:WorkStation ID=?", servers);
    else
        snprintf(result, sizeof result, "SERVER:Server=?;UID:Login ID=?;PWD:Password=?;*APP:AppName=?;*WSID:WorkStation ID=?");
    length = strlen(result);
    if (out && out_max > 0)
        snprintf((char *)out, (size_t)out_max, "%s", result);
    if (out_length)
        *out_length = (SQLSMALLINT)length;
    return SQL_NEED_DATA;
}
