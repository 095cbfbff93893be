using System;
using System.Diagnostics;
using System.IO;

namespace NastavitveZaTS.Tests
{
    /// <summary>
    /// The real dnsmasq, in the foreground, from dnsmasq.conf; one for all the tests
    /// </summary>
    public class Dnsmasq : IDisposable
    {
        public static readonly String HOSTS_DIR = Path.Combine(AppContext.BaseDirectory, "hosts.d");   //read again when a file changes

        private Process m_process;

        public Dnsmasq()
        {
            Directory.CreateDirectory(HOSTS_DIR);
            ProcessStartInfo info = new ProcessStartInfo("/usr/sbin/dnsmasq");
            // In the foreground the started process is dnsmasq itself, so Kill stops the server.
            info.ArgumentList.Add("--keep-in-foreground");
            info.ArgumentList.Add("--conf-file=" + Path.Combine(AppContext.BaseDirectory, "dnsmasq.conf"));
            info.ArgumentList.Add("--hostsdir=" + HOSTS_DIR);
            info.RedirectStandardError = true;
            m_process = Process.Start(info);

            String last_line = "";
            String line;
            // Blocks until dnsmasq says it started; if standard error closes first, its last line
            // explains the failure.
            while ((line = m_process.StandardError.ReadLine()) != null)
            {
                if (line.Contains("started"))   //it says so once it listens
                    return;
                last_line = line;
            }
            throw new InvalidOperationException("dnsmasq did not start: " + last_line);
        }

        public void Dispose()
        {
            m_process.Kill();
            m_process.WaitForExit();
        }
    }
}
