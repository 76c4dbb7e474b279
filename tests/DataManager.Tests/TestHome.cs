/*
 * Builds throwaway application homes and runs a local HTTP server process, so the update tests
 * work against real folders and real network calls. TestHome creates a uniquely named temp folder
 * with PAD, forms, Partialforms and Images subfolders, optionally copies the sample files into
 * PAD, then fills its StartupInfo with the form and save lists found there. StandInServer copies
 * the same samples into its own temp data folder, writes a users file, starts server.py with
 * python3 on a free loopback port, waits for it to accept connections, and points the shared
 * baseurl setting at it. Both delete their folders on Dispose, and the assembly attribute runs
 * tests one at a time because they share that setting and the temp folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DataManager.Tests
{
    /// <summary>
    /// A temporary app home laid out as StartupUtils makes it, with the sample form set of the
    /// stand-in server in PAD.
    /// </summary>
    public sealed class TestHome : IDisposable
    {
        /// <summary>
        /// Nearest ancestor of the test binary folder that contains a "stubs" folder, found once
        /// per test process.
        /// </summary>
        public static readonly string Root = findRoot();
        public static readonly string SampleFiles = Path.Combine(Root, "stubs", "server", "files");
        public readonly StartupInfo Info = new StartupInfo();

        public TestHome(bool withSample = true)
        {
            Info.appdir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dm-" + Guid.NewGuid().ToString("N")));
            Info.paddir = Info.appdir.CreateSubdirectory("PAD");
            Info.formdir = Info.appdir.CreateSubdirectory("forms");
            Info.partialdir = Info.appdir.CreateSubdirectory("Partialforms");
            Info.imagedir = Info.appdir.CreateSubdirectory("Images");
            if (withSample)
            {
                foreach (string file in Directory.GetFiles(SampleFiles))
                {
                    File.Copy(file, Path.Combine(Info.paddir.FullName, Path.GetFileName(file)));
                }
            }
            // Loading runs after the copy, so initialForms lists the samples; with withSample
            // false both lists come from empty folders.
            Info.initialForms = StartupUtils.loadFormFiles(Info.paddir);
            Info.initialSaveFiles = StartupUtils.loadSaveFiles(Info.appdir, Info.formdir);
        }

        public FormProperties Form
        {
            // Each read parses 100.xml from PAD again, so it only works on a home built with the
            // sample set.
            get { return new FormProperties(new FileInfo(Path.Combine(Info.paddir.FullName, "100.xml"))); }
        }

        public void Dispose()
        {
            // Recursive delete also removes anything a test wrote into the subfolders.
            Info.appdir.Delete(true);
        }

        private static string findRoot()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up one parent at a time until a folder holding "stubs" is reached.
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
            {
                dir = dir.Parent;
            }
            return dir.FullName;
        }
    }

    /// <summary>
    /// The stand-in server on a free loopback port with its own data folder, and the program's
    /// base URL pointed at it.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        public const string SpecialUser = "d&mo";
        public const string SpecialPassword = "p+%=&x";
        public readonly string DataDir = Path.Combine(Path.GetTempPath(), "dm-server-" + Guid.NewGuid().ToString("N"));
        private readonly Process process;

        public StandInServer()
        {
            Directory.CreateDirectory(Path.Combine(DataDir, "files"));
            foreach (string file in Directory.GetFiles(TestHome.SampleFiles))
            {
                File.Copy(file, Path.Combine(DataDir, "files", Path.GetFileName(file)));
            }
            // The second user's name and password hold characters that form encoding must escape.
            File.WriteAllText(Path.Combine(DataDir, "users.txt"), "demo:demo\n" + SpecialUser + ":" + SpecialPassword + "\n");
            // The port is released before python binds it, so it is only free as of the moment it
            // was checked.
            int port = FreePort();
            process = Process.Start(new ProcessStartInfo("python3", string.Format("\"{0}\" {1} \"{2}\"", Path.Combine(TestHome.Root, "stubs", "server", "server.py"), port, DataDir)) { UseShellExecute = false });
            // Polls every 100 ms for up to 100 tries, about ten seconds; if the server never
            // answers, the constructor still goes on and sets baseurl.
            for (int i = 0; i < 100 && !listening(port); i++)
            {
                Thread.Sleep(100);
            }
            // Process-wide setting: every transport built after this talks to this server until
            // another test changes it.
            Properties.Settings.Default.baseurl = string.Format("http://127.0.0.1:{0}/", port);
        }

        public static int FreePort()
        {
            // Port 0 lets the operating system choose an unused port; LocalEndpoint holds the
            // chosen number only after Start.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public string Inbox
        {
            // Only a path; nothing here creates the folder.
            get { return Path.Combine(DataDir, "inbox"); }
        }

        private static bool listening(int port)
        {
            try
            {
                // A successful connect means the server is accepting; the using block closes the
                // connection straight away.
                using (new TcpClient("127.0.0.1", port))
                {
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            // WaitForExit after Kill lets the process end before its data folder is deleted.
            process.Kill();
            process.WaitForExit();
            Directory.Delete(DataDir, true);
        }
    }
}
