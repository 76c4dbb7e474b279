/*
 * Uploads one saved form to the server as a single URL-encoded POST. loadPayload reads the form's
 * XML file, adds the machine name and app version, and inlines every image file it can find as
 * Base64. It also flattens repeat groups and records how many images it inlined and which files
 * they came from. submit then sizes its timeout from that count, posts the credentials plus the
 * payload, and deletes the recorded image files only on a 200 reply. The numImages and
 * filesToDelete fields are shared between submit and loadPayload, so one instance handles one
 * submission at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Xml.Linq;

namespace DataManager
{
    internal class FormTransport
    {
        private readonly string uri;
        /// <summary>
        /// Fixed form fields sent ahead of the payload. The username and password are URL-encoded
        /// once here, so each submit only appends "&amp;payload=".
        /// </summary>
        private readonly string requestString;
        /// <summary>
        /// Filled by loadPayload and read by submit when setting the timeout, so the payload must
        /// be loaded before Timeout is assigned.
        /// </summary>
        private int numImages = 0;
        private List<string> filesToDelete = new List<string>();

        public FormTransport(AuthenticationResult auth)
        {
            uri = Properties.Settings.Default.baseurl + "form_inputs";
            requestString = string.Format("source={0}&username={1}&password={2}&protocol=2&os={3}",
                "MatrixDataManager", HttpUtility.UrlEncode(auth.getUsername()), HttpUtility.UrlEncode(auth.getPassword()), "Windows");
        }

        public TransportResponse submit(SaveFileProperties fileinfo)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            // Redirects are not followed, so a 3xx reply comes back as an ordinary response and
            // lands in the non-OK branch below.
            request.AllowAutoRedirect = false;

            HttpWebResponse response = null;
            // Each form counts and deletes only its own pictures, not those of earlier forms.
            numImages = 0;
            filesToDelete.Clear();
            try
            {
                // Loading the payload first fills numImages, which the timeout depends on. A
                // missing or malformed form file throws here, and since only WebException is
                // caught, that exception reaches the caller.
                var requestPayload = loadPayload(fileinfo.getFilename());

                request.Method = Constants.METHOD_POST;
                request.ContentType = Constants.CONTENT_TYPE_URLENCODED;

                var postString = new StringBuilder();
                postString.Append(requestString);
                postString.Append("&payload=");
                postString.Append(HttpUtility.UrlEncode(requestPayload));

                var content = Encoding.UTF8.GetBytes(postString.ToString());

                // Five minutes plus one minute per inlined image, in milliseconds. With 3 images
                // this is 300000 + 180000 = 480000, which is eight minutes.
                request.Timeout = 300000 + 60000 * numImages;
                Stream newStream = request.GetRequestStream();
                newStream.Write(content, 0, content.Length);
                newStream.Close();

                response = (HttpWebResponse)request.GetResponse();
                var code = response.StatusCode;
                if (HttpStatusCode.OK.Equals(code))
                {
                    // we only delete the images if the whole operation succeeds
                    foreach (var filename in filesToDelete)
                    {
                        File.Delete(filename);
                    }

                    return TransportResponse.HTTP_OK;
                }
                else
                {
                    // A non-200 reply that did not throw, such as a redirect, has its body read as
                    // the error text reported for this form.
                    var responseMessage = new StreamReader(response.GetResponseStream(), Encoding.UTF8).ReadToEnd();
                    return new TransportResponse(fileinfo.getDisplay(), code, responseMessage);
                }
            }
            catch (WebException e)
            {
                // HttpWebRequest throws for error statuses. When a response is attached, its
                // status code is reported, and 401 maps to the shared unauthorized instance so
                // callers can stop the batch.
                if (e.Response != null)
                {
                    var errorResponse = (HttpWebResponse)e.Response;
                    var responseCode = errorResponse.StatusCode;
                    if (HttpStatusCode.Unauthorized.Equals(responseCode))
                    {
                        return TransportResponse.HTTP_UNAUTHORIZED;
                    }
                    else
                    {
                        return new TransportResponse(fileinfo.getDisplay(), responseCode, e.Message);
                    }
                }
                else
                {
                    // A failure with no server reply at all, such as a timeout or a refused
                    // connection, is reported as BadRequest, which TransportResponse.canContinue
                    // treats as a reason to stop.
                    return new TransportResponse(fileinfo.getDisplay(), HttpStatusCode.BadRequest, e.Message);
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

        /// <summary>
        /// Turns the saved form file into the payload string. The document is edited only in memory
        /// and then serialized; the file on disk is not rewritten.
        /// </summary>
        private string loadPayload(string filename)
        {
            var payloadDocument = XDocument.Load(filename);
            var form = payloadDocument.Element(Constants.xform);
            var formImages = form.Element(Constants.ximages);

            form.Add(new XElement(Constants.xmachine, MachineIdentifierUtil.getMachineName()));
            form.Add(new XElement(Constants.xversion, VersionUtil.getAppVersion()));

            // ToList takes a snapshot first, because removing an element while lazily enumerating
            // Elements would break the iteration. Missing files are dropped from the payload.
            // Found files become Base64 text with a filename attribute holding only the file name,
            // so C:\pics\a.jpg gives "a.jpg".
            foreach (var image in formImages.Elements(Constants.ximage).ToList())
            {
                var imageFilename = image.Value;

                var fileInfo = new FileInfo(imageFilename);
                if (fileInfo.Exists)
                {
                    image.Value = encodeImage(imageFilename);
                    image.Add(new XAttribute(Constants.attrFilename, fileInfo.Name));

                    numImages++;
                    filesToDelete.Add(imageFilename);
                }
                else
                {
                    image.Remove();
                }
            }

            foreach (var page in form.Element(Constants.xpages).Elements(Constants.xpage))
            {
                // Repeat Groups
                foreach (var repeatGroup in page.Elements("repeat_group"))
                {
                    foreach (var parentElement in repeatGroup.Elements(Constants.repeat_parent))
                    {
                        foreach (var childElement in parentElement.Elements(Constants.repeat_child))
                        {
                            foreach (var ua in childElement.Elements(Constants.xuserarea))
                            {
                                // Adding an element that already has a parent appends a copy. Each
                                // user area inside a repeat group is therefore duplicated directly
                                // under the page before the groups themselves are deleted below.
                                page.Add(ua);
                            }
                        }
                    }
                }

                // Remove Repeat Groups
                while (page.Element("repeat_group") != null)
                {
                    // Groups are removed one at a time by fresh lookup rather than inside a
                    // foreach, so the sequence being walked is never modified. The loop ends once
                    // no repeat_group child is left.
                    page.Element("repeat_group").Remove();
                }

                foreach (var userArea in page.Elements(Constants.xUser_area))
                {
                    // Images in each page's user areas get the same handling as form-level images
                    // and add to the same count and delete list. formImages is reused here and no
                    // longer points at the form-level element.
                    formImages = userArea.Element(Constants.ximages);
                    if (formImages != null)
                    {
                        foreach (var image in formImages.Elements(Constants.ximage).ToList())
                        {
                            var imageFilename = image.Value;

                            var fileInfo = new FileInfo(imageFilename);
                            if (fileInfo.Exists)
                            {
                                image.Value = encodeImage(imageFilename);
                                image.Add(new XAttribute(Constants.attrFilename, fileInfo.Name));

                                numImages++;
                                filesToDelete.Add(imageFilename);
                            }
                            else
                            {
                                image.Remove();
                            }
                        }
                    }
                }
            }

            return payloadDocument.ToString(SaveOptions.None);
        }

        private string encodeImage(string imageFilename)
        {
            var rawImagePayload = ReadFile(imageFilename);
            return Convert.ToBase64String(rawImagePayload);
        }

        private byte[] ReadFile(string filePath)
        {
            byte[] buffer;
            // Read may return fewer bytes than requested, so the loop keeps reading at offset sum
            // until Read returns 0. The buffer is sized to the file length taken when the stream
            // opens.
            var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            try
            {
                int length = (int)fileStream.Length;  // get file length
                buffer = new byte[length];            // create buffer
                int count;                            // actual number of bytes read
                int sum = 0;                          // total number of bytes read

                // read until Read method returns 0 (end of the stream has been reached)
                while ((count = fileStream.Read(buffer, sum, length - sum)) > 0)
                    sum += count;  // sum is a buffer offset for next reading
            }
            finally
            {
                fileStream.Close();
            }

            return buffer;
        }
    }
}
