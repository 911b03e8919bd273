using System.Windows;

namespace DtwsDownloader
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The first window comes from StartupUri in App.xaml, so nothing is set up here.
        /// </summary>
        public App()
        {
        }
    }
}
