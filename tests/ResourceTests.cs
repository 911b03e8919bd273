/*
 * Checks that every image path named in the two windows' XAML and code-behind is built into the
 * assembly's WPF resources. A regex collects the quoted Image/ paths from the source files. All
 * keys are read from the g.resources manifest stream, and each name is looked up after being
 * escaped and lower-cased the way those keys are stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using System.Text.RegularExpressions;
using Xunit;

namespace DtwsDownloader.Tests
{
    public class ResourceTests
    {
        /// <summary>
        /// InitializeComponent and setImageSource load "Image/x.png" from the exe's WPF resources,
        /// whose keys are the lower-cased paths with non-ASCII characters %-escaped as UTF-8.
        /// </summary>
        [Fact]
        public void EveryPictureTheWindowsNameIsBuiltIn()
        {
            // Walks four directories up from the test binaries to reach the src folder.
            string src = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "src");
            List<string> names = new List<string>();
            foreach (string f in new[] { "MainWindow.xaml", "MainWindow.xaml.cs", "SpeedSet.xaml", "SpeedSet.xaml.cs" })
            {
                foreach (Match m in Regex.Matches(File.ReadAllText(Path.Combine(src, f)), "\"((set)?Image/[^\"]+)\""))
                {
                    names.Add(m.Groups[1].Value);
                }
            }
            HashSet<string> keys = new HashSet<string>();
            using (ResourceReader r = new ResourceReader(typeof(Downloader).Assembly.GetManifestResourceStream("DtwsDownloader.g.resources")))
            {
                foreach (DictionaryEntry e in r)
                {
                    keys.Add((string)e.Key);
                }
            }

            // Requiring more than 40 matches stops the check from passing vacuously if the regex
            // finds nothing.
            Assert.True(names.Count > 40);
            Assert.All(names, n => Assert.Contains(Uri.EscapeUriString(n).ToLowerInvariant(), keys));
        }
    }
}
