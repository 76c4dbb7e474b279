/*
 * Asks the server how many updates are pending for a user. The constructor fixes the endpoint and
 * the form fields. requiresUpdate sends the MD5 inventory of the pad directory as the payload and
 * turns the plain-text reply into a QueryUpdateResponse. Failures of the web call become response
 * objects; other exceptions reach the caller.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace DataManager
{
    internal class QueryUpdateTransport
    {
        private readonly string requestString;

        private readonly DirectoryInfo paddir;
        private readonly string uri;

        public QueryUpdateTransport(string username, DirectoryInfo paddir, int CheckForUpdate)
        {
            // Only the username is sent for this query, with no password.
            requestString = string.Format("source={0}&username={1}&os={2}&protocol=2",
                "MatrixDataManager", HttpUtility.UrlEncode(username), "Windows");

            this.paddir = paddir;

            // 0 selects the full check, 1 the partial check, and any other value falls back to the
            // full check.
            switch (CheckForUpdate)
            {
                case 0: // Full Check
                    uri = Properties.Settings.Default.baseurl + "users/query_update";
                    break;

                case 1: // Partial Check
                    uri = Properties.Settings.Default.baseurl + "users/query_partial";
                    break;

                default:
                    uri = Properties.Settings.Default.baseurl + "users/query_update";
                    break;
            }
        }

        public QueryUpdateResponse requiresUpdate()
        {
            HttpWebRequest request = null;
            try
            {
                request = (HttpWebRequest)WebRequest.Create(uri);
            }
            catch (Exception ex)
            {
                // A malformed base URL makes Create throw, and the caller receives that error as a
                // message instead of an exception.
                return new QueryUpdateResponse(string.Format("Invalid URL {0}", ex.Message));
            }

            // The overall timeout and the stream read/write timeout are both five minutes (300000
            // ms).
            request.Timeout = 300000;
            request.AllowAutoRedirect = false;
            request.KeepAlive = false;
            request.ReadWriteTimeout = 300000;
            request.SendChunked = false;
            request.UserAgent = Constants.USER_AGENT;

            HttpWebResponse response = null;
            try
            {
                var requestPayload = getPayload();
                request.Method = Constants.METHOD_POST;
                request.ContentType = Constants.CONTENT_TYPE_URLENCODED;

                var postString = new StringBuilder();
                postString.Append(requestString);
                postString.Append("&payload=");
                postString.Append(HttpUtility.UrlEncode(requestPayload));

                var content = Encoding.UTF8.GetBytes(postString.ToString());

                using (var stream = request.GetRequestStream())
                {
                    stream.Write(content, 0, content.Length);
                }

                response = (HttpWebResponse)request.GetResponse();

                string responseString = null;

                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    responseString = reader.ReadToEnd();
                }

                // The reply must be digits only, with optional surrounding whitespace. " 12\n"
                // trims to 12, while "12 updates" or an empty body becomes an invalid-response
                // message.
                var regex = new Regex(@"^\s*\d+\s*$");
                if (!regex.IsMatch(responseString))
                {
                    return new QueryUpdateResponse("invalid server response");
                }
                else
                {
                    var numUpdates = Convert.ToInt32(responseString.Trim());
                    return new QueryUpdateResponse(numUpdates);
                }
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    // An error status from the server becomes a status-only response, with count
                    // -1 and no message.
                    return new QueryUpdateResponse(((HttpWebResponse)ex.Response).StatusCode);
                }
                else
                {
                    return new QueryUpdateResponse(string.Format("No web response received: {0}", ex.Message));
                }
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
    }
}
