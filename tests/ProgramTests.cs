using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace BorderlessFormStyleDemoApp.Tests
{
    // The program is started as the README says, from a copy of its output folder, under the display of the test run,
    // with the stand-in app.example server (stubs/server.py) as its proxy.
    public class ProgramTests : IClassFixture<ProgramTests.StandInServer>
    {
        static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        /// <summary>
        /// With BaseDirectory at Root/tests/bin/Debug/sub/, four levels up is Root, and this gives
        /// Root/src/BorderlessFormStyleDemoApp/bin/Debug/sub/, the app project's matching build
        /// folder.
        /// </summary>
        static readonly string OutputFolder = AppDomain.CurrentDomain.BaseDirectory.Replace(Path.Combine(Root, "tests"), Path.Combine(Root, "src", "BorderlessFormStyleDemoApp"));
        static readonly string ServerList = Path.Combine(Root, "stubs", "www", "update", "updlist.xml");
        const string Proxy = "http://127.0.0.1:8766";

        [Fact]
        public void Start_ShowsTheWindowAndKeepsRunning_WhenTheServersListIsTheSame()
        {
            using (var app = new RunningApp(true))
            {
                // NewUpdList.xml appearing marks the check as done; the three-second wait then
                // gives the app time to exit if it were going to.
                WaitFor(() => File.Exists(app.File("NewUpdList.xml")), "the update check after the page load");
                Thread.Sleep(3000);
                Assert.False(app.Process.HasExited);
                Assert.Equal(File.ReadAllText(ServerList), File.ReadAllText(app.File("updlist.xml")));
            }
        }

        [Fact]
        public void PageLoad_RunsTheUpdaterAndExits_WhenTheServersListIsNewer()
        {
            using (var app = new RunningApp(false))
            {
                // Without a matching list the app is expected to quit by itself within 30 seconds
                // with code 0.
                Assert.True(app.Process.WaitForExit(30000));
                Assert.Equal(0, app.Process.ExitCode);
                WaitFor(() => File.ReadAllText(app.File("updlist.xml")) == File.ReadAllText(ServerList), "update.exe to take the new list");
            }
        }

        [Fact]
        public void GetLocalXml_JoinsTheVersionsOfFilesDirectlyInFiles_InDocumentOrder()
        {
            var path = Path.GetTempFileName();
            // The expected result is "12": the two File elements directly under Files give 1 and
            // 2. The one inside Dir, the one under Other and the one directly under the root are
            // all left out.
            File.WriteAllText(path, "<r><Files><File Ver='1'/><Dir><File Ver='x'/></Dir><File Ver='2'/></Files><Other><File Ver='y'/></Other><File Ver='z'/></r>");
            Assert.Equal("12", 会员管理系统.Class.UpdateCls.getLocalXml(path));
            File.Delete(path);
        }

        [Fact]
        public void Down_SavesTheFileWhereTheDialogSays_AndTellsThePage()
        {
            using (var app = new RunningApp(true))
            {
                app.Call("my.down(\"http://app.example/update/updlist.xml\")", app.File("saved.xlsx"));
                WaitFor(() => app.Output.Contains("saysuccess('下载成功！')"), "saysuccess");
                Assert.Equal(File.ReadAllBytes(ServerList), File.ReadAllBytes(app.File("saved.xlsx")));

                // The chunked body holds a 5-byte chunk "12345" and a 3-byte chunk "abc", so the
                // saved file must read "12345abc".
                ServeOnce("Transfer-Encoding: chunked\r\n\r\n5\r\n12345\r\n3\r\nabc\r\n0\r\n\r\n");
                app.Call("my.down(\"http://127.0.0.1:8767/\")", app.File("chunked.xlsx"));
                // One saysuccess line from the first download and one from the second make two.
                WaitFor(() => app.Output.Count == 2, "saysuccess");
                Assert.Equal("12345abc", File.ReadAllText(app.File("chunked.xlsx")));
            }
        }

        [Fact]
        public void DownXml_TellsThePageTheServersError_AndACancelledDialogDoesNothing()
        {
            using (var app = new RunningApp(true))
            {
                app.Call("my.downxml(\"http://app.example/missing.xml\")", app.File("saved.xml"));
                WaitFor(() => app.Output.Any(), "sayerror");
                Assert.StartsWith("sayerror('The remote server returned an error: (404)", app.Output.Single());
                Assert.False(File.Exists(app.File("saved.xml")));

                // The header promises 10 bytes but only 5 are sent before the connection closes,
                // so the download must be reported as incomplete and no file kept.
                ServeOnce("Content-Length: 10\r\n\r\n12345");
                app.Call("my.downxml(\"http://127.0.0.1:8767/\")", app.File("short.xml"));
                WaitFor(() => app.Output.Count == 2, "sayerror");
                Assert.Equal("sayerror('下载不完整！')", app.Output.Last());
                Assert.False(File.Exists(app.File("short.xml")));

                // A null savePath presses Escape in the dialog. The count staying at 2 shows the
                // page is told nothing.
                app.Call("my.down(\"http://app.example/update/updlist.xml\")", null);
                Thread.Sleep(1000);
                Assert.Equal(2, app.Output.Count);
                Assert.False(File.Exists(app.File("销货清单模板.xlsx")));
            }
        }

        [Fact]
        public void OpenUrl_HandsHttpsToTheSystemBrowser_AndIgnoresOtherSchemes()
        {
            using (var app = new RunningApp(true))
            {
                var before = app.Errors.Count;
                app.Call("my.openurl(\"ftp://example.org/file\")");
                app.Call("my.openurl(\"https://example.org/\")");
                // Under Mono, opening the https address fails and writes one error line. The ftp
                // address must write nothing, so exactly one new line is expected.
                WaitFor(() => app.Errors.Count > before, "Process.Start's error: Mono cannot shell-open a url");
                Thread.Sleep(1000);
                Assert.Equal(before + 1, app.Errors.Count);
            }
        }

        // Answers one request on 127.0.0.1:8767 (no proxy takes the loopback address) with a 200 response's headers and body, then closes the connection.
        static void ServeOnce(string rest)
        {
            // Each call binds port 8767 again, so the next ServeOnce can start only after this
            // listener has stopped.
            var listener = new TcpListener(IPAddress.Loopback, 8767);
            listener.Start();
            new Thread(() =>
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var reader = new StreamReader(client.GetStream());
                    // Reads the request's header lines up to the blank line that ends them,
                    // without parsing them.
                    while (!string.IsNullOrEmpty(reader.ReadLine()))
                    {
                    }
                    var response = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\n" + rest);
                    client.GetStream().Write(response, 0, response.Length);
                }
                listener.Stop();
            }) { IsBackground = true }.Start();
        }

        static void WaitFor(Func<bool> condition, string what)
        {
            // IO and socket exceptions count as "not yet", for example a file still being written
            // or a server not yet listening. With 200 ms steps this gives 150 tries before the
            // timeout.
            for (var waited = 0; waited < 30000; waited += 200)
            {
                try
                {
                    if (condition())
                        return;
                }
                catch (IOException)
                {
                }
                catch (SocketException)
                {
                }
                Thread.Sleep(200);
            }
            throw new TimeoutException("waited for " + what);
        }

        static string[] WindowNames()
        {
            // The pattern "." matches every window with a non-empty name, and %@ makes
            // getwindowname print the name of each match, one per line.
            var xdotool = Xdotool("search --name . getwindowname %@");
            var names = xdotool.StandardOutput.ReadToEnd().Split('\n');
            xdotool.WaitForExit();
            return names;
        }

        static Process Xdotool(string arguments)
        {
            return Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 });
        }

        public sealed class StandInServer : IDisposable
        {
            /// <summary>
            /// Port 8766 here must match the Proxy constant.
            /// </summary>
            readonly Process server = Process.Start("python3", "\"" + Path.Combine(Root, "stubs", "server.py") + "\" 8766");

            public StandInServer()
            {
                // The TcpClient constructor throws a SocketException until the server listens, and
                // WaitFor retries on that.
                WaitFor(() => { new TcpClient("127.0.0.1", 8766).Close(); return true; }, "the stand-in server");
            }

            public void Dispose()
            {
                server.Kill();
            }
        }

        sealed class RunningApp : IDisposable
        {
            /// <summary>
            /// A new GUID folder per run keeps runs from sharing files such as updlist.xml.
            /// </summary>
            readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            public readonly Process Process;
            public readonly ConcurrentQueue<string> Output = new ConcurrentQueue<string>(), Errors = new ConcurrentQueue<string>();

            public RunningApp(bool sameVersions)
            {
                Directory.CreateDirectory(folder);
                // Only top-level files are copied; subfolders of the output folder are not.
                foreach (var file in Directory.GetFiles(OutputFolder))
                    System.IO.File.Copy(file, File(Path.GetFileName(file)));
                // Copying the server's list makes the local versions equal, so the app stays open.
                // Otherwise the folder keeps its own updlist.xml, which the update test expects to
                // differ.
                if (sameVersions)
                    System.IO.File.Copy(ServerList, File("updlist.xml"), true);
                var start = new ProcessStartInfo("mono", "BorderlessFormStyleDemoApp.exe") { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, StandardOutputEncoding = Encoding.UTF8 };
                // MONO_IOMAP=all has Mono ignore case in file names and accept backslashes in
                // paths.
                start.EnvironmentVariables["MONO_IOMAP"] = "all";
                start.EnvironmentVariables["http_proxy"] = Proxy;
                Process = Process.Start(start);
                Process.OutputDataReceived += (sender, e) => { if (e.Data != null) Output.Enqueue(e.Data); };
                Process.ErrorDataReceived += (sender, e) => { if (e.Data != null) Errors.Enqueue(e.Data); };
                Process.BeginOutputReadLine();
                Process.BeginErrorReadLine();
                // Only the staying app is waited for, since the updating one may exit before its
                // window shows.
                if (sameVersions)
                    WaitFor(() => WindowNames().Contains("华思开票清单导入助手(航天信息版)"), "the main window");
            }

            public string File(string name)
            {
                return Path.Combine(folder, name);
            }

            // Calls the page's object as the page would; where savePath is given, or null, the save dialog is answered or cancelled.
            public void Call(string call, string savePath = "")
            {
                Process.StandardInput.WriteLine(call);
                Process.StandardInput.Flush();
                // The default "" means no save dialog is expected, so the call is sent and nothing
                // more is done.
                if (savePath == "")
                    return;
                WaitFor(() => WindowNames().Contains("选择保存的路径"), "the save dialog");
                if (savePath != null)
                    Xdotool("type " + savePath).WaitForExit();
                Xdotool(savePath == null ? "key Escape" : "key Return").WaitForExit();
                WaitFor(() => !WindowNames().Contains("选择保存的路径"), "the save dialog to close");
            }

            public void Dispose()
            {
                // Kill throws on an exited process, hence the check. WaitForExit makes sure the
                // process is gone before its folder is deleted.
                if (!Process.HasExited)
                    Process.Kill();
                Process.WaitForExit();
                Directory.Delete(folder, true);
            }
        }
    }
}
