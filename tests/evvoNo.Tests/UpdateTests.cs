/*
 * Runs the main window's update check from start to finish against a python3 HTTP server on a free
 * local port. Each test copies the test output into a fresh app folder and serves a www folder
 * holding updates.info (the offered version) and evvoNo.exe (the current exe plus Marker). It then
 * runs the exe under mono with /mainform and the server URL. After that it checks the exe, its
 * .bak and the .started file against the bytes read beforehand.
 */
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
    /// The update check at the main window's start, against a plain static server on this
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
            // Polls up to 100 times, 100 ms apart (about 10 seconds), until a TCP connect
            // succeeds. The process is returned even if the server never answered.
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

        /// <summary>
        /// The download is the old bytes followed by these, so the bytes past old.Length show
        /// whether the new file was swapped in.
        /// </summary>
        static readonly byte[] Marker = Encoding.ASCII.GetBytes("evvoNo 99");

        /// <summary>
        /// Starts the main window in a process of its own, from a copy of the tests' folder under root,
        /// while the update server offers that version and a new evvoNo.exe (the tests' exe and Marker);
        /// returns the exe's bytes from before.
        /// </summary>
        static byte[] StartWithUpdateOffered(string root, string version)
        {
            string app = Path.Combine(root, "app"), www = Path.Combine(root, "www");
            Directory.CreateDirectory(app);
            Directory.CreateDirectory(www);
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                File.Copy(file, Path.Combine(app, Path.GetFileName(file)));
            }
            string exe = Path.Combine(app, "evvoNo.Tests.exe");
            byte[] old = File.ReadAllBytes(exe);
            File.WriteAllBytes(Path.Combine(www, "evvoNo.exe"), old.Concat(Marker).ToArray());
            File.WriteAllText(Path.Combine(www, "updates.info"), version);
            int port = StandIn.FreePort();
            using (Process server = Serve(www, port))
            {
                try
                {
                    ProcessStartInfo psi = new ProcessStartInfo("mono", string.Format("\"{0}\" /mainform http://127.0.0.1:{1}/", exe, port));
                    psi.UseShellExecute = false;
                    using (Process child = Process.Start(psi))
                    {
                        // If the child is still running after 60 s, reading ExitCode throws
                        // instead of the assert failing.
                        child.WaitForExit(60000);
                        Assert.Equal(0, child.ExitCode);
                    }
                    // Waits up to 300 × 100 ms (about 30 seconds). Both tests expect the .started
                    // file whether or not an update was taken.
                    for (int i = 0; i < 300 && !File.Exists(exe + ".started"); i++)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                }
                finally
                {
                    // Runs in finally, so a failed assert still stops the python3 process.
                    server.Kill();
                }
            }
            return old;
        }

        [Fact]
        public void ANewerVersionIsDownloadedSwappedAndRestarted()
        {
            // The N-format GUID gives each run its own folder, so File.Copy, which doesn't
            // overwrite, never meets an existing file.
            string root = Path.Combine(Path.GetTempPath(), "evvono-update-" + Guid.NewGuid().ToString("N"));
            string exe = Path.Combine(root, "app", "evvoNo.Tests.exe");
            try
            {
                byte[] old = StartWithUpdateOffered(root, "99.0.0.0");

                Assert.True(File.Exists(exe + ".started"));
                // After a swap, the .bak holds exactly the pre-update bytes.
                Assert.Equal(old, File.ReadAllBytes(exe + ".bak"));
                Assert.Equal(Marker, File.ReadAllBytes(exe).Skip(old.Length).ToArray());
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void AnEqualVersionIsNotDownloaded()
        {
            string root = Path.Combine(Path.GetTempPath(), "evvono-update-" + Guid.NewGuid().ToString("N"));
            string exe = Path.Combine(root, "app", "evvoNo.Tests.exe");
            try
            {
                byte[] old = StartWithUpdateOffered(root, typeof(MainForm).Assembly.GetName().Version.ToString());

                Assert.True(File.Exists(exe + ".started"));
                // When the offered version equals the assembly's own, no backup is made and the
                // exe stays byte-for-byte the same.
                Assert.False(File.Exists(exe + ".bak"));
                Assert.Equal(old, File.ReadAllBytes(exe));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
