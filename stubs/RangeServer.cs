// Stand-in for the download hosts named in DownloadAddress, which can't be reached here; the tests
// compile it in. A small HTTP server on 127.0.0.1 that serves the bytes put in Files by path, with
// Content-Length, and answers "Range: bytes=a-b" with 206 and just those bytes, as Downloader's
// ranged requests need. A request sent to it as an HTTP proxy (an absolute URL in the request
// line) is answered by the path of that URL, so it can stand for any host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DtwsDownloader.Stubs
{
    class RangeServer : IDisposable
    {
        //按路径提供的文件内容
        public Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        //收到的请求，每条为 "路径?参数 Range头"
        public List<string> Requests = new List<string>();
        public string Url;
        private TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

        public RangeServer()
        {
            listener.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(serve) { IsBackground = true }.Start();
        }

        private void serve()
        {
            for (; ; )
            {
                TcpClient c;
                try
                {
                    c = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(x => answer(c));
            }
        }

        private void answer(TcpClient c)
        {
            try
            {
                NetworkStream s = c.GetStream();
                StreamReader r = new StreamReader(s, Encoding.ASCII);
                string path = new Uri(new Uri(Url), r.ReadLine().Split(' ')[1]).PathAndQuery;
                string range = "";
                for (string line = r.ReadLine(); line != ""; line = r.ReadLine())
                {
                    if (line.StartsWith("Range:", StringComparison.OrdinalIgnoreCase))
                    {
                        range = line.Substring(6).Trim();
                    }
                }
                lock (Requests)
                {
                    Requests.Add(path + " " + range);
                }
                byte[] data;
                string head;
                int from = 0;
                int to = -1;
                if (!Files.TryGetValue(path.Split('?')[0], out data))
                {
                    data = new byte[0];
                    head = "HTTP/1.1 404 Not Found\r\n";
                }
                else if (range.StartsWith("bytes="))
                {
                    string[] ends = range.Substring(6).Split('-');
                    from = int.Parse(ends[0]);
                    to = ends[1] == "" ? data.Length - 1 : Math.Min(data.Length - 1, int.Parse(ends[1]));
                    head = "HTTP/1.1 206 Partial Content\r\nContent-Range: bytes " + from + "-" + to + "/" + data.Length + "\r\n";
                }
                else
                {
                    to = data.Length - 1;
                    head = "HTTP/1.1 200 OK\r\n";
                }
                byte[] header = Encoding.ASCII.GetBytes(head + "Content-Length: " + (to - from + 1) + "\r\nConnection: close\r\n\r\n");
                s.Write(header, 0, header.Length);
                s.Write(data, from, to - from + 1);
            }
            catch (Exception)
            {
                //客户端已断开（暂停）
            }
            c.Close();
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
