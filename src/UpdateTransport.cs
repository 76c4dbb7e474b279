/*
 * Downloads update files for the pad directory. It posts credentials plus the directory's MD5
 * inventory, receives a zip stream, and extracts each entry into the system temp directory while
 * reporting progress through the form's updateStatus. A shared MyAsyncContext is polled between
 * steps and between entries, so another thread can stop the download. Any cancellation yields the
 * shared TRANSPORT_CANCELLED result, even if some files were already extracted.
 */
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace DataManager
{
    public class UpdateTransport
    {
        private readonly string requestString;

        private readonly string uri;
        private readonly DirectoryInfo paddir;
        private readonly MyAsyncContext asyncContext;

        public UpdateTransport(AuthenticationResult auth, DirectoryInfo paddir, MyAsyncContext asyncContext,
            int CheckForUpdate)
        {
            requestString = string.Format("source={0}&username={1}&password={2}&protocol=2&os={3}",
                "MatrixDataManager", HttpUtility.UrlEncode(auth.getUsername()), HttpUtility.UrlEncode(auth.getPassword()), "Windows");

            // Same mapping as the update query: 0 full, 1 partial, anything else full. These paths
            // start with a slash after the base URL.
            switch (CheckForUpdate)
            {
                case 0:
                    uri = Properties.Settings.Default.baseurl + "/users/download_update";
                    break;

                case 1:
                    uri = Properties.Settings.Default.baseurl + "/users/download_partial";
                    break;

                default:
                    uri = Properties.Settings.Default.baseurl + "/users/download_update";
                    break;
            }

            this.paddir = paddir;
            this.asyncContext = asyncContext;
        }

        public UpdateTransportResult transportCompleted(FileUpdateForm callback)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.AllowAutoRedirect = false;
            request.KeepAlive = false;
            request.ReadWriteTimeout = 300000;
            request.SendChunked = false;
            request.UserAgent = Constants.USER_AGENT;

            // A cancel requested earlier returns here before the server is contacted. The flag is
            // only read, never reset, in this class.
            if (asyncContext.IsCancelling)
            {
                return UpdateTransportResult.TRANSPORT_CANCELLED;
            }

            HttpWebResponse response = null;
            try
            {
                request.Method = Constants.METHOD_POST;
                request.ContentType = Constants.CONTENT_TYPE_URLENCODED;

                var requestPayload = getPayload();

                var postString = new StringBuilder();
                postString.Append(requestString);
                postString.Append("&payload=");
                postString.Append(HttpUtility.UrlEncode(requestPayload));

                var content = Encoding.UTF8.GetBytes(postString.ToString());

                // Checked again after building the payload, which hashes every listed file in the
                // pad directory.
                if (asyncContext.IsCancelling)
                {
                    return UpdateTransportResult.TRANSPORT_CANCELLED;
                }

                using (var stream = request.GetRequestStream())
                {
                    stream.Write(content, 0, content.Length);
                }

                response = (HttpWebResponse)request.GetResponse();

                if (asyncContext.IsCancelling)
                {
                    return UpdateTransportResult.TRANSPORT_CANCELLED;
                }

                var zipStream = response.GetResponseStream();

                List<LocalFileEntry> responses = unzipStream(callback, zipStream);
                if (asyncContext.IsCancelling)
                {
                    return UpdateTransportResult.TRANSPORT_CANCELLED;
                }

                // A cancel during extraction ends the loop early, and the check just above then
                // discards the partial list.
                return new UpdateTransportResult(responses);
            }
            catch (WebException ex)
            {
                // Only WebException is handled here; errors from reading the zip or writing files
                // reach the caller.
                if (ex.Response != null)
                {
                    return new UpdateTransportResult(((HttpWebResponse)ex.Response).StatusCode);
                }

                return new UpdateTransportResult("No web response received: " + ex.Message);
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }
        }

        private string getPayload()
        {
            return MD5Util.getDirectoryXml(paddir);
        }

        private List<LocalFileEntry> unzipStream(FileUpdateForm callback, Stream zipStream)
        {
            var responses = new List<LocalFileEntry>();

            // There could be any number of files in the stream we need to un-zip
            var s = new ZipInputStream(zipStream);
            // A trailing separator keeps the prefix check below strict. With base "C:\Temp\", a
            // path in "C:\Temp2\" fails the check, whereas it would pass against "C:\Temp".
            var baseDir = Path.GetFullPath(Path.GetTempPath());
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDir += Path.DirectorySeparatorChar;
            }

            try
            {
                ZipEntry theEntry;
                while ((theEntry = s.GetNextEntry()) != null)
                {
                    if (asyncContext.IsCancelling)
                    {
                        break;
                    }

                    var nameOnly = theEntry.Name;

                    var path = Path.GetFullPath(Path.Combine(baseDir, nameOnly));
                    // Entry names that resolve outside the temp folder, such as "..\x.pad", are
                    // skipped without being written or listed.
                    if (!path.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    callback.updateStatus(string.Format("Downloading {0}", nameOnly));

                    var data = new byte[4096];
                    var directory = Path.GetDirectoryName(path);
                    // The parent folder is created before the IsDirectory test. For a directory
                    // entry the full path ends with a separator, so GetDirectoryName returns that
                    // folder itself and it is created too.
                    Directory.CreateDirectory(directory);
                    if (theEntry.IsDirectory)
                    {
                        continue;
                    }
                    using (var m = File.Create(path))
                    {
                        // Copies the current entry's bytes from the zip stream through the
                        // 4096-byte buffer. Both values recorded are the entry name relative to
                        // the temp folder.
                        StreamUtils.Copy(s, m, data);

                        responses.Add(new LocalFileEntry(nameOnly, nameOnly));
                    }
                }

                return responses;
            }
            finally
            {
                s.Close();
            }
        }
    }
}
