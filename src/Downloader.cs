/*
 * Downloads each address as five ranged HTTP requests on background threads, each appending to its
 * own piece file in the save folder, and later joins the pieces into the final file. start checks
 * the folder, fetches all sizes once through getWebFileSize, waits for threads from any earlier
 * run and reads the speed limit from the settings file. It then marks an address as merged if its
 * final file already exists at about the right size, and otherwise hands it to run, which starts
 * five threads on download. Each thread resumes from its piece file's length and calls threadEnd
 * when its range is complete. DownloadFinish reports when every address has all five pieces,
 * mergeFile joins one address's pieces on another thread, and MergeFinish, HasDown and TotalSize
 * report progress; counters touched by several threads are changed under lock(this).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Controls;
using System.Management;
using System.Security.Cryptography;

namespace DtwsDownloader
{
    class Downloader
    {
        //下载地址
        private string[] url;
        //总文件大小
        private long totalSize = 0;

        //保存下载文件的绝对路径
        private string savePath;
        //保存配置文件等文件的文件夹
        private string secretPath = @"C:\tmp\dtws\";
        //线程数量5个，这里需要5个线程数组来保存每个地址文件的下载进度
        private const int NUM_THREAD = 5;

        //文件大小数组，用于保存每个地址文件的大小
        public int[] fileSize;
        //每一个线程应该索引的文件块大小
        private int[] FileBlock;
        //已经下载完成的大小
        private long[] hasdown;
        /// <summary>
        /// Every thread started by run is kept here so the next start can join them before it
        /// launches new ones.
        /// </summary>
        private List<Thread> mythreads = new List<Thread>();
        //停止下载标志
        private bool shutdown;

        //已经下载完成的线程数
        private int[] urlDownloadFinish;
        //合并情况
        private bool[] urlMergeFinish;

        /// <summary>
        /// Bytes _Merge has already written into each final file; a later merge seeks here before
        /// appending.
        /// </summary>
        private long[] hasMergeSize;

        /// <summary>
        /// Startup folder of the process, ending in a backslash.
        /// </summary>
        private string curPath;
        //下载器版本号
        private string version;
        /// <summary>
        /// 设置下载速度,-1为不限速
        /// </summary>
        private long speedLimit;
        /// <summary>
        /// start resets this to -1 and then loads the settings file, so a value set before start is
        /// replaced; once loaded it is in bytes per second.
        /// </summary>
        public long SpeedLimit
        {
            get => speedLimit;
            set { speedLimit = value; }
        }
        /// <summary>
        /// 记录当前速度
        /// </summary>
        private long curSpeed;
        /// <summary>
        /// start resets this to 0.
        /// </summary>
        public long CurSpeed
        {
            get => curSpeed;
            set { curSpeed = value; }
        }
        /// <summary>
        /// 需要保存的路径
        /// </summary>
        public string SavePath
        {
            get => savePath;
            set { savePath = value; }
        }
        /// <summary>
        /// 已经下载的文件大小
        /// </summary>
        /// <returns></returns>
        public long HasDown()
        {
            // Once every address is merged the total is returned directly instead of summing the
            // counters.
            if(MergeFinish()){
                return totalSize;
            }

            // Otherwise this sums per-address bytes: piece-file lengths found when each thread
            // began plus bytes read since, or the full size for addresses start marked as already
            // present.
            long ans = 0;
            for(int i = 0; i < url.Length; ++ i)
            {
                ans += hasdown[i];
            }
            return ans;

        }

        /// <summary>
        /// 总文件大小
        /// </summary>
        /// <returns></returns>
        public long TotalSize
        {
            get => totalSize;
            set { totalSize = value; }
        }

        public bool DownloadFinish()
        {

            // A merged address implies a finished download, so that check comes first.
            if (MergeFinish())
            {
                return true;
            }
            for (int i = 0; i < url.Length; ++i)
            {
                // An address is done only when all five of its threads have called threadEnd; with
                // two addresses and counts {5, 3} the result is false.
                if(urlDownloadFinish[i] != NUM_THREAD)
                {
                    return false;
                }
            }
            return true;
        }

        public bool MergeFinish()
        {
            // With no addresses the loop never runs and this returns true, so DownloadFinish also
            // returns true.
            for (int i = 0; i < url.Length; ++i)
            {
                if(!urlMergeFinish[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="downloadPath"></param>
        public Downloader(List<string> addr,string downloadPath)
        {
            //初始化文件下载地址
            url = new string[addr.Count];
            int k = 0;
            foreach (String u in addr)
            {
                url[k++] = u;
            }
            //获取下载器的版本号，便于从临时文件夹中寻找配置文件信息
            DownloadAddress addressInit = new DownloadAddress();
            // Only version is taken from the new DownloadAddress; it names the settings file that
            // start reads from secretPath.
            version = addressInit.version;

            savePath = downloadPath;
            // Every per-address array has one slot per address and is indexed by the same urlId
            // that appears in piece-file names.
            fileSize = new int[addr.Count];
            urlDownloadFinish = new int[addr.Count];
            urlMergeFinish = new bool[addr.Count];
            hasMergeSize = new long[addr.Count];
            FileBlock = new int[addr.Count];
            // Zero until start runs, so HasDown can be read even if start returns early.
            hasdown = new long[addr.Count];
            curPath = System.Windows.Forms.Application.StartupPath + "\\";
            for (int i = 0;i < addr.Count;i++)
            {
                fileSize[i] = 0;
                hasMergeSize[i] = 0;
                urlMergeFinish[i] = false;
            }

            // Raises the per-host connection limit so five ranged requests per address, for
            // several addresses, can be open at once instead of waiting on the lower default.
            System.Net.ServicePointManager.DefaultConnectionLimit = 100;
        }

        /// <summary>
        /// 开始下载
        /// </summary>
        public void start()
        {
            //如果传入的目标路径不正确，返回
            if (!CheckFilePath())
            {
                // An empty path, a path without a root, or a folder that can't be created makes
                // start do nothing.
                return;
            }

            //避免重复获取文件大小
            if(url.Length != 0 && fileSize[0] == 0)
            {
                // fileSize[0] == 0 marks sizes as not yet fetched. getWebFileSize adds to
                // totalSize, so a second run would double the total. If a size can't be had,
                // nothing starts and both are cleared, so the next start asks again.
                if (getWebFileSize() != "")
                {
                    fileSize[0] = 0;
                    totalSize = 0;
                    return;
                }
            }
            
            // Threads of an earlier run end after their current read. New ones must not append to
            // the same piece files beside them.
            foreach (Thread t in mythreads)
            {
                t.Join();
            }
            mythreads.Clear();
            shutdown = false;
            // The counters are rebuilt on every run; each thread adds back its piece-file length
            // when it starts, so bytes already on disk are counted once.
            hasdown = new long[url.Length];

            //获取限速信息，创建下载工具时，-1为不限速
            speedLimit = -1;
            //将当前速度初始化0
            curSpeed = 0;
            try
            {
                // The first line "True" turns the limit on and the second line holds its value,
                // the same layout SpeedSet writes; any failure to open or read leaves the limit at
                // -1.
                FileStream fs = new FileStream(secretPath + "setting"+version+".state", FileMode.Open, FileAccess.Read);
                StreamReader sr = new StreamReader(fs, System.Text.Encoding.UTF8);
                string isLimit = sr.ReadLine();
                if (isLimit == "True")
                {
                    // toDigit gives 0 for text with any non-digit and 100000000 for the no-limit
                    // label; the shift then multiplies by 1024, so "1000" becomes 1024000 bytes
                    // per second.
                    speedLimit = toDigit(sr.ReadLine());
                    //规定字母K为单位换算 1024
                    speedLimit = speedLimit << 10;
                }
                // Closed once read, so SpeedSet can write the file again while this downloader lives.
                sr.Close();
                fs.Close();
            }
            catch(Exception){
                //文件夹不存在时，直接下载不限速，所以不需要做异常处理
            }
            // x advances in step with the loop, indexing hasdown, fileSize and the finish arrays
            // for the current address.
            int x = 0;
            foreach(String s in url)
            {
                //初始化每个地址文件的下载进度为0
                hasdown[x] = 0;
                //判断当前分卷是否已经存在与保存路径了，初始化hasdonw
                FileInfo fileSave = null;
                try
                {
                    fileSave = new FileInfo(savePath + this.getFileName(s));
                }
                catch(Exception)
                {
                    // An address that can't form a file path ends the loop, so neither it nor any
                    // later address is marked present or started.
                    break;
                }
                //已经合并，或者文件已经存在并且与文件大小相差不足50字节
                if (urlMergeFinish[x] || ((fileSave.Exists) && ((abs(fileSize[x] - fileSave.Length)) < 50)))
                {
                    //文件已经下载过了
                    urlMergeFinish[x] = true;
                    // Setting the count to NUM_THREAD lets DownloadFinish treat the address as
                    // fully downloaded without starting threads.
                    urlDownloadFinish[x] = Downloader.NUM_THREAD;
                    // Example: fileSize 1000 and an existing file of 980 bytes differ by 20, under
                    // 50, so the full 1000 is counted.
                    hasdown[x] += fileSize[x];
                    ++ x;
                    continue;
                }
                else {
                    //正常下载，urlDownloadFinish[x]为0，开启五个线程
                    urlDownloadFinish[x] = 0;
                    // x++ inside the argument list runs after x is passed as urlId, so run gets
                    // this address's index and size, and x moves on.
                    run(s, x, fileSize[x++], this.getFileName(s));
                    continue;
                }
            }

        }
        private long abs(long x)
        {
            return x > 0 ? x : -x;
        }
        /// <summary>
        /// 从文件的 URL 地址中获取文件名
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public string getFileName(string uri)
        {
            //从后向前搜索‘/’，返回子串
            for(int i = uri.Length - 1; i >= 0; -- i)
            {
                // Returns the text after the last slash; an address with no slash yields "error",
                // which start then uses as the file name.
                if(uri[i] == '/')
                {
                    return uri.Substring(i + 1);
                }
            }
            return "error";
        }
        /// <summary>
        /// 下载线程的入口方法
        /// 将uri存储的内容组织成五个下载线程
        /// </summary>
        /// <param name="uri">下载地址</param>
        /// <param name="urlId">下载地址的文件索引下标，为0~url.Length-1</param>
        ///fileLength文件总大小，
        ///fileName + urlId + threadId作为文件名
        public void run(string uri, int urlId, int fileLength, string fileName)
        {
            // Each thread gets fileLength / 5 bytes and the last also takes the remainder; 1003
            // bytes gives blocks of 200, with thread 4 covering bytes 800 to 1002.
            FileBlock[urlId] = fileLength / Downloader.NUM_THREAD;

            //创建下载线程
            Thread[] thread = new Thread[Downloader.NUM_THREAD];
            for (int i = 0; i < Downloader.NUM_THREAD; ++ i)
            {
                thread[i] = new Thread(download);
            }
            
            for (int i = 0; i < Downloader.NUM_THREAD; ++i)
            {
                // Background threads don't keep the process alive once the application exits.
                thread[i].IsBackground = true;
                // threadWork is a struct, so each Start receives its own copy and the threads
                // share no fields.
                threadWork work = default(threadWork);
                work.threadId = i;
                work.lengthOfFile = fileLength;
                work.uri = uri;
                work.urlId = urlId;
                work.fileName = fileName;
                thread[i].Start(work);
                // Recorded so the next start can join these threads.
                mythreads.Add(thread[i]);
            }

        }

        /// <summary>
        /// Same parsing as SpeedSet.toDigit, but into a long; empty text gives 0.
        /// </summary>
        private long toDigit(string s)
        {
            if (s == "不限制")
            {
                return 100000000;
            }
            else
            {
                long n = 0;
                for (int i = 0; i < s.Length; ++i)
                {
                    if (!(s[i] >= '0' && s[i] <= '9'))
                    {
                        return 0;
                    }
                    n = n * 10 + (s[i] - '0');
                }
                return n;
            }
        }

        /// <summary>
        /// Address prefixes whose requests EncodeUrl signs; any other address is requested
        /// unchanged.
        /// </summary>
        string[] urlNeedEncode = new string[]{
            "https://dl-a.gamefiles.example"
            , "https://dl-b.gamefiles.example"
            , "http://dl-a.gamefiles.example"
            , "http://dl-b.gamefiles.example"
        };

        /// <summary>
        /// Removes the first matching prefix to get the path, then appends key1, the lowercase hex
        /// MD5 of the key, path and key2 joined, and key2, the current Unix seconds plus 43200 in
        /// lowercase hex.
        /// </summary>
        private string EncodeUrl(string url)
        {
            string utf8url = "";

            for (int i=0; i < urlNeedEncode.Length; i++)
            {
                string strTemp = urlNeedEncode[i];
                if (url.StartsWith(strTemp))
                {
                    utf8url = url.Replace(strTemp, "");
                    break;
                }
            }

            // An address that equals a prefix leaves an empty path and is returned unsigned, like
            // an unmatched one.
            if (utf8url!="")
            {
                // Ticks are 100 ns, so dividing the difference by 10,000,000 gives whole seconds
                // since 1970.
                long utc_value = (DateTime.UtcNow.Ticks - new DateTime(1970, 1, 1).Ticks) / 10000000;
                string key2 = Convert.ToString(utc_value + 43200, 16);
                string rk = "YOUR_URL_SIGNING_KEY";

                string source = rk + utf8url + key2;
                MD5 md5 = new MD5CryptoServiceProvider();
                string key1 = BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(source))).Replace("-", "");
                // Only the path goes into the hash, but the full address stays in front of the
                // query string.
                utf8url = url + "?key1=" + key1.ToLower() + "&key2=" + key2;
                return utf8url;
            }

            return url;
        }

        /// <summary>
        /// Arguments for one download thread, passed as the object parameter and unboxed there.
        /// </summary>
        public struct threadWork
        {
            public int threadId;
            public int urlId;
            public int lengthOfFile;
            //下载文件名
            public string fileName;
            //下载url地址
            public string uri;
        }

        /// <summary>
        /// 单个线程使用的方法
        /// </summary>
        /// <param name="which"></param>
        private void download(object which)
        {
            //默认输入传递的对象类型
            threadWork work = (threadWork)which;
            //每个线程的Id
            int threadId = work.threadId;

            //urlId与threadId作为临时文件名
            string fileSave = savePath + work.urlId.ToString() + threadId.ToString() + ".tmp";
            // A piece file left by an earlier run is counted toward progress once, here; the loop
            // below reads its length again only to choose the resume offset.
            FileInfo fileSaveInfo = new FileInfo(fileSave);
            if (fileSaveInfo.Exists)
            {
                lock (this)
                {
                    hasdown[work.urlId] += fileSaveInfo.Length;
                }
            }

            //单个线程循环，知道文件下载完毕退出
            for (; ; )
            {
                //计算每个线程下载文件的段
                int start = FileBlock[work.urlId] * threadId;
                // The range is inclusive: with a block of 200, thread 1 asks for bytes 200 to 399.
                int endPoint = start + FileBlock[work.urlId] - 1;
                // The last thread runs to the end of the file, taking the remainder of the
                // division.
                if (threadId == Downloader.NUM_THREAD - 1)
                    endPoint = work.lengthOfFile - 1;

                //试图打开对应的临时文件
                //每一个线程单独记录已经下载的大小，存储在文件中
                fileSaveInfo = new FileInfo(fileSave);
                if (fileSaveInfo.Exists)
                {
                    // Bytes already in the piece file are skipped, so every retry asks only for
                    // the rest of the range.
                    start += (int)fileSaveInfo.Length;
                }

                //文件下载应该结束 下载高度已满！
                if (start > endPoint)
                {
                    // Reached when the piece file covers the whole range, which can be on the
                    // first pass; the thread counts itself finished and exits.
                    threadEnd(work.urlId, work.fileName);
                    return;
                }

                if (shutdown)
                {
                    // Checked after the completion test, so a piece that is already complete is
                    // still counted when a stop has been asked for.
                    return;
                }

                //若请求流建立失败，则此次请求流不下载，一户将其释放掉
                FileStream fs = null;
                HttpWebRequest req = null;
                Stream httpFileStream = null;
                try
                {
                    // The request is built and signed again on each pass, so key2 follows the time
                    // of that attempt.
                    req = (HttpWebRequest)WebRequest.Create(EncodeUrl(work.uri));
                    // A read that waits more than 5 seconds throws, which ends the read loop, and
                    // the next pass reconnects from the piece length.
                    req.ReadWriteTimeout = 5000;
                    // Asks the server for just this thread's remaining byte range.
                    req.AddRange(start, endPoint);
                    httpFileStream = ((HttpWebResponse)req.GetResponse()).GetResponseStream();
                    fs = new FileStream(fileSave, FileMode.Append);
                }
                catch (Exception)
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }
                    if (httpFileStream != null)
                    {
                        httpFileStream.Close();
                    }
                    if (req != null)
                    {
                        req.Abort();
                    }
                    // Any failure while connecting or opening the piece file releases what was
                    // opened and starts the next pass at once.
                    continue;
                }
                byte[] buffer = new byte[256 * 1024];
                int maxReadsize = buffer.Length;

                long quota = -1;
                int timeStep = 20;
                if (speedLimit != -1)
                {
                    // Each thread gets a tenth of the limit: one fifth split across the threads,
                    // halved again.
                    quota = speedLimit / Downloader.NUM_THREAD/2;

                    //根据限速值调节每次读取字节数
                    long minStep = Math.Min(maxReadsize, quota >> 10);
                    // Caps a single step at 100000 bytes.
                    if (minStep > 100000)
                    {
                        minStep = 100000;
                    }
                    // Example: a limit of 1000 gives 1024000, quota 102400, minStep 100, so each
                    // read takes at most 2000 bytes; at one read per 20 ms a thread then moves at
                    // most 100000 bytes per second.
                    if(minStep * timeStep < maxReadsize)
                    {
                        maxReadsize = (int)minStep * timeStep;
                    }
                    // A limit of 5 gives 5120, quota 512 and minStep 0, so the read size would be
                    // 0; it is raised to 1 byte.
                    if(maxReadsize <= 0)
                    {
                        maxReadsize = 1;
                    }
                }
                DateTime startTime = new DateTime();
                int timeStepNum = 0;
                do
                {
                    int n = 0;
                    //beginTime在读取之前获取获取
                    try
                    {
                        if (quota != -1)
                        {
                            // Timed before the read so the sleep below pads the read plus the
                            // write to the 20 ms step.
                            startTime = DateTime.Now;
                        }
                        n = httpFileStream.Read(buffer, 0, maxReadsize);
                    }
                    catch (Exception)
                    {
                        // A read error or timeout ends this request; the next pass reconnects from
                        // the piece length.
                        break;
                    }
                    
                    if (n <= 0)
                    {
                        // End of the response; the next pass checks the piece length and either
                        // finishes or asks for the rest.
                        break;
                    }

                    fs.Write(buffer, 0, n);
                    if (quota != -1)
                    {
                        // If the read and write took under 20 ms the thread sleeps the rest, so it
                        // makes at most 50 reads a second.
                        timeStepNum = (int)((DateTime.Now - startTime).TotalMilliseconds);
                        if (timeStepNum < timeStep)
                        {
                            Thread.Sleep(timeStep - timeStepNum);
                        }
                    }

                    lock (this)
                    {
                        // Counted after the write, under the same lock as threadEnd and the
                        // adjustment at thread start.
                        hasdown[work.urlId] += n;
                    }
                } while (!shutdown);

                if (fs != null)
                {
                    fs.Close();
                }
                if (httpFileStream != null)
                {
                    httpFileStream.Close();
                }
                if (req != null)
                {
                    req.Abort();
                }

            }
        }

        //一个临时文件下载结束。
        private void threadEnd(int urlId,string fileName)
        {
            lock (this)
            {
                // When this reaches NUM_THREAD for an address, DownloadFinish counts that address
                // as done.
                urlDownloadFinish[urlId]++;
            }
        }

        /// <summary>
        /// 合并一个地址对应的临时文件
        /// </summary>
        /// <param name="urlId"></param>
        public void mergeFile(int urlId)
        {
            // Merging runs on its own background thread. urlMergeFinish[urlId] is set only when
            // it completes.
            new System.Threading.Thread(this._Merge)
            {
                //可以设置某些线程为后台线程，这样进程退出才不会被阻塞
                IsBackground = true
            }.Start(urlId);
        }

        //一个url地址对应的临时文件应该被合并    
        private void _Merge(object Id)
        {
            int urlId = (int)Id;
            // Pieces 0 to 4 are copied in order into the final file named after the address, so
            // their byte ranges line up end to end.
            string fileName = getFileName(url[urlId]);
            //创建合并文件写入流，作为合并操作的写出目的地
            FileStream fs;
            try
            {
                // OpenOrCreate doesn't truncate; writing starts at hasMergeSize, which is 0 on a
                // first merge.
                fs = new FileStream(savePath + fileName, FileMode.OpenOrCreate);
            }
            catch (Exception )
            {
                // The merge flag stays false, so MergeFinish keeps returning false for this
                // address.
                return;
            }
            //记录已经合并的临时文件大小
            fs.Seek(hasMergeSize[urlId], SeekOrigin.Begin);
            //开始进行单个文件合并
            FileStream fileStreamTemp;
            byte[] buffer = new byte[512*200];
            //当前临时文件中已经合并的大小
            long hasMergeSizeTemp = 0;
            for (int i = 0; i < Downloader.NUM_THREAD; ++i)
            {
                try
                {
                    fileStreamTemp = new FileStream(savePath + urlId.ToString() + i.ToString() + ".tmp" , FileMode.Open);
                }
                catch (Exception)
                {
                    // A piece that can't be opened is skipped, and the next piece follows directly
                    // after the previous one.
                    continue;
                }
                //开始读取内容
                for (; ; )
                {
                    int n = 0;
                    try
                    {
                        n = fileStreamTemp.Read(buffer, 0, buffer.Length);
                    }
                    catch (Exception )
                    {
                        break;
                    }
                    if(n <= 0)
                    {
                        //文件已经读取完毕
                        break;
                    }
                    hasMergeSizeTemp+=n;
                    fs.Write(buffer, 0 ,n);

                }

                fileStreamTemp.Close();
                // Merge progress is added per piece, so a later merge seeks past what has already
                // been written.
                hasMergeSize[urlId] += hasMergeSizeTemp;
                hasMergeSizeTemp = 0;
                //删除临时文件
                try
                {
                    // The piece is removed once copied so a later merge doesn't append it again; a
                    // failed delete is ignored.
                    File.Delete(savePath + urlId.ToString()+ i.ToString() + ".tmp");
                }
                catch(Exception)
                {
                    //ignore
                }
            }
            fs.Close();
            // Set only after every piece has been handled and the output closed, so MergeFinish
            // never sees a half-written file.
            urlMergeFinish[urlId] = true;

        }

        /// <summary>
        /// Requests each address in turn, storing its Content-Length in fileSize and adding it to
        /// totalSize; returns "" on success or the first error's message, leaving later sizes at
        /// their old values.
        /// </summary>
        public string getWebFileSize()
        {
            //每个地址对应一个下载压缩文件
            HttpWebRequest wReq = null;
            int id = 0;
            WebResponse wRes = null;
            foreach (string u in url)
            {
                try
                {
                    wReq = (HttpWebRequest)WebRequest.Create(EncodeUrl(u));
                    wRes = wReq.GetResponse();
                }
                catch (Exception e)
                {
                    return e.Message;
                }
                fileSize[id++] = (int)wRes.ContentLength;
                totalSize += fileSize[id - 1];

                wRes.Close();
            }
            //释放资源
            wReq.Abort();
            return "";
        }

        //检查保存地址的合法性
        public bool CheckFilePath()
        {
            if (savePath.Length == 0)
            {
                return false;
            }
            // A trailing backslash is added so file names can be appended directly.
            if (savePath[savePath.Length - 1] != '\\')
            {
                savePath += '\\';
            }
            // A relative path has an empty root and is rejected; a missing folder is created.
            try
            {
                //路径格式正确  
                if (Path.GetPathRoot(savePath) == "")
                    return false;
                //路径合法
                if (!Directory.Exists(savePath))
                {
                    //不存在指定的目录时候就创建该目录  
                    Directory.CreateDirectory(savePath);
                }
            }
            catch (Exception)
            {
                // Invalid characters in the path or a failed create make the path unusable.
                return false;
            }

            return true;
        }

       public void stop()
        {
            // This only sets the flag. Threads stop after their current read or at the next pass,
            // leaving piece files for resume. start waits for them before starting new ones.
            shutdown = true;
        }


	}
}
