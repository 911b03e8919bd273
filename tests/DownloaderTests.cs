/*
 * Exercises Downloader end to end against an in-process RangeServer that serves byte arrays by
 * path and records each request line. The tests cover ranged piece downloads, resuming from
 * leftover .tmp pieces, the speed-limit setting file, request signing and path checks. Each test
 * gets a fresh temporary folder, and its setting file is deleted in the constructor; Dispose stops
 * the server and removes both. The download helper makes calls in this order: size query, path
 * check, start, then a wait for completion. The merge helper calls mergeFile for every index and
 * then waits for MergeFinish.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using DtwsDownloader.Stubs;
using Xunit;

namespace DtwsDownloader.Tests
{
    /// <summary>
    /// Drives Downloader as MainWindow does, against the stand-in server. Run under Mono with
    /// MONO_IOMAP=all, so the "\\"-ended save path and secretPath map to real folders.
    /// </summary>
    public class DownloaderTests : IDisposable
    {
        //与 Downloader.start 读取的路径相同，由 SpeedSet 写入
        private string settingPath = @"C:\tmp\dtws\" + "setting" + new DownloadAddress().version + ".state";
        /// <summary>
        /// A GUID-named folder for each test instance keeps piece and output files from one test
        /// out of another.
        /// </summary>
        private string folder = Path.Combine(Path.GetTempPath(), "dtws-" + Guid.NewGuid().ToString("N"));
        private RangeServer server = new RangeServer();
        /// <summary>
        /// The fixed seed makes the served content the same on every run.
        /// </summary>
        private Random random = new Random(7);

        public DownloaderTests()
        {
            // The folder must exist before writeSetting can create the setting file inside it.
            // Deleting any earlier setting makes start see no limit unless the test writes one.
            Directory.CreateDirectory("C:/tmp/dtws");
            Directory.CreateDirectory(folder);
            File.Delete(settingPath);
        }

        public void Dispose()
        {
            server.Dispose();
            File.Delete(settingPath);
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The returned bytes let a test compare merged output with the served content byte for
        /// byte.
        /// </summary>
        private byte[] serve(string path, int size)
        {
            byte[] data = new byte[size];
            random.NextBytes(data);
            server.Files[path] = data;
            return data;
        }

        //与 SpeedSet.ensure_Click 的写法相同
        private void writeSetting(string isLimit, string limit)
        {
            FileStream fs = new FileStream(settingPath, FileMode.Create);
            StreamWriter sw = new StreamWriter(fs);
            sw.WriteLine(isLimit);
            sw.WriteLine(limit);
            sw.Close();
            fs.Close();
        }

        /// <summary>
        /// Polls up to 600 times at 50 ms, about 30 seconds. It checks once more at the end so a
        /// condition met during the last sleep still passes.
        /// </summary>
        private static bool waitFor(Func<bool> done)
        {
            for (int i = 0; i < 600 && !done(); i++)
            {
                Thread.Sleep(50);
            }
            return done();
        }

        //与 MainWindow 的 Start_Click、checkDownload、checkMerge 顺序相同
        private Downloader download(params string[] paths)
        {
            Downloader d = new Downloader(paths.Select(p => server.Url + p).ToList(), folder);
            // An empty string means every size query succeeded. The refused-port test below shows
            // that a failure returns text.
            Assert.Equal("", d.getWebFileSize());
            Assert.True(d.CheckFilePath());
            d.start();
            Assert.True(waitFor(d.DownloadFinish));
            return d;
        }

        private void merge(Downloader d, int count)
        {
            for (int i = 0; i < count; i++)
            {
                d.mergeFile(i);
            }
            Assert.True(waitFor(d.MergeFinish));
        }

        [Fact]
        public void DownloadsOverRangesAndMergesInOrder()
        {
            // The extra 3 bytes keep the size off a round boundary. Only this file's ranged
            // request count is checked, at exactly five.
            byte[] data = serve("/dtws-data.7z.001", 300 * 1024 + 3);
            byte[] setup = serve("/dtws-setup.exe", 3 * 1024);

            Downloader d = download("/dtws-data.7z.001", "/dtws-setup.exe");
            Assert.Equal(data.Length + setup.Length, d.TotalSize);
            // After finishing, the progress count equals the summed sizes, so no byte was counted
            // twice or missed.
            Assert.Equal(d.TotalSize, d.HasDown());
            Assert.Equal(5, server.Requests.Count(r => r.StartsWith("/dtws-data.7z.001 bytes=")));
            merge(d, 2);

            Assert.Equal(data, File.ReadAllBytes(Path.Combine(folder, "dtws-data.7z.001")));
            Assert.Equal(setup, File.ReadAllBytes(Path.Combine(folder, "dtws-setup.exe")));
            // No .tmp file is left, so merging removes the piece files.
            Assert.Empty(Directory.GetFiles(folder, "*.tmp"));
        }

        [Fact]
        public void PauseAndResumeContinueThePieceFiles()
        {
            byte[] data = serve("/dtws-data.7z.001", 40000);
            //上次运行留下的第0段前1000字节
            File.WriteAllBytes(Path.Combine(folder, "00.tmp"), data.Take(1000).ToArray());
            // A limit of 10 becomes 10240 bytes per second (see the speed-limit test), which is
            // too slow to finish 40000 bytes in one second.
            writeSetting("True", "10");

            Downloader d = new Downloader(new List<string> { server.Url + "/dtws-data.7z.001" }, folder);
            Assert.Equal("", d.getWebFileSize());
            d.start();
            Thread.Sleep(1000);
            //限速时一秒内下载不完
            Assert.False(d.DownloadFinish());
            Assert.True(d.HasDown() < 20000);
            //暂停后立即恢复，旧线程还在读时不能与新线程同写一个分段文件
            d.stop();
            // start rereads the setting on every call, so writing False here lifts the limit for
            // the resumed run.
            writeSetting("False", "10");
            d.start();
            Assert.True(waitFor(d.DownloadFinish));
            merge(d, 1);

            Assert.Equal(data, File.ReadAllBytes(Path.Combine(folder, "dtws-data.7z.001")));
            // The resumed request starts at byte 1000, right after the leftover bytes. With no
            // request beginning at 0, the piece file was continued rather than restarted.
            Assert.Contains("/dtws-data.7z.001 bytes=1000-7999", server.Requests);
            Assert.DoesNotContain(server.Requests, r => r.StartsWith("/dtws-data.7z.001 bytes=0-"));
        }

        [Fact]
        public void ResumeWithoutSizesStartsNothingAndAsksAgain()
        {
            byte[] data = serve("/dtws-data.7z.001", 3000);
            // getWebFileSize is never called, so start has to handle sizes it does not yet know.
            Downloader d = new Downloader(new List<string> { server.Url + "/dtws-data.7z.001", server.Url + "/dtws-setup.exe" }, folder);
            //安装程序的大小请求失败（404），如重启后恢复下载时
            d.start();
            Thread.Sleep(500);
            Assert.False(d.DownloadFinish());
            //窗口的计时器照常读取进度
            Assert.Equal(0, d.HasDown());
            // No ranged request is made while any size is unknown.
            Assert.DoesNotContain(server.Requests, r => r.Contains("bytes="));

            byte[] setup = serve("/dtws-setup.exe", 2000);
            // Once the setup file is served, a second start succeeds and TotalSize sums both
            // files, so start queries the sizes again.
            d.start();
            Assert.True(waitFor(d.DownloadFinish));
            Assert.Equal(data.Length + setup.Length, d.TotalSize);
            merge(d, 2);
            Assert.Equal(setup, File.ReadAllBytes(Path.Combine(folder, "dtws-setup.exe")));
        }

        [Fact]
        public void FileWithin50BytesOfItsSizeIsNotFetched()
        {
            serve("/dtws-setup.exe", 2000);
            // 1960 bytes is 40 short of 2000, inside the 50-byte margin. The file is therefore
            // neither requested nor rewritten, and MergeFinish is already true without any merge.
            File.WriteAllBytes(Path.Combine(folder, "dtws-setup.exe"), new byte[1960]);

            Downloader d = download("/dtws-setup.exe");
            Assert.True(d.MergeFinish());
            Assert.DoesNotContain(server.Requests, r => r.Contains("bytes="));
            Assert.Equal(1960, new FileInfo(Path.Combine(folder, "dtws-setup.exe")).Length);
        }

        [Fact]
        public void StartReadsTheSpeedLimitThatSpeedSetWrites()
        {
            // An empty URL list makes start do nothing beyond reading the setting.
            Downloader d = new Downloader(new List<string>(), folder);
            writeSetting("True", "10");
            d.start();
            // "True" with 10 gives 10 × 1024 = 10240. "False" gives -1 whatever number follows.
            Assert.Equal(10240, d.SpeedLimit);

            //start 读完后，SpeedSet 还能再写入
            writeSetting("False", "10");
            d.start();
            Assert.Equal(-1, d.SpeedLimit);
        }

        [Fact]
        public void RequestsToTheDownloadHostsAreSigned()
        {
            serve("/dtws-setup.exe", 100);
            serve("/plain.bin", 100);
            // A default proxy pointing at the test server sends the request for the outside host
            // there, so its path and query are logged. The finally block resets it so that other
            // tests connect directly.
            WebRequest.DefaultWebProxy = new WebProxy(server.Url);
            try
            {
                Downloader d = new Downloader(new List<string> { "http://dl-b.gamefiles.example/dtws-setup.exe", server.Url + "/plain.bin" }, folder);
                Assert.Equal("", d.getWebFileSize());
            }
            finally
            {
                WebRequest.DefaultWebProxy = null;
            }

            // Request entries are the path, a space, then any range header. TrimEnd drops the
            // trailing space when there is no range.
            string signed = server.Requests.Single(r => r.StartsWith("/dtws-setup.exe?")).TrimEnd();
            string key2 = signed.Substring(signed.IndexOf("&key2=") + 6);
            // key2 is the expiry in Unix seconds written in hex. It must fall within one minute
            // before 43200 seconds from now.
            long expires = Convert.ToInt64(key2, 16);
            long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            Assert.InRange(expires - now, 43200 - 60, 43200);
            // key1 is the lowercase hex MD5 of the signing string, the path and the key2 text
            // joined together.
            string key1 = BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("YOUR_URL_SIGNING_KEY/dtws-setup.exe" + key2))).Replace("-", "").ToLower();
            Assert.Equal("/dtws-setup.exe?key1=" + key1 + "&key2=" + key2, signed);
            // The URL on the test server's own host is requested unsigned, with no query.
            Assert.Contains("/plain.bin ", server.Requests);
        }

        [Fact]
        public void BadAddressesAndPathsAreRefused()
        {
            // Binding to port 0 picks a free port, and stopping the listener leaves it refusing
            // connections, so the size query must return an error text.
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            Assert.NotEqual("", new Downloader(new List<string> { "http://127.0.0.1:" + port + "/x" }, folder).getWebFileSize());

            // Empty and relative save paths are rejected.
            Assert.False(new Downloader(new List<string>(), "").CheckFilePath());
            Assert.False(new Downloader(new List<string>(), "relative").CheckFilePath());

            string missing = Path.Combine(folder, "new");
            Downloader d = new Downloader(new List<string>(), missing);
            Assert.True(d.CheckFilePath());
            // CheckFilePath appends a backslash to SavePath and creates the missing folder.
            Assert.Equal(missing + "\\", d.SavePath);
            Assert.True(Directory.Exists(missing));
        }
    }
}
