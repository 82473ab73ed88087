/*
 * Every test works in its own temporary copy of the test output folder, and xUnit builds a new
 * instance for each test. The constructor fills that folder and starts an HTTP listener on a free
 * loopback port, whose background thread serves the bytes in served. A test must therefore set
 * served before it launches TelraTia.exe under mono with a download URL and a program to restart.
 * It then checks the files, the windows found with xdotool and the updater's log. Dispose kills
 * any process still running, stops the listener and deletes the folder.
 */
namespace Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using ICSharpCode.SharpZipLib.Zip;
    using Xunit;

    // Runs TelraTia.exe as its user does, from a copy of its output folder, against this test's
    // own HTTP server on 127.0.0.1, under the display that xvfb-run gives.
    public class UpdaterTests : IDisposable
    {
        string dir = Path.Combine(Path.GetTempPath(), "telratia-" + Guid.NewGuid().ToString("N"));
        HttpListener server = new HttpListener();
        string url;
        byte[] served;
        List<Process> started = new List<Process>();

        public UpdaterTests()
        {
            Directory.CreateDirectory(dir);
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            // Binding to port 0 makes the system choose a free port, which is read and released so
            // that the HttpListener prefix can take it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            server.Prefixes.Add(url);
            server.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            foreach (Process process in started.Where(p => !p.HasExited))
                process.Kill();
            server.Stop();
            Directory.Delete(dir, true);
        }

        void Serve()
        {
            try
            {
                // GetContext blocks for each request in turn, so the loop only ends by the
                // exception it raises once Dispose stops the listener.
                while (true)
                {
                    HttpListenerContext context = server.GetContext();
                    // Only this path gets the zip; any other, such as missing.zip, answers 404 so
                    // that the download fails.
                    if (context.Request.Url.AbsolutePath == "/update.zip")
                        context.Response.OutputStream.Write(served, 0, served.Length);
                    else
                        context.Response.StatusCode = 404;
                    context.Response.Close();
                }
            }
            catch (Exception) { } // the server was stopped
        }

        Process Start(string file, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, WorkingDirectory = dir };
            // MONO_IOMAP=all asks Mono to map Windows-style paths, such as backslashes or
            // differing letter case, onto this file system.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Every process is kept so that Dispose can kill those still running.
            started.Add(Process.Start(info));
            return started.Last();
        }

        Process Updater(string arguments)
        {
            return Start("mono", "TelraTia.exe " + arguments);
        }

        /// <summary>
        /// Arguments come in pairs, entry name then its text; the zip stream is closed before
        /// ToArray so that the archive is finished.
        /// </summary>
        static byte[] Zip(params string[] namesAndContents)
        {
            MemoryStream memory = new MemoryStream();
            using (ZipOutputStream zip = new ZipOutputStream(memory))
                for (int i = 0; i < namesAndContents.Length; i += 2)
                {
                    zip.PutNextEntry(new ZipEntry(namesAndContents[i]));
                    byte[] data = Encoding.UTF8.GetBytes(namesAndContents[i + 1]);
                    zip.Write(data, 0, data.Length);
                }
            return memory.ToArray();
        }

        /// <summary>
        /// Polls every 200 ms until done holds or the time runs out, then checks once more so a
        /// condition met at the limit still counts; with 20 seconds that is at most about 100
        /// checks.
        /// </summary>
        static bool WaitFor(Func<bool> done, int seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed.TotalSeconds < seconds)
                Thread.Sleep(200);
            return done();
        }

        /// <summary>
        /// Returns xdotool's trimmed output, which for a search is the matching window ids, or an
        /// empty string when none matches.
        /// </summary>
        static string Xdotool(string arguments)
        {
            Process xdotool = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            string output = xdotool.StandardOutput.ReadToEnd().Trim();
            xdotool.WaitForExit(5000);
            return output;
        }

        static string Window(string name)
        {
            // --name takes a regular expression, so ^Message$ matches only a window titled exactly
            // Message, while Software Updater matches any title containing it.
            return Xdotool("search --name \"" + name + "\"");
        }

        string Log
        {
            // The name carries today's day, English month abbreviation and two-digit year, so it
            // names a different file after midnight.
            get { return Path.Combine(dir, "ApplicationLog", "UpdaterLog_" + DateTime.Now.ToString("ddMMMyy", CultureInfo.GetCultureInfo("en-US")) + ".log"); }
        }

        string ReadLog()
        {
            try
            {
                // FileShare.ReadWrite lets the log be read while the updater may still have it
                // open; a missing or locked file reads as empty, so WaitFor keeps polling.
                using (FileStream stream = new FileStream(Log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    return new StreamReader(stream).ReadToEnd();
            }
            catch (IOException) { return ""; }
        }

        [Fact]
        public void UpdateInstallsTheZipOverItsFolderClosesAndRestartsTheProgram()
        {
            File.WriteAllText(Path.Combine(dir, "readme.txt"), "old");
            // The third entry points above the folder; the test expects the updater not to write
            // it there.
            served = Zip("readme.txt", "new", "sub/deep.txt", "deep", "../outside.txt", "outside");
            // The running program is a native one (Mono names a process by its first command-line
            // word); the one started again is a script of the same name in the updater's folder.
            Directory.CreateDirectory(Path.Combine(dir, "running"));
            File.Copy("/bin/sleep", Path.Combine(dir, "running", "telratia_prog"));
            // Sleeps 60 seconds, so it is still running when the updater has to close it.
            Process running = Start(Path.Combine(dir, "running", "telratia_prog"), "60");
            string program = Path.Combine(dir, "telratia_prog");
            // The script only creates the restarted marker, which proves the updater started it
            // again.
            File.WriteAllText(program, "#!/bin/sh\ntouch '" + dir + "/restarted'\n");
            // Without the execute bit the updater could not start the script.
            Start("chmod", "+x " + program).WaitForExit();

            // The updater takes the zip URL and the path of the program to restart.
            Assert.True(Updater(url + "update.zip " + program).WaitForExit(60000));
            Assert.Equal("new", File.ReadAllText(Path.Combine(dir, "readme.txt")));
            Assert.Equal("deep", File.ReadAllText(Path.Combine(dir, "sub", "deep.txt")));
            Assert.False(File.Exists(Path.Combine(dir, "outside.txt")));
            Assert.False(Directory.Exists(Path.Combine(dir, "Temp")));
            Assert.True(running.HasExited);
            Assert.True(WaitFor(() => File.Exists(Path.Combine(dir, "restarted")), 10));
        }

        [Fact]
        public void FailedDownloadKeepsTheWindowAndCancelRemovesTempAndExits()
        {
            Process updater = Updater(url + "missing.zip /bin/true");
            Assert.True(WaitFor(() => Window("Software Updater") != "", 20));
            // The pause shows that the updater stays open with its window instead of exiting on
            // the failed download.
            Thread.Sleep(3000);
            Assert.False(updater.HasExited);
            Assert.True(Directory.Exists(Path.Combine(dir, "Temp")));

            // Return presses the focused button of the updater window, which the test expects to
            // cancel.
            Xdotool("windowfocus --sync " + Window("Software Updater") + " key Return");
            Assert.True(updater.WaitForExit(10000));
            Assert.False(Directory.Exists(Path.Combine(dir, "Temp")));
        }

        [Fact]
        public void UnreadableZipIsLoggedAfterALogOfAMegabyteIsCutToItsNewerHalf()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Log));
            // Thirty thousand two-line entries come to more than a megabyte; afterwards the first
            // entries, such as old 10000, must be gone, the newest kept, and the log must still
            // start at an entry separator.
            File.WriteAllText(Log, string.Concat(Enumerable.Range(0, 30000).Select(i => "+++============================+++\nMessage : old " + i + "\n")));
            // Bytes that are no zip make extraction fail, which the updater logs from
            // oBgWorker_DoWork.
            served = Encoding.ASCII.GetBytes("this is no zip");

            Assert.True(Updater(url + "update.zip /bin/true").WaitForExit(60000));
            string log = ReadLog();
            Assert.StartsWith("+++=", log);
            Assert.DoesNotContain("old 10000\n", log);
            Assert.Contains("old 29999\n", log);
            Assert.Contains("Method : oBgWorker_DoWork", log);
        }

        [Fact]
        public void WrongStartShowsTheLoadingErrorAndLogsIt()
        {
            // With no arguments the updater fails while it is being built, so it shows a Message
            // box and logs from its constructor.
            Updater("");
            Assert.True(WaitFor(() => Window("^Message$") != "", 20));
            Assert.True(WaitFor(() => ReadLog().Contains("Method : .ctor"), 10));
        }

        [Fact]
        public void ProgramThatCannotBeStartedIsLoggedAndTheUpdaterExits()
        {
            served = Zip("readme.txt", "new");
            // The download succeeds but the program to restart does not exist, so the failure
            // comes when the background work completes.
            Process updater = Updater(url + "update.zip " + Path.Combine(dir, "missing"));
            Assert.True(WaitFor(() => Window("^Message$") != "", 40));
            Assert.True(WaitFor(() => ReadLog().Contains("Method : oBgWorker_RunWorkerCompleted"), 10));

            // Dismissing the message lets the updater exit.
            Xdotool("windowfocus --sync " + Window("^Message$") + " key Return");
            Assert.True(updater.WaitForExit(10000));
        }
    }
}
