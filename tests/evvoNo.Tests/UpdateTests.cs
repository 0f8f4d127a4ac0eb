using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace evvoNo.Tests
{
    /// <summary>
    /// S2: the update check at the main window's start, against a plain static server on this
    /// machine standing in for the update server.
    /// </summary>
    public class UpdateTests
    {
        static Process Serve(string folder, int port)
        {
            ProcessStartInfo psi = new ProcessStartInfo("python3", string.Format("-m http.server {0} --bind 127.0.0.1 --directory \"{1}\"", port, folder));
            psi.UseShellExecute = false;
            psi.RedirectStandardError = true;
            Process server = Process.Start(psi);
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    break;
                }
                catch (SocketException)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
            return server;
        }

        [Fact]
        public void ANewerVersionIsDownloadedSwappedAndRestarted()
        {
            string root = Path.Combine(Path.GetTempPath(), "evvono-update-" + Guid.NewGuid().ToString("N"));
            string app = Path.Combine(root, "app"), www = Path.Combine(root, "www");
            Directory.CreateDirectory(app);
            Directory.CreateDirectory(www);
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                File.Copy(file, Path.Combine(app, Path.GetFileName(file)));
            }
            string exe = Path.Combine(app, "evvoNo.Tests.exe");
            byte[] old = File.ReadAllBytes(exe);
            byte[] marker = Encoding.ASCII.GetBytes("evvoNo 99");
            File.WriteAllBytes(Path.Combine(www, "evvoNo.exe"), old.Concat(marker).ToArray());
            File.WriteAllText(Path.Combine(www, "updates.info"), "99.0.0.0");
            int port = StandIn.FreePort();
            using (Process server = Serve(www, port))
            {
                try
                {
                    ProcessStartInfo psi = new ProcessStartInfo("mono", string.Format("\"{0}\" /mainform http://127.0.0.1:{1}/", exe, port));
                    psi.UseShellExecute = false;
                    using (Process child = Process.Start(psi))
                    {
                        child.WaitForExit(60000);
                        Assert.Equal(0, child.ExitCode);
                    }
                    for (int i = 0; i < 300 && !File.Exists(exe + ".started"); i++)
                    {
                        System.Threading.Thread.Sleep(100);
                    }

                    Assert.True(File.Exists(exe + ".started"));
                    Assert.Equal(old, File.ReadAllBytes(exe + ".bak"));
                    Assert.Equal(marker, File.ReadAllBytes(exe).Skip(old.Length).ToArray());
                }
                finally
                {
                    server.Kill();
                    Directory.Delete(root, true);
                }
            }
        }

        [Fact]
        public void AnEqualVersionStartsWithoutAsking()
        {
            string www = Path.Combine(Path.GetTempPath(), "evvono-www-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(www);
            File.WriteAllText(Path.Combine(www, "updates.info"), typeof(MainForm).Assembly.GetName().Version.ToString());
            int port = StandIn.FreePort();
            using (Process server = Serve(www, port))
            {
                try
                {
                    using (Dialogs dialogs = new Dialogs(Dialogs.Agree))
                    using (MainForm form = Window.Open(updateServer: "http://127.0.0.1:" + port + "/"))
                    {
                        Assert.Empty(dialogs.Texts);
                        Assert.True(form.Visible);
                    }
                }
                finally
                {
                    server.Kill();
                    Directory.Delete(www, true);
                }
            }
        }
    }
}
