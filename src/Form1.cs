/*
 * Brings a local copy of server-hosted files up to date, then launches SmartMirror.exe and exits.
 * On load it stops the running SmartMirror process and reads the server address from URL.txt. It
 * then fetches three JSON lists from the server: root items, images and videos. Missing or
 * size-mismatched files are downloaded asynchronously, and local images or videos the server no
 * longer lists are deleted. If nothing was downloaded, the app is launched at once; otherwise the
 * timer waits until the shared download counter falls back to zero.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using Newtonsoft.Json.Linq;

namespace Updater
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Set once any download has started, so that the timer, not the load handler, launches the
        /// app and exits.
        /// </summary>
        private bool DownloadState = false;
        /// <summary>
        /// Number of downloads still in flight: raised in DownloadFile and lowered in
        /// DownloadFileCompleted.
        /// </summary>
        private int DownloadCount = 0;
        private string ServerUrl = "localhost";
        /// <summary>
        /// Local file names not yet matched against the server's list; whatever remains after the
        /// sync is deleted from disk.
        /// </summary>
        private List<string> VideoList = new List<string>();
        private List<string> ImageList = new List<string>();

        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // Only the first process whose name starts with SmartMirror is stopped, and it is
            // waited on before any file is touched.
            foreach (Process proc in Process.GetProcesses())
            {
                if(proc.ProcessName.StartsWith("SmartMirror"))
                {
                    proc.Kill();
                    proc.WaitForExit();
                    break;
                }
            }
            
            if (!File.Exists("./URL.txt"))
                File.WriteAllText("./URL.txt", "localhost", Encoding.UTF8);
            ServerUrl = File.ReadAllText("./URL.txt", Encoding.UTF8);
            if (ServerUrl.Length > 0 && ServerUrl.LastIndexOf('/') == ServerUrl.Length - 1)
                ServerUrl = ServerUrl.Substring(0, ServerUrl.Length - 1);

            CheckDirectory();
            CheckList();
            string res;
            JArray jarr;

            try
            {
                res = GetStringData(ServerUrl + "/item/Info");
                // When the fetch fails, GetStringData returns "-1". That is a JSON number, not an
                // array, so Parse throws and the catch below runs.
                jarr = JArray.Parse(res);
                if (res != "-1")
                {
                    for (int i = 0; i < jarr.Count; ++i)
                    {
                        string filename = jarr[i]["name"].ToString();
                        string url = ServerUrl + "/item/" + filename;
                        string info = "./" + filename;
                        // Names that resolve outside the target folder, such as "../x", are
                        // skipped.
                        if (IsInsideFolder(".", info))
                            CheckFile(url, info);
                    }
                }
            }
            catch (Exception ex) { }


            try
            {
                res = GetStringData(ServerUrl + "/image/Info");
                jarr = JArray.Parse(res);
                if (res != "-1")
                {
                    for (int i = 0; i < jarr.Count; ++i)
                    {
                        string filename = jarr[i]["name"].ToString();
                        string url = ServerUrl + "/image/" + filename;
                        string info = "./Image/" + filename;
                        if (IsInsideFolder("./Image", info))
                            CheckFile(url, info);
                        // Each name the server lists is dropped from ImageList, so the list ends
                        // up holding only local files the server no longer has.
                        for (int j = 0; j < ImageList.Count; ++j)
                            if (ImageList[j] == filename)
                                ImageList.RemoveAt(j);
                    }
                }
            }
            catch(Exception ex) { ImageList.Clear(); }

            try
            {
                res = GetStringData(ServerUrl + "/video/Info");
                jarr = JArray.Parse(res);
                if (res != "-1")
                {
                    for (int i = 0; i < jarr.Count; ++i)
                    {
                        string filename = jarr[i]["name"].ToString();
                        string url = ServerUrl + "/video/" + filename;
                        string info = "./Video/" + filename;
                        if (IsInsideFolder("./Video", info))
                            CheckFile(url, info);
                        for (int j = 0; j < VideoList.Count; ++j)
                            if (VideoList[j] == filename)
                                VideoList.RemoveAt(j);
                    }
                }
            }
            catch (Exception ex) { VideoList.Clear(); }


            // Removes local images and videos the server no longer lists; this runs only after all
            // three lists have been processed.
            for (int i = 0; i < ImageList.Count; ++i)
                File.Delete("./Image/" + ImageList[i]);
            for (int i = 0; i < VideoList.Count; ++i)
                File.Delete("./Video/" + VideoList[i]);

            // No download was started, so there is nothing for the timer to wait on.
            if (DownloadState == false)
            {
                RunService();
                Application.Exit();
            }
        }

        /// <summary>
        /// Resolves both paths to absolute form and checks the prefix, case-insensitively. The
        /// separator is appended so that "./Image" does not also match a sibling such as
        /// "./ImageX". Any path error yields false.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string target)
        {
            try
            {
                string root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(target);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A missing file is downloaded directly. An existing file is compared by byte size against
        /// the Content-Length of a HEAD response, e.g. 1000 local bytes against 1200 reported, and
        /// replaced when they differ. Exceptions from the HEAD request propagate to the caller's
        /// catch, which ends processing of that list.
        /// </summary>
        private void CheckFile(string url, string info)
        {
            if (!File.Exists(info))
                DownloadFile(url, info);
            else
            {
                WebRequest web = WebRequest.Create(url);
                web.Method = "HEAD";
                FileInfo file = new FileInfo(info);
                using(WebResponse wr = web.GetResponse())
                {
                    if(file.Length != wr.ContentLength)
                    {
                        File.Delete(info);
                        DownloadFile(url, info);
                    }
                }
            }
        }

        private void CheckList()
        {
            VideoList.Clear();
            if (Directory.Exists("./Video"))
            {
                DirectoryInfo dir = new DirectoryInfo("./Video");
                foreach (var file in dir.GetFiles())
                {
                    VideoList.Add(file.Name);
                }
            }
            ImageList.Clear();
            if (Directory.Exists("./Image"))
            {
                DirectoryInfo dir = new DirectoryInfo("./Image");
                foreach (var file in dir.GetFiles())
                {
                    ImageList.Add(file.Name);
                }
            }
        }

        private void CheckDirectory()
        {
            if (!Directory.Exists("./Video"))
                Directory.CreateDirectory("./Video");
            if (!Directory.Exists("./Image"))
                Directory.CreateDirectory("./Image");
        }

        /// <summary>
        /// Returns the response body of a GET that must complete within 2 seconds. Any failure
        /// yields the sentinel "-1", which callers check for.
        /// </summary>
        private string GetStringData(string url)
        {
            try
            {
                String text = String.Empty;
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = "GET";
                request.Timeout = 2000;
                using (HttpWebResponse resp = request.GetResponse() as HttpWebResponse)
                {
                    using (StreamReader sr = new StreamReader(resp.GetResponseStream()))
                    {
                        text = sr.ReadToEnd();
                    }
                }
                return text;
            }
            catch (Exception ex)
            {
                return "-1";
            }
        }

        private string RemoveHTMLTag(string raw)
        {
            return Regex.Replace(raw, "<(.|\\n)*?>", string.Empty);
        }

        /// <summary>
        /// UserState is the destination path passed to DownloadFileAsync, so a failed or cancelled
        /// download's partial file is removed.
        /// </summary>
        private void DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            --DownloadCount;
            if (e.Error != null || e.Cancelled)
                File.Delete((string)e.UserState);
        }

        private void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // The bar shows the percentage of whichever download reported most recently, not a
            // total across downloads.
            progressBar1.Value = e.ProgressPercentage;
        }

        private bool DownloadFile(string link, string file)
        {
            using (WebClient WC = new WebClient())
            {
                WC.Headers.Add("User-Agent", "Mozilla/4.0 (compatible; MSIE 8.0)");
                WC.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadFileCompleted);
                WC.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadProgressChanged);
                try
                {
                    // The file path is passed as the user token so that the completion handler
                    // knows what to delete. The counter and flag are set only when the download
                    // starts without throwing.
                    WC.DownloadFileAsync(new Uri(link), file, file);
                    ++DownloadCount;
                    DownloadState = true;
                    return true;
                }
                catch (Exception ex)
                {
                    return false;
                }
            }
        }

        private bool RunService()
        {
            // The version falls back to 0 when the server cannot be reached or returns text that
            // is not an integer; the value is written to version.dat either way.
            int version = 0;

            try
            {
                string res = GetStringData(ServerUrl + "/version");
                if (res != "-1")
                    version = Convert.ToInt32(res);
            }
            catch (Exception ex)
            {
                version = 0;
            }

            File.WriteAllText("./version.dat", version.ToString(), Encoding.UTF8);

            try
            {
                // The app is started from the updater's own directory, regardless of the current
                // working directory.
                Process.Start(Application.StartupPath + "/SmartMirror.exe");
                return true;
            }
            catch(Exception ex)
            {
                return false;
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Polled every 500 ms; the app is launched only after downloads have started and every
            // one has completed, whether it succeeded or failed.
            if(DownloadState && DownloadCount == 0)
            {
                RunService();
                Application.Exit();
            }
        }
    }
}
