/*
 * Runs the borderless main window of a downloader: it picks a folder, starts, pauses and resumes a
 * Downloader over the list from DownloadAddress, shows progress, and launches the installer at the
 * end. At startup, init reads two small state files from secretPath to restore the last folder and
 * to decide whether to show the start panel, a paused resumable download, or a finished one.
 * During a download, a DispatcherTimer polls the Downloader through checkDownload, then switches
 * to checkMerge once all parts are in. jsonData is built once and then reused by NotifyServer,
 * which posts each step of this flow to a stats endpoint.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using Microsoft.Win32;
using System.Windows.Threading;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Security.Cryptography;
using System.Management;
using System.ComponentModel;

namespace DtwsDownloader
{
    //
    // Summary:
    //     MainWindow.xaml 的交互逻辑
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Null until Start_Click or a resumable state found by init creates it; Closing,
        /// cancel_Click and set_Click only touch it when a download exists.
        /// </summary>
        private Downloader d;

        /// <summary>
        /// Downloaded byte count at the previous timer tick; checkDownload subtracts it from the
        /// current count to get the bytes moved per tick.
        /// </summary>
        private long preHasDown;

        private List<string> url = new List<string>();

        private string version;

        private string curPath = System.Windows.Forms.Application.StartupPath + "\\";

        /// <summary>
        /// Reused: preStart creates a fresh one polling checkDownload, and checkDownload replaces
        /// it with one polling checkMerge.
        /// </summary>
        private DispatcherTimer timer;

        /// <summary>
        /// Tick interval in seconds; checkDownload also divides by it to turn bytes per tick into
        /// bytes per second.
        /// </summary>
        private int countSecond = 1;

        /// <summary>
        /// Filled in init; index i matches the id given to webShow.
        /// </summary>
        private Image[] web;

        private const int DOWNLOADING = 0;

        private const int PAUSE = 1;

        private const int OVER = 2;

        /// <summary>
        /// Holds one of DOWNLOADING, PAUSE or OVER, and decides what cancel_Click does and which
        /// image the cancel button shows.
        /// </summary>
        private int downloadState;

        /// <summary>
        /// Unfinished JSON object ending with a comma; NotifyServer appends the step field and the
        /// closing brace.
        /// </summary>
        private string jsonData;

        /// <summary>
        /// Text file of line pairs per URL, file name then expected size, written by Start_Click
        /// and read back by init.
        /// </summary>
        private string downloadFileInfoPath = "";

        private string lastPathInfo = "";

        /// <summary>
        /// Falls back to the drive root in init if the folder cannot be created.
        /// </summary>
        private string secretPath = "C:\\tmp\\dtws\\";

        private bool inDrag = false;

        private Point anchorPoint;

        private bool iscaptured = false;
        public MainWindow()
        {
            InitializeComponent();
            //只在启动时设置一次证书检查
            Util.SetCertificatePolicy();

            // init must run before initJsonData and NotifyLaunch: it sets version and the state
            // file paths, and the launch notice needs jsonData to be built first.
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            init();
            Closing += MainWindow_Closing;

            initJsonData();
            NotifyLaunch();
        }
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Stored in screen coordinates so the delta stays correct while the window itself
            // moves under the cursor.
            anchorPoint = PointToScreen(e.GetPosition(this));
            inDrag = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {

            if (inDrag)
            {
                if (!iscaptured)
                {
                    // Capture is taken on the first move rather than on button down, so the drag
                    // keeps receiving moves when the cursor leaves the window.
                    this.CaptureMouse();
                    iscaptured = true;
                }
                Point anchorPointPC = PointToScreen(e.GetPosition(this));
                // Moves the window by the cursor delta: anchor (100,100) and cursor now at
                // (110,95) shift Left by +10 and Top by -5.
                Left = Left + anchorPointPC.X - anchorPoint.X;
                Top = Top + anchorPointPC.Y - anchorPoint.Y;
                anchorPoint = anchorPointPC;
                return;
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (inDrag)
            {
                inDrag = false;
                iscaptured = false;
                this.ReleaseMouseCapture();
                return;
            }
        }

        private void initJsonData()
        {
            // Local-time epoch, so timeStamp counts seconds since 1970-01-01 on the local clock.
            DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            long timeStamp = (long)(DateTime.Now - startTime).TotalSeconds;
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // MD5 of the disk model followed by the MAC address, rendered as 32 uppercase hex
            // characters once the dashes from BitConverter are removed.
            string sn = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(GetDiskID() + GetMacAddress()))).Replace("-", "");
            // Left open on purpose; every request completes it with a step value.
            jsonData = "{\"type\":\"DtwsDownloader\"," + "\"time\":\"" + timeStamp.ToString() + "\"," + "\"scope\":\"release\"," + "\"sn\":\"" + sn + "\",";
        }

        private string GetDiskID()
        {
            try
            {
                String HDid = "";
                ManagementClass mc = new ManagementClass("Win32_DiskDrive");
                ManagementObjectCollection moc = mc.GetInstances();
                // Each pass overwrites HDid, so the model of the last drive enumerated wins; with
                // no drives the result is empty.
                foreach (ManagementObject mo in moc)
                {
                    HDid = (string)mo.Properties["Model"].Value;
                }
                return HDid;
            }
            catch
            {
                return "unknow";
            }
        }

        private string GetMacAddress()
        {
            try
            {
                //获取网卡硬件地址
                String mac = "";
                ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    // Takes the first adapter with IP enabled; if none has it, an empty string is
                    // returned.
                    if ((bool)mo["IPEnabled"] == true)
                    {
                        mac = mo["MacAddress"].ToString();
                        break;
                    }
                }
                return mac;

            }
            catch
            {
                return "unknow";
            }
        }

        private void init()
        {
            try
            {
                if (!Directory.Exists(secretPath))
                {
                    Directory.CreateDirectory(secretPath);
                }
            }
            catch (Exception)
            {
                secretPath = "c:\\";
            }

            DownloadAddress da = new DownloadAddress();
            url = da.url;
            version = da.version;
            // File names include version, so state left by another version is never read.
            downloadFileInfoPath = secretPath + "downloadFile " + version + ".info";
            lastPathInfo = secretPath + "lastPath" + version + ".state";

            DownloaderVersion.Content = "官方下载(" + version + ")";

            try
            {
                // A missing file leaves the path box as designed in XAML, which the resume check
                // below treats as no download.
                DownloadPath.Text = System.IO.File.ReadAllText(lastPathInfo, System.Text.Encoding.UTF8);
            }
            catch (Exception) { };

            //禁止改变窗口大小
            ResizeMode = ResizeMode.NoResize;
            FileStream fs = null;
            try
            {
                fs = new FileStream(downloadFileInfoPath, FileMode.Open, FileAccess.Read);
                StreamReader r = new StreamReader(fs, System.Text.Encoding.UTF8);
                int over = 0;

                long totalSize = 0;
                long hasDownSize = 0;


                // Reads two lines per URL. A short file gives null to toDigit, which throws, and
                // the outer catch then shows the start panel.
                for (int i = 0; i < url.Count; i++)
                {
                    // An empty path stops counting, leaving over at 0 so the temp-part search
                    // below decides.
                    if (DownloadPath.Text == "") break;
                    string f = r.ReadLine();
                    long fileSize = 0;
                    try
                    {
                        FileInfo info = new FileInfo(DownloadPath.Text + f);
                        fileSize = info.Length;

                    }
                    catch (Exception)
                    {
                    }

                    long webFileSize = toDigit(r.ReadLine());
                    hasDownSize += fileSize;
                    totalSize += webFileSize;
                    // Within 20 bytes of the recorded size counts as complete: local 1000 against
                    // recorded 1010 counts, 1000 against 1030 does not.
                    if (Math.Abs(fileSize - webFileSize) < 20) over++;
                }

                if (over == url.Count)
                {
                    //下载完成
                    DownloadingPanel.Visibility = Visibility.Visible;
                    DownloadPanel.Visibility = Visibility.Collapsed;
                    install.Visibility = Visibility.Visible;
                    process.Maximum = process.Value = 1;
                    setDownloadState(OVER);
                }
                else
                {
                    if (over == 0)
                    {
                        bool isFind = false;
                        //全部没下载，但是有下载过的文件
                        for (int i = 0; i < url.Count; i++)
                        {
                            for (int j = 0; j < 5; j++)
                            {
                                // Part names join the URL index and a part number 0 to 4, so URL
                                // 1, part 3 is "13.tmp".
                                string fn = i.ToString() + j.ToString() + ".tmp";

                                if (File.Exists(DownloadPath.Text + fn))
                                {
                                    isFind = true;
                                    break;
                                }
                            }
                            if (isFind) break;
                        }

                        if (!isFind)
                        {
                            // Thrown only to jump into the catch below, which shows the fresh
                            // start panel when nothing was ever downloaded.
                            throw new IndexOutOfRangeException();
                        }
                    }

                    DownloadingPanel.Visibility = Visibility.Visible;
                    DownloadPanel.Visibility = Visibility.Collapsed;
                    // Resumes in PAUSE, with the bar set from the sizes on disk; the user restarts
                    // it through cancel_Click.
                    d = new Downloader(url, DownloadPath.Text);
                    process.Maximum = totalSize;
                    process.Value = hasDownSize;

                    setDownloadState(PAUSE);
                }

                r.Close();
                fs.Close();

            }
            catch (System.Exception)
            {
                if (fs != null) fs.Close();
                DownloadingPanel.Visibility = Visibility.Collapsed;
                DownloadPanel.Visibility = Visibility.Visible;
            }


            //初始化web url
            web = new Image[] { web1, web2, web3 };
            webShow(0);
        }

        private long toDigit(String s)
        {
            // The text SpeedSet gets as its default limit in set_Click maps to 100000000.
            if (s == "不限制") return 100000000;
            long k = 0;
            for (int i = 0; i < s.Length; i++)
            {
                // Any non-digit makes the whole value 0; an empty string also yields 0. Example:
                // "1234" gives 1234.
                if (s[i] < '0' || s[i] > '9') return 0;
                k = k * 10 + s[i] - '0';
            }
            return k;
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (d != null)
            {
                NotifyServer("中止下载");
                d.stop();
            }
        }

        private void NotifyLaunch()
        {
            NotifyServer("启动下载");
        }

        private void NotifyServer(string state)
        {
            DownloadAddress da = new DownloadAddress();
            // One particular channel value turns off all notifications.
            if (da.channel == "zenvalor") return;

            string serverAddr = "http://stats.example";
            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(serverAddr);
            req.Method = "Post";
            req.ContentType = "application/json";
            req.Headers["X-PROXIMA-PROJECT"] = "dt2";
            req.Headers["X-PROXIMA-TYPE"] = "performance";
            req.Headers["X-PROXIMA-TOKEN"] = "YOUR_TOKEN_HERE";
            // Completes jsonData, for example with the step set by NotifyLaunch, into one JSON
            // object.
            string requestData = jsonData + "\"step\":\"" + state + "\"}";
            Byte[] jsonByteData = Encoding.UTF8.GetBytes(requestData);
            req.ContentLength = jsonByteData.Length;

            try
            {
                using (Stream reqStream = req.GetRequestStream())
                {
                    reqStream.Write(jsonByteData, 0, jsonByteData.Length);
                    reqStream.Close();
                }
            }
            catch (System.Exception exception)
            {
                System.Console.WriteLine(exception.Message);
            }
            // The response is never read; the request is aborted once the body has been written or
            // the write has failed.
            req.Abort();
        }


        private void ChoosePath_Click(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog f = new System.Windows.Forms.FolderBrowserDialog();

            // Any result except Cancel is accepted, including an unchanged selection.
            if (f.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
                return;

            string path = f.SelectedPath.Trim();
            DownloadPath.Text = path;
        }


        private void Start_Click(object sender, MouseButtonEventArgs e)
        {
            // Paths longer than 200 characters are refused before any Downloader is created.
            if (DownloadPath.Text.Length > 200)
            {
                error.Content = "路径太长";
                return;
            }

            error.Content = "";
            d = new Downloader(url, DownloadPath.Text);

            // getWebFileSize returns an empty string on success and an error message otherwise,
            // shown as is.
            String msg = d.getWebFileSize();
            error.Content = msg;
            if (msg != "")
                return;
            if (!d.CheckFilePath())
            {
                error.Content = "文件夹有问题";
                return;
            }
            // Compared in megabytes, with a 400 MB margin: a 2048 MB download needs at least 2448
            // MB free on the target drive.
            if (d.TotalSize / 1048576 + 400 > getDiskFreeSpace(DownloadPath.Text))
            {
                error.Content = "磁盘空间不足";
                return;
            }


            try
            {
                // Saved before the download starts so that init restores this folder on the next
                // launch.
                System.IO.File.WriteAllText(lastPathInfo, d.SavePath, System.Text.Encoding.UTF8);
            }
            catch (Exception) { };

            process.Maximum = d.TotalSize;

            preStart();

            DownloadPanel.Visibility = Visibility.Collapsed;
            DownloadingPanel.Visibility = Visibility.Visible;

            // Builds the name/size line pairs that init reads back, in the same order as url.
            string txt = "";
            int id = 0;
            foreach (string link in url)
            {
                txt = txt + d.getFileName(link) + "\r\n";
                txt = txt + d.fileSize[id++] + "\r\n";
            }

            try
            {
                // Written before d.start so that a download cut short can still be found and
                // resumed by init.
                System.IO.File.WriteAllText(downloadFileInfoPath, txt, System.Text.Encoding.UTF8);
            }
            catch (Exception) { }

            NotifyServer("开始下载");
            d.start();
        }

        private void preStart()
        {
            error.Content = "";
            //启动计时器
            timer = new DispatcherTimer();
            timer.Tick += new EventHandler(checkDownload);
            timer.Interval = new TimeSpan(0, 0, countSecond);
            timer.Start();
            setDownloadState(DOWNLOADING);
        }

        private long getDiskFreeSpace(string path)
        {
            // Uses only the first character as the drive letter: "d:\games" becomes "D:\". A path
            // with no matching drive gives 0, which fails the space check.
            path = path[0].ToString().ToUpper() + ":\\";
            DriveInfo[] drives = DriveInfo.GetDrives();
            long size = 0;
            foreach (DriveInfo drive in drives)
            {
                if (drive.Name == path)
                {
                    // Converted to whole megabytes to match the unit used in Start_Click.
                    size = drive.TotalFreeSpace / 1024 / 1024;
                    break;
                }
            }
            return size;
        }


        private void checkDownload(object sender, EventArgs e)
        {
            process.Value = d.HasDown();
            if (d.DownloadFinish())
            {
                setDownloadState(OVER);
                //下载已完成
                downloadSpeed.Content = "";
                downloadeMsg.Content = "";
                unzip.Content = "正在合成文件...";
                // Download polling ends here and merge polling takes over. DispatcherTimer ticks
                // run on the UI thread, so checkMerge cannot fire until this handler has returned.
                timer.Stop();

                timer = new DispatcherTimer();
                timer.Tick += new EventHandler(checkMerge);
                timer.Interval = new TimeSpan(0, 0, 1);
                timer.Start();

                for (int i = 0; i < url.Count; i++)
                {
                    d.mergeFile(i);
                }
            }
            else
            {
                // Bytes gained since the last tick divided by the tick length in seconds.
                downloadSpeed.Content = getSizeString((d.HasDown() - preHasDown) / countSecond) + "/S";

                //显示有多少MB，有多少MB
                downloadeMsg.Content = getSizeString(d.HasDown()) + "/" + getSizeString(d.TotalSize) + "  " + getFormatTime(d.TotalSize - d.HasDown(), d.HasDown() - preHasDown);
            }
            // Updated on every tick, including the finishing one, so the next delta starts from
            // the current count.
            preHasDown = d.HasDown();
        }

        private void checkMerge(object sender, EventArgs e)
        {
            if (d.MergeFinish())
            {
                timer.Stop();
                unzip.Content = "";
                install.Visibility = Visibility.Visible;

                NotifyServer("完成下载");
            }
        }

        /// <summary>
        /// The cancel button shows two images per state, one for hover and one for normal; the
        /// mouse enter and leave handlers call this again to swap them.
        /// </summary>
        private void setDownloadState(int state)
        {
            downloadState = state;
            if (state == DOWNLOADING)
            {
                if (cancel.IsMouseOver)
                {
                    setImageSource(cancel, "Image/下载按钮05.png");
                }
                else
                {
                    setImageSource(cancel, "Image/下载按钮06.png");
                }
            }
            else if (state == PAUSE)
            {
                if (cancel.IsMouseOver)
                {
                    setImageSource(cancel, "Image/下载按钮04.png");
                }
                else
                {
                    setImageSource(cancel, "Image/下载按钮03.png");
                }
            }
            else
            {
                if (cancel.IsMouseOver)
                {
                    setImageSource(cancel, "Image/下载按钮02.png");
                }
                else
                {
                    setImageSource(cancel, "Image/下载按钮01.png");
                }
            }
        }

        private string getFormatTime(long total, long speed)
        {
            if (d.DownloadFinish()) return "";
            // No progress in the last tick means no estimate, so the over-a-day text is shown.
            if (speed == 0) return "超过一天";
            // Remaining bytes divided by bytes per tick: 7,384,000 left at 1000 per tick gives
            // 7384 s, shown as 02:03:04.
            long sp = total / speed;
            long second = sp % 60;
            long minute = (sp / 60) % 60;
            long hour = ((sp / 60) / 60) % 24;
            // Any estimate of 86400 seconds or more shows the over-a-day text instead of a time.
            if (((sp / 60) / 60 / 24) > 0) return "超过一天";
            return (hour.ToString("#00") + ":" + minute.ToString("#00") + ":" + second.ToString("#00"));
        }

        private string getSizeString(long value)
        {
            // Binary units with two decimals: 1536 becomes "1.50KB" and 1048576 becomes "1.00MB".
            if (value < 1024)
            {
                return value.ToString() + "B";
            }
            else if (value < 1048576)
            {
                return (value * 1.0 / 1024.0).ToString("#0.00") + "KB";
            }
            else if (value < 1073741824)
            {
                return (value * 1.0 / 1048576.0).ToString("#0.00") + "MB";
            }
            else
            {
                return (value * 1.0 / 1073741824.0).ToString("#0.00") + "GB";
            }
        }

        //显示web广告
        private void webShow(int id)
        {
            // Exactly one of the three images is shown; an id outside 0 to 2 hides all three.
            for (int i = 0; i < 3; i++)
            {
                if (i == id)
                {
                    web[i].Visibility = Visibility.Visible;
                }
                else
                {
                    web[i].Visibility = Visibility.Collapsed;
                }
            }
        }

        private void cancel_Click(object sender, MouseButtonEventArgs e)
        {
            // Acts as a three-way button: it pauses an active download, resumes a paused one, and
            // opens the download folder once the download is done.
            if (downloadState == DOWNLOADING)
            {
                NotifyServer("中止下载");
                d.stop();
                downloadSpeed.Content = "0B/S";
                timer.Stop();
                setDownloadState(PAUSE);
            }
            else if (downloadState == PAUSE)
            {
                // preStart creates and starts a new polling timer and sets the DOWNLOADING state
                // before the Downloader restarts.
                preStart();
                //恢复下载
                timer.Start();
                d.start();
                setDownloadState(DOWNLOADING);
            }
            else
            {
                System.Diagnostics.Process.Start("explorer.exe", DownloadPath.Text);
            }
        }


        private void close_Click(object sender, MouseButtonEventArgs e)
        {
            Application.Current.MainWindow.Close();
        }

        private void setButtonBackground(object sender, string imgPath)
        {
            // Expects sender to be a Button, whose content is replaced by a stretched image.
            Button b = sender as Button;
            Image img = new Image();
            BitmapImage bit = new BitmapImage(new Uri(imgPath, UriKind.RelativeOrAbsolute));
            img.Source = bit;
            img.Stretch = Stretch.Fill;
            b.Content = img;
        }
        private void Enter(object sender, MouseEventArgs e)
        {
            setButtonBackground(sender, "Image/3.jpg");
        }
        private void Leave(object sender, MouseEventArgs e)
        {
            setButtonBackground(sender, "Image/enter.bmp");
        }
        private void be(object sender, MouseEventArgs e)
        {
            setButtonBackground(sender, "Image/enter.bmp");
        }
        private void bl(object sender, MouseEventArgs e)
        {
            setButtonBackground(sender, "Image/yxts.bmp");
        }

        private void setImageBackground(Image img, string imgPath)
        {
            BitmapImage bit = new BitmapImage(new Uri(imgPath, UriKind.RelativeOrAbsolute));
            img.Source = bit;
            img.Stretch = Stretch.Fill;
        }

        private void Image0_Enter(object sender, MouseEventArgs e)
        {
            // Each banner hover handler highlights its own banner with the "b" image, resets the
            // other two to "a", and shows the matching web image.
            setImageBackground(Image0, "Image/banner01b.png");
            setImageBackground(Image1, "Image/banner02a.png");
            setImageBackground(Image2, "Image/banner03a.png");
            webShow(0);
        }
        private void Image1_Enter(object sender, MouseEventArgs e)
        {
            setImageBackground(Image0, "Image/banner01a.png");
            setImageBackground(Image1, "Image/banner02b.png");
            setImageBackground(Image2, "Image/banner03a.png");
            webShow(1);
        }
        private void Image2_Enter(object sender, MouseEventArgs e)
        {
            setImageBackground(Image0, "Image/banner01a.png");
            setImageBackground(Image1, "Image/banner02a.png");
            setImageBackground(Image2, "Image/banner03b.png");
            webShow(2);
        }


        private void Install()
        {
            // Launches the first URL ending in ".exe" from the download folder; the loop stops
            // after that entry whether the launch worked or not.
            foreach (string link in url)
            {
                if (link.EndsWith(".exe"))
                {
                    try
                    {
                        string path = DownloadPath.Text;
                        if (!path.EndsWith("\\")) path += "\\";
                        Process.Start(path + "\\" + getFileName(link));
                        break;
                    }
                    catch (Exception exception)
                    {
                        // A failed launch is reported in a message box and not retried.
                        MessageBox.Show(exception.Message);
                    }
                    break;
                }
            }
        }

        public string getFileName(string uri)
        {
            for (int i = uri.Length - 1; i >= 0; i--)
            {
                // Returns the text after the last '/': ".../a/setup.exe" gives "setup.exe"; with
                // no '/' at all the result is "error".
                if (uri[i] == '/') return uri.Substring(i + 1);
            }
            return "error";
        }

        private void set_Click(object sender, MouseButtonEventArgs e)
        {
            SpeedSet speedSet = null;
            try
            {
                // Reads two lines: a true/false flag for speed limiting, then the limit text
                // passed on to SpeedSet.
                FileStream fs = new FileStream(secretPath + "setting" + version + ".state", FileMode.Open, FileAccess.Read);
                StreamReader r = new StreamReader(fs, System.Text.Encoding.UTF8);
                string f = r.ReadLine();
                bool canLimitSpeed = false;
                if (f == "True" || f == "true") canLimitSpeed = true;
                else canLimitSpeed = false;
                f = r.ReadLine();
                speedSet = new SpeedSet(secretPath, version, canLimitSpeed, f);
                r.Close();
                fs.Close();
            }
            catch (Exception) { };
            // Reached when the settings file is missing or unreadable; defaults to no limiting.
            if (speedSet == null)
            {
                speedSet = new SpeedSet(secretPath, version, false, "不限制");
            }

            bool needPause = false;
            // A running download is paused while the modal dialog is open, so a new setting is
            // applied when it resumes.
            if (downloadState == DOWNLOADING && d != null)
            {
                needPause = true;
                d.stop();
                downloadSpeed.Content = "0B/S";
                timer.Stop();
                setDownloadState(PAUSE);
            }

            // ShowDialog blocks until SpeedSet closes, so resuming happens only afterwards.
            speedSet.ShowDialog();

            if (needPause)
            {
                preStart();
                //恢复下载
                timer.Start();
                d.start();
                setDownloadState(DOWNLOADING);
            }
        }

        private void setImageSource(Image img, string imgPath)
        {
            BitmapImage bit = new BitmapImage(new Uri(imgPath, UriKind.RelativeOrAbsolute));
            img.Source = bit;
        }

        private void web1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("http://game.example/");
        }

        private void web2_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("https://game.example/2024/event/");
        }
        private void web3_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("http://game.example/index.html");
        }

        private void Start_MouseEnter(object sender, MouseEventArgs e)
        {
            setImageSource(Start, "Image/开始下载02.png");
        }

        private void Start_MouseLeave(object sender, MouseEventArgs e)
        {
            setImageSource(Start, "Image/开始下载01.png");
        }

        private void CloudGame_MouseEnter(object sender, MouseEventArgs e)
        {
            setImageSource(cloudgame, "Image/cloudgame02.png");
        }

        private void CloudGame_MouseLeave(object sender, MouseEventArgs e)
        {
            setImageSource(cloudgame, "Image/cloudgame01.png");
        }

        private void CloudGame_Click(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("https://cloudgame.example/gamestart.html?id=YOUR_GAME_ID&project_id=YOUR_PROJECT_ID");
        }

        private void ChoosePath_MouseEnter(object sender, MouseEventArgs e)
        {
            setImageSource(ChoosePath, "Image/更改文件夹02.png");
        }

        private void ChoosePath_MouseLeave(object sender, MouseEventArgs e)
        {
            setImageSource(ChoosePath, "Image/更改文件夹01.png");
        }

        private void set_MouseEnter(object sender, MouseEventArgs e)
        {
            setImageSource(set, "Image/设置02.png");
        }

        private void set_MouseLeave(object sender, MouseEventArgs e)
        {
            setImageSource(set, "Image/设置01.png");
        }

        private void minimize_Click(object sender, MouseButtonEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void minimize_MouseEnter(object sender, MouseEventArgs e)
        {
            setImageSource(minimize, "Image/最小化02.png");
        }

        private void minimize_MouseLeave(object sender, MouseEventArgs e)
        {
            setImageSource(minimize, "Image/最小化01.png");
        }
        private void close_MouseEnter(object sender, MouseEventArgs e)
        {
            setImageSource(close, "Image/关闭02.png");
        }

        private void close_MouseLeave(object sender, MouseEventArgs e)
        {
            setImageSource(close, "Image/关闭01.png");
        }

        private void cancel_MouseEnter(object sender, MouseEventArgs e)
        {
            // Re-applies the current state so that setDownloadState picks the hover or the normal
            // image from IsMouseOver.
            setDownloadState(downloadState);
        }

        private void cancel_MouseLeave(object sender, MouseEventArgs e)
        {
            setDownloadState(downloadState);
        }

        private void install_click(object sender, MouseButtonEventArgs e)
        {
            Install();
            // Closing the window raises MainWindow_Closing, which sends a stop notice and stops
            // the Downloader if one exists.
            Close();
        }

        private void install_MouseEnter(object sender, MouseEventArgs e)
        {
            setImageSource(install, "Image/点击安装02.png");
        }

        private void install_MouseLeave(object sender, MouseEventArgs e)
        {
            setImageSource(install, "Image/点击安装01.png");
        }
    }
}
