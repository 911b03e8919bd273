/*
 * Small settings window for the download speed limit: a checkbox image turns limiting on or off, a
 * text box holds the limit and up and down buttons step it. Confirming writes the state to
 * secretPath + "setting" + version + ".state", which Downloader.start reads on its next run. The
 * window drags itself with mouse capture, and paired enter and leave handlers swap button images
 * as the pointer moves over them.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

namespace DtwsDownloader
{
    public partial class SpeedSet : Window
    {
        private string secretPath;
        /// <summary>
        /// True when limiting is on; it picks the checkbox image, whether the text box can be
        /// edited and the first line saved.
        /// </summary>
        private bool isChecked;
        public bool IsChecked
        {
            get => isChecked;
            set { isChecked = value; }
        }

        private string version;

        /// <summary>
        /// inDrag is set by a left press and cleared on release; anchorPoint holds the last pointer
        /// position in screen coordinates.
        /// </summary>
        private bool inDrag;
        private Point anchorPoint;
        private bool iscaptured;

        /// <summary>
        /// 限速模式下载的配置文件
        /// </summary>
        /// <param name="path"></param>
        /// <param name="ver"></param>
        /// <param name="check"></param>
        /// <param name="speedLimit"></param>
        public SpeedSet(string path, string ver, bool check = false, string speedLimit= "不限制")
        {
            secretPath = path;
            IsChecked = check;
            version = ver;
            // Uses the same name Downloader.start opens when given the same folder and version.
            setFilePath = secretPath + "setting" + version + ".state";
            InitializeComponent();
            this.DownloadLimit.Text = speedLimit;
            if (IsChecked)
            {
                // Checked means limiting is on, so the limit text can be edited; otherwise it is
                // read-only.
                setImageSource(CheckDownloadLimit, "setImage/勾选02.png");
                this.DownloadLimit.IsReadOnly = false;
            }
            else
            {
                setImageSource(CheckDownloadLimit, "setImage/勾选01.png");
                this.DownloadLimit.IsReadOnly = true;
            }
            //居中显示
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        //拖动窗口
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Screen coordinates keep the anchor valid while the window moves under the pointer.
            anchorPoint = this.PointToScreen(e.GetPosition(this));
            inDrag = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (inDrag)
            {
                if (!iscaptured)
                {
                    // Capturing on the first move keeps move events arriving even when the pointer
                    // leaves the window.
                    this.CaptureMouse();
                    iscaptured = true;
                }
                Point current = this.PointToScreen(e.GetPosition(this));
                // A pointer moving from (100, 50) to (110, 45) moves the window 10 right and 5 up.
                this.Left = this.Left + current.X - anchorPoint.X;
                this.Top = this.Top + current.Y - anchorPoint.Y;
                anchorPoint = current;
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (inDrag)
            {
                inDrag = false;
                iscaptured = false;
                // Releasing capture ends the drag so later moves no longer shift the window.
                this.ReleaseMouseCapture();
            }
        }

        private string setFilePath;
        //确定按钮
        private void ensure_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Writes two lines: "True" or "False", then the limit text. Downloader.start reads
                // the second line only after "True". FileMode.Create truncates any earlier file.
                // If the folder is missing or opening fails, the error is shown, nothing is saved
                // and the window stays open.
                FileStream fs = new FileStream(setFilePath, FileMode.Create);
                StreamWriter sw = new StreamWriter(fs);
                if (IsChecked)
                {
                    sw.WriteLine("True");
                }
                else
                {
                    sw.WriteLine("False");
                }
                // With limiting off this is the label from the constructor or
                // CheckDownloadLimit_Click; start ignores the second line in that case.
                sw.WriteLine(this.DownloadLimit.Text);
                sw.Close();
                fs.Close();
            }
            catch(Exception exception)
            {
                MessageBox.Show(exception.Message);
                return;
            }
            // The window closes only after a successful save.
            this.Close();
        }
        /// <summary>
        /// 取消按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cancel_Click(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 限制输入字符
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DownloadLimit_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //数据类型除数字和退格键外不可以输入
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
            {
                // Any key pressed with Shift held is blocked, so shifted symbols on the digit row
                // can't be typed.
                e.Handled = true;
                return;
            }
            // Only row and keypad digits plus Delete, Backspace, Tab, Enter, Left and Right get
            // through; a letter key is marked handled and dropped.
            if (e.Key < Key.D0 || e.Key > Key.D9)
            {
                if (e.Key < Key.NumPad0 || e.Key > Key.NumPad9)
                {
                    if (e.Key != Key.Delete && e.Key != Key.Back && e.Key != Key.Tab && 
                        e.Key != Key.Return && e.Key != Key.Left && 
                        e.Key != Key.Right)
                        e.Handled = true;

                }

            }
        }
        /// <summary>
        /// 限速值增加
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SpeedUp_Click(object sender, MouseButtonEventArgs e)
        {
            if(IsChecked == true)
            {
                // The buttons do nothing while limiting is off; the cap keeps the value below
                // 100000000, which toDigit gives for the no-limit label.
                int count = toDigit(this.DownloadLimit.Text) + 1;
                if(count > 99999999)
                {
                    count = 99999999;
                }
                this.DownloadLimit.Text = count.ToString();
            }
        }
        /// <summary>
        /// 限速值减少
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SpeedDown_Click(object sender, MouseButtonEventArgs e)
        {
            if (IsChecked == true)
            {
                int count = toDigit(this.DownloadLimit.Text) - 1;
                // The floor keeps the limit at least 1.
                if(count <= 0)
                {
                    count = 1;
                }
                this.DownloadLimit.Text = count.ToString();
            }
        }
        /// <summary>
        /// 字符串转数字
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private int toDigit(string s)
        {
            if(s== "不限制")
            {
                return 100000000;
            }
            int result = 0;
            for(int i = 0;i< s.Length; i++)
            {
                if (!(s[i] >= '0' && s[i]<= '9'))
                {
                    return 0;
                }
                result = result*10 + (s[i] - '0');
            }
            return result;
        }
        private void DownloadLimit_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty or non-numeric text becomes "1", so a saved limit with limiting on is at least
            // 1; the no-limit label maps to 100000000 and is kept.
            if (toDigit(this.DownloadLimit.Text) < 1)
            {
                this.DownloadLimit.Text = "1";
            }
        }
        /// <summary>
        /// 设图片
        /// </summary>
        /// <param name="img"></param>
        /// <param name="imgPath"></param>
        private void setImageSource(Image img,string imgPath)
        {
           // RelativeOrAbsolute lets the relative image paths used by the handlers be passed as
           // they are.
           BitmapImage imgTemp = new BitmapImage(new Uri(imgPath, UriKind.RelativeOrAbsolute));
            img.Source = imgTemp;
        }
        private void close_Click(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Each pair of handlers shows the 02 image while the pointer is over a control and the 01
        /// image after it leaves.
        /// </summary>
        private void close_MouseEnter(object sender, MouseEventArgs e)
        {
            setImageSource(close, "setImage/关闭02.png");
        }

        private void close_MouseLeave(object sender, MouseEventArgs e)
        {
            setImageSource(close, "setImage/关闭01.png");
        }

        private void SpeedUp_MouseEnter(object sender, MouseEventArgs e)
        {
            setImageSource(SpeedUp, "setImage/上02.png");
        }

        private void SpeedUp_MouseLeave(object sender, MouseEventArgs e)
        {
            setImageSource(SpeedUp, "setImage/上01.png");
        }

        private void SpeedDown_MouseEnter(object sender, MouseEventArgs e)
        {
            setImageSource(SpeedDown, "setImage/下02.png");
        }

        private void SpeedDown_MouseLeave(object sender, MouseEventArgs e)
        {
            setImageSource(SpeedDown, "setImage/下01.png");
        }

        private void ensure_MouseLeave(object sender, MouseEventArgs e)
        {
            setImageSource(ensure, "setImage/确定01.png");
        }

        private void ensure_MouseEnter(object sender, MouseEventArgs e)
        {
            setImageSource(ensure, "setImage/确定02.png");
        }

        private void cancel_MouseLeave(object sender, MouseEventArgs e)
        {
            setImageSource(cancel, "setImage/取消01.png");
        }

        private void cancel_MouseEnter(object sender, MouseEventArgs e)
        {
            setImageSource(cancel, "setImage/取消02.png");
        }

        private void CheckDownloadLimit_Click(object sender, MouseButtonEventArgs e)
        {
            if (IsChecked == true)
            {
                setImageSource(CheckDownloadLimit, "setImage/勾选01.png");
                this.IsChecked = false;
                // Turning limiting off shows the label, which the TextChanged check keeps because
                // toDigit maps it to 100000000.
                this.DownloadLimit.Text = "不限制";
                this.DownloadLimit.IsReadOnly = true;
            }
            else
            {
                setImageSource(CheckDownloadLimit, "setImage/勾选02.png");
                this.IsChecked = true;
                this.DownloadLimit.IsReadOnly = false;
                // Turning limiting on starts at 1000, which Downloader.start turns into 1000 << 10
                // bytes per second.
                this.DownloadLimit.Text = "1000";
            }

        }
    }

}
