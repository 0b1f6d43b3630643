/*
 * A web view client that runs a given script after each page load and intercepts document
 * resources (.doc, .docx, .pdf, .xls, .xlsx). It downloads them into the public Downloads folder
 * and then opens them with an installed app that handles their type. OnLoadResource records the
 * current page's host before starting a download. DownloadFile attaches the user's session cookie
 * only when the file's host matches that page host. Download details are kept in instance fields
 * that the completion handler reads, so a second download started before the first finishes
 * overwrites them.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using Android.OS;
using Android.Webkit;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Utils;
using Xamarin.Forms;
using XLabs.Ioc;
using File = Java.IO.File;

namespace NorsaLix.BaseKit.Droid.Services
{
    public class JavascriptWebViewClient : WebViewClient
    {
        private string _javascript;
        /// <summary>
        /// Set by DownloadFile and read when the download completes; these fields describe only the
        /// most recent download.
        /// </summary>
        String filename = "";
        String filepath = "";
        String filedir = "";
        String pageHost = null;
        public JavascriptWebViewClient(string javascript) 
        {
            _javascript = javascript;
        }

        public override void OnPageFinished(Android.Webkit.WebView view, string url)
        {
            base.OnPageFinished(view, url);
            // The result callback is null, so whatever the script returns is ignored.
            view.EvaluateJavascript(_javascript, null);   
        }


        public override void OnLoadResource(Android.Webkit.WebView view, string url)
        {
            base.OnLoadResource(view, url);
            //Asking whether file ends with PDF, DOC or XLS                 
            if (checkExtention(url))
            {
                // view.Url is the page being shown and url is the resource; the page host is
                // stored for the cookie check in DownloadFile.
                pageHost = GetHost(view.Url);
                DownloadFile(url);
            }
        }

        public override void OnFormResubmission(Android.Webkit.WebView view, Android.OS.Message dontResend, Android.OS.Message resend)
        {
            base.OnFormResubmission(view, dontResend, resend);
        }

        public void DownloadFile(String url)
        {
            //Get the download path for the selected file
            var localPath = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath;

            WebClient client = new WebClient();
            // The current user is resolved for every download, even when the cookie ends up not
            // being sent.
            var userDetails = Resolver.Resolve<ITMatixClient>().GetCurrentUser();
            client.Headers.Add("User-Agent", "Mozilla/4.0 (compatible; MSIE 8.0)");
            var fileHost = GetHost(url);
            // Hosts are compared case-insensitively; if either URL cannot be parsed, its host is
            // null and no session cookie is sent.
            if (fileHost != null && pageHost != null && string.Equals(fileHost, pageHost, StringComparison.OrdinalIgnoreCase))
            {
                client.Headers.Add(HttpRequestHeader.Cookie, "sessionid=" + userDetails.SessionId);
            }
            client.DownloadFileCompleted += Downloader_DownloadFileCompleted;
            // The file name is the last segment of the URL, and the file is written directly into
            // the Downloads folder.
            var filePath = System.IO.Path.Combine(localPath, System.IO.Path.GetFileName(url));
            filename = System.IO.Path.GetFileName(url);
            filepath = filePath;
            filedir = localPath;
            client.DownloadFileAsync(new Uri(url), filePath);
        }

        /// <summary>
        /// Returns null for empty, relative or host-less addresses, so the comparison in
        /// DownloadFile treats them as not matching.
        /// </summary>
        private static string GetHost(string address)
        {
            Uri parsed;
            if (!string.IsNullOrEmpty(address) && Uri.TryCreate(address, UriKind.Absolute, out parsed) && !string.IsNullOrEmpty(parsed.Host))
            {
                return parsed.Host;
            }
            return null;
        }

        /// <summary>
        /// Errors are only written to the console; the viewer opens only on success.
        /// </summary>
        private void Downloader_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Console.WriteLine(e.Error.Message);
            }
            else
            {
                Console.WriteLine("Download Completed!!!");
                //Display the file after download is completed
                ShowPDFTXTFromLocal(filename, filepath, filedir);
            }
        }

        //Function to check whether file is of PDF, DOC or XLS
        public Boolean checkExtention(String filePath)
        {
            Boolean isPdfOrTxt = false;
            string ext = System.IO.Path.GetExtension(filePath);
            // The match ignores case. A URL with a query string keeps the query in its extension,
            // for example ".pdf?v=2", so it is not matched. A URL with no extension gives an empty
            // string and returns false.
            switch (ext.ToLower())
            {
                case ".doc":
                case ".docx":
                    isPdfOrTxt = true;
                    break;
                case ".pdf":
                    isPdfOrTxt = true;
                    break;
                case ".xls":
                case ".xlsx":
                    isPdfOrTxt = true;
                    break;
                default:
                    isPdfOrTxt = false;
                    break;
            }

            return isPdfOrTxt;
        }

        //Show the file downloaded using the application installed in the android device
        public void ShowPDFTXTFromLocal(String filename, String filepath, String filedir)
        {
            File file = new File(filepath);
            if (file.Exists())
            {
                // The intent is built and started on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    var uri = Android.Net.Uri.FromFile(file);

                    var viewPDFtxtIntent = new Android.Content.Intent(Android.Content.Intent.ActionView);
                    // The MIME type comes from the lower-cased extension; an unknown extension
                    // yields null.
                    String MimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension(MimeTypeMap.GetFileExtensionFromUrl(uri.ToString()).ToLower());
                    viewPDFtxtIntent.SetDataAndType(uri, MimeType);
                    // NewTask opens the viewer in its own task, apart from this app's activity
                    // stack.
                    viewPDFtxtIntent.SetFlags(Android.Content.ActivityFlags.ClearWhenTaskReset | Android.Content.ActivityFlags.NewTask);
                    try
                    {
                        // If no installed app can handle the type, starting the activity throws,
                        // the exception is swallowed, and nothing is shown.
                        Forms.Context.StartActivity(viewPDFtxtIntent);
                    }
                    catch (Exception e)
                    {

                    }
                });
            }
        }
    }
}
