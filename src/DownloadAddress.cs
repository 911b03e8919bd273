/*
 * Builds the download address list: nPackageCount numbered archive volumes followed by one setup
 * executable, each address formed from version and channel.
 */
using System.Collections.Generic;

namespace DtwsDownloader
{
    class DownloadAddress
    {
        //提供下载的地址集合
        public List<string> url = new List<string>();
        public static string szPackageCount = "1";
        //版本号在这里查询
        public string version = "2.0.376";
        public string channel = "zenvalor";
        /// <summary>
        /// Parsed from the static string for each new instance, so it sets how many volume
        /// addresses the constructor adds.
        /// </summary>
        public int nPackageCount = int.Parse(szPackageCount);
        //初始化方法
        public DownloadAddress() {
            for (int i = 0; i < nPackageCount; ++i)
            {
                // Volume numbers start at 1 and are zero-padded to three digits, so one package
                // gives a single address ending in ".7z.001".
                url.Add("https://dl-b.gamefiles.example/dtws-data-zenvalor-" +
                    version + ".7z." + (i + 1).ToString("D3"));
            }

            url.Add("https://dl-b.gamefiles.example/dtws-setup-" + channel + "-" + version + ".exe");
        }
    }
}
