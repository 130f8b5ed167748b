/*
 * Runs the built MD5Verification.exe under mono in a fresh temporary folder, typing keys after set
 * prompts. It then checks the components.json the program writes or the report it prints. Key B
 * builds a manifest, with Y for the production rules and N for the testing rules. Key Y checks
 * files against components.json, and when no local file exists it downloads one from the homeUrl
 * in AppConfig.json.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Drives the built MD5Verification.exe as a user does: in a client folder, under a
    /// pseudo-terminal (Console.ReadKey reads only a terminal under Mono), one key per prompt.
    /// </summary>
    public class MD5VerificationTests : IDisposable
    {
        /// <summary>
        /// Run looks for these prompts as exact ordinal substrings of the output, so they must
        /// match the program's text character for character.
        /// </summary>
        const string Ask = "校验阅卷易扫描客户端组件信息(Y/N):";
        const string AskAgain = "请输入正确关键字(Y/N):";
        const string AskProduction = "正式环境（Y/N）:";
        const string AskExit = "输入任意按键退出程序";

        /// <summary>
        /// xUnit makes a new instance for each fact, so every test gets its own folder, and Dispose
        /// removes it.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "md5v-" + Guid.NewGuid().ToString("N"));

        public MD5VerificationTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Creates parent folders so that nested names such as sub/deep/b.exe can be written.
        /// </summary>
        string Write(string name, string text)
        {
            string path = Path.Combine(dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Uppercase hex without dashes, the form the manifest's md5 values are compared in.
        /// </summary>
        static string Md5(string path)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(path))).Replace("-", "");
        }

        /// <summary>Types each key once the prompt before it has shown; returns all output.</summary>
        string Run(params string[] promptThenKey)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MD5Verification.exe");
            // script runs mono on a pseudo-terminal, with -q quiet, -e passing the child's exit
            // code and -c giving the command; its typescript copy goes to /dev/null.
            var psi = new ProcessStartInfo("script", "-qec \"mono '" + exe + "'\" /dev/null")
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            // A UTF-8 locale makes the Chinese prompts reach the pipe as UTF-8, which is the
            // encoding the output is read in.
            psi.EnvironmentVariables["LANG"] = "C.UTF-8";
            var output = new StringBuilder();
            using (var p = Process.Start(psi))
            {
                // Drains output while the child runs, so a full pipe cannot block it and WaitFor
                // sees prompts as they appear; both sides lock output.
                var reader = new Thread(() =>
                {
                    var buf = new char[256];
                    int n;
                    while ((n = p.StandardOutput.Read(buf, 0, buf.Length)) > 0)
                        lock (output) output.Append(buf, 0, n);
                });
                reader.Start();
                int from = 0;
                // Arguments come in pairs of prompt and key. from moves past each matched prompt,
                // so a prompt shown again is not matched twice. Keys go without a newline because
                // the program reads single keys.
                for (int i = 0; i < promptThenKey.Length; i += 2)
                {
                    from = WaitFor(output, promptThenKey[i], from);
                    p.StandardInput.Write(promptThenKey[i + 1]);
                    p.StandardInput.Flush();
                }
                // A hung child is killed after 30 seconds, and the reader is joined before the
                // assert so the message holds all output.
                bool exited = p.WaitForExit(30000);
                if (!exited) p.Kill();
                reader.Join(5000);
                Assert.True(exited, "still running after: " + output);
            }
            return output.ToString();
        }

        static int WaitFor(StringBuilder output, string prompt, int from)
        {
            var deadline = DateTime.Now.AddSeconds(30);
            while (DateTime.Now < deadline)
            {
                lock (output)
                {
                    // Searches only after the previous match and returns the position just past
                    // the prompt. It polls every 50 ms for up to 30 seconds.
                    int at = output.ToString().IndexOf(prompt, from, StringComparison.Ordinal);
                    if (at >= 0) return at + prompt.Length;
                }
                Thread.Sleep(50);
            }
            throw new TimeoutException("no prompt " + prompt + " in: " + output);
        }

        JArray Components()
        {
            return (JArray)JObject.Parse(File.ReadAllText(Path.Combine(dir, "components.json")))["components"];
        }

        [Fact]
        public void BuildInProductionListsProgramFilesOnly()
        {
            string dll = Write("a.dll", "a");
            Write("sub/deep/b.exe", "b");
            Write(".hidden/h.dll", "h"); // Mono reports a dot-named folder as Directory | Hidden
            Write("app.config", "c");
            Write("notes.txt", "t");
            Write("settings.json", "j");
            Write("temp/x.dll", "x");
            Write("logs/x.dll", "x");
            Write("update/x.dll", "x");
            Write("sub/logs/c.dll", "c");
            Write("my.vshost.exe", "v");
            Write("ImgProcess.log.dll", "l");

            // Under production rules only .dll, .exe and .config files are listed, at any depth
            // and inside dot-named folders. Top-level temp, logs and update folders are skipped,
            // but sub/logs is kept. vshost executables and ImgProcess.log.dll are also left out.
            Run(Ask, "B", AskProduction, "Y", AskExit, "x");

            var items = Components();
            var names = new System.Collections.Generic.List<string>();
            foreach (var item in items) names.Add((string)item["name"]);
            // Names use forward slashes relative to the folder; the program's order is not relied
            // on, so they are sorted.
            names.Sort(StringComparer.Ordinal);
            Assert.Equal(new[] { ".hidden/h.dll", "a.dll", "app.config", "sub/deep/b.exe", "sub/logs/c.dll" }, names);
            foreach (var item in items)
                if ((string)item["name"] == "a.dll")
                    Assert.Equal(Md5(dll), (string)item["md5"]);
        }

        [Fact]
        public void BuildForTestingAdmitsJsonAndText()
        {
            Write("a.dll", "a");
            Write("notes.txt", "t");
            Write("settings.json", "j");
            Write("components.json", "{}");

            // Lowercase keys are accepted. The testing rules add .txt and .json, so a.dll,
            // notes.txt and settings.json give 3 entries, and the components.json being written is
            // never listed.
            Run(Ask, "b", AskProduction, "n", AskExit, "x");

            Assert.Equal(3, Components().Count);
            Assert.DoesNotContain("components.json", File.ReadAllText(Path.Combine(dir, "components.json")));
        }

        const string Mismatch = "发现不匹配组件";
        const string Missing = "缺失组件";

        /// <summary>
        /// good.dll matches its hash and changed.dll carries a wrong one. nomd5.exe has no md5 to
        /// compare, and sub/gone.dll does not exist on disk. The files are written into the folder
        /// as a side effect.
        /// </summary>
        string Manifest()
        {
            string good = Write("good.dll", "good");
            Write("changed.dll", "changed");
            Write("nomd5.exe", "any");
            return "{\"components\":[" +
                "{\"name\":\"good.dll\",\"version\":1,\"md5\":\"" + Md5(good) + "\"}," +
                "{\"name\":\"changed.dll\",\"version\":1,\"md5\":\"00000000000000000000000000000000\"}," +
                "{\"name\":\"nomd5.exe\",\"version\":1}," +
                "{\"name\":\"sub/gone.dll\",\"version\":1,\"md5\":\"11111111111111111111111111111111\"}]}";
        }

        /// <summary>
        /// The report names the mismatched and missing files. A matching file and an entry without
        /// md5 are never mentioned.
        /// </summary>
        static void AssertReport(string output)
        {
            Assert.Contains(Mismatch + ",路径:", output);
            Assert.Contains("changed.dll", output);
            Assert.Contains(Missing + ":", output);
            Assert.Contains("sub/gone.dll", output);
            Assert.DoesNotContain("good.dll", output);
            Assert.DoesNotContain("nomd5.exe", output);
            Assert.Contains("组件校验已完成", output);
        }

        [Fact]
        public void VerifyAgainstLocalManifest()
        {
            Write("components.json", Manifest());

            string output = Run(Ask, "Y", AskExit, "x");

            Assert.Contains("获取本地组件文件信息", output);
            AssertReport(output);
        }

        /// <summary>
        /// Returns a port that was free a moment ago; nothing listens on it after the probe stops.
        /// </summary>
        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void VerifyDownloadsManifestFromConfiguredServer()
        {
            string manifest = Manifest();
            int port = FreePort();
            var server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            string asked = null;
            // Serves one request only, the manifest download, and records the path that was asked
            // for.
            var serving = new Thread(() =>
            {
                var ctx = server.GetContext();
                asked = ctx.Request.Url.AbsolutePath;
                byte[] body = Encoding.UTF8.GetBytes(manifest);
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            });
            serving.Start();
            // With no local components.json, the program fetches homeUrl plus
            // /csclient/components.json.
            Write("AppConfig.json", "{\"debug\": true, \"homeUrl\": \"http://127.0.0.1:" + port + "\"}");

            string output;
            try
            {
                output = Run(Ask, "Y", AskExit, "x");
            }
            finally
            {
                server.Close();
            }

            Assert.Equal("/csclient/components.json", asked);
            Assert.Contains("本地未发现组件文件", output);
            AssertReport(output);
        }

        [Fact]
        public void VerifyWithNoManifestAndNoServerSaysSo()
        {
            // Nothing listens on this port, so the download fails and the program says that it
            // could not get the component information.
            Write("AppConfig.json", "{\"debug\": true, \"homeUrl\": \"http://127.0.0.1:" + FreePort() + "\"}");

            string output = Run(Ask, "Y", AskExit, "x");

            Assert.Contains("获取组件信息失败", output);
        }

        [Fact]
        public void WrongKeyAsksAgainAndNEnds()
        {
            // q is not Y or N, so the program asks again; N then ends it without the exit prompt
            // and without writing a manifest.
            string output = Run(Ask, "q", AskAgain, "N");

            Assert.DoesNotContain(AskExit, output);
            Assert.False(File.Exists(Path.Combine(dir, "components.json")));
        }
    }
}
