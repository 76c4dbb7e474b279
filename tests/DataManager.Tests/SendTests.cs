/*
 * Runs TransportProgressForm against a local HTTP server and checks what the server receives and
 * which files remain. saveForm writes a saved form with one picture, and a page p2 holding a plain
 * user area and two repeat groups. send shows the progress dialog modally with the given forms and
 * credentials, then reads a list of TransportResponse from its Tag. The tests cover an accepted
 * form, a refused login, an unreadable form, and a send where the server refuses one form and
 * accepts the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;

namespace DataManager.Tests
{
    public class SendTests
    {
        private static readonly byte[] Picture = { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3, 250, 0, 7 };

        /// <summary>
        /// XElement writes the completed flag as "true" or "false", which SaveFileProperties
        /// compares with "true".
        /// </summary>
        private static string saveForm(TestHome home, string name, bool completed, string picture)
        {
            string path = Path.Combine(home.Info.formdir.FullName, name);
            new XElement(Constants.xform, new XElement(Constants.xformfile, "100.xml"), new XElement(Constants.xdisplay, name),
                new XElement(Constants.xcompleted, completed),
                new XElement(Constants.ximages, new XElement(Constants.ximage, picture)),
                new XElement(Constants.xpages, new XElement(Constants.xpage, new XAttribute(Constants.attrAddress, "p2"),
                    new XElement(Constants.xuserarea, new XAttribute(Constants.attrName, "inspector"), "Ann"),
                    new XElement("repeat_group", new XElement("repeat_parent", new XElement("repeat_child",
                        new XElement(Constants.xuserarea, new XAttribute(Constants.attrName, "item_desc"), "Filter")))),
                    new XElement("repeat_group", new XElement("repeat_parent", new XElement("repeat_child",
                        new XElement(Constants.xuserarea, new XAttribute(Constants.attrName, "note"), "Dusty"))))))).Save(path);
            return path;
        }

        /// <summary>
        /// ShowDialog returns once the dialog closes. The dialog leaves its replies in Tag, and the
        /// server address comes from the baseurl setting.
        /// </summary>
        private static List<TransportResponse> send(TestHome home, List<string> forms, string password, string username = "demo")
        {
            using (TransportProgressForm progress = new TransportProgressForm(home.Info.appdir, forms, Properties.Settings.Default.baseurl, new AuthenticationResult(username, password)))
            {
                progress.ShowDialog();
                return (List<TransportResponse>)progress.Tag;
            }
        }

        [Fact]
        public void CompletedFormIsSentWithItsPictureAndFlattenedRowsThenDeleted()
        {
            using (StandInServer server = new StandInServer())
            using (TestHome home = new TestHome())
            {
                string picture = Path.Combine(home.Info.imagedir.FullName, "pic1.png");
                File.WriteAllBytes(picture, Picture);
                string completed = saveForm(home, "20261201T101010000.xml", true, picture);
                string draft = saveForm(home, "20261201T111111000.xml", false, "");

                // Only one reply comes back for two forms, because the draft is not sent.
                TransportResponse reply = send(home, new List<string> { completed, draft }, StandInServer.SpecialPassword, StandInServer.SpecialUser).Single();

                Assert.Equal(HttpStatusCode.OK, reply.getCode());
                // The server writes each form it receives into its Inbox folder.
                XElement form = XDocument.Load(Directory.GetFiles(server.Inbox).Single()).Root;
                // The machine and version elements are not in the saved file, so they are added
                // when the form is sent.
                Assert.NotEmpty((string)form.Element(Constants.xmachine));
                Assert.NotEmpty((string)form.Element(Constants.xversion));
                XElement image = form.Element(Constants.ximages).Elements(Constants.ximage).Single();
                // The picture goes inside the form as base64, and its filename attribute carries
                // only the file name, not the path.
                Assert.Equal(Convert.ToBase64String(Picture), image.Value);
                Assert.Equal("pic1.png", (string)image.Attribute(Constants.attrFilename));
                XElement page = form.Element(Constants.xpages).Element(Constants.xpage);
                // The user areas inside the repeat groups are moved up to page level in their
                // original order, and the repeat wrappers are removed.
                Assert.Equal(new[] { "inspector", "item_desc", "note" }, page.Elements(Constants.xuserarea).Select(ua => (string)ua.Attribute(Constants.attrName)));
                Assert.Empty(form.Descendants("repeat_group"));
                // After an OK reply, the sent form and its picture are deleted, and the draft
                // stays.
                Assert.False(File.Exists(completed));
                Assert.False(File.Exists(picture));
                Assert.True(File.Exists(draft));
            }
        }

        [Fact]
        public void WrongPasswordStopsWithUnauthorizedAndKeepsEverything()
        {
            using (StandInServer server = new StandInServer())
            using (TestHome home = new TestHome())
            {
                string picture = Path.Combine(home.Info.imagedir.FullName, "pic1.png");
                File.WriteAllBytes(picture, Picture);
                string first = saveForm(home, "20261201T101010000.xml", true, picture);
                string second = saveForm(home, "20261201T111111000.xml", true, picture);

                // One reply for two forms: Unauthorized stops the run, and canContinue reports
                // false.
                TransportResponse reply = send(home, new List<string> { first, second }, "wrong").Single();

                Assert.Equal(HttpStatusCode.Unauthorized, reply.getCode());
                Assert.False(reply.canContinue());
                // The Inbox folder may not exist at all when nothing was received.
                Assert.False(Directory.Exists(server.Inbox) && Directory.EnumerateFiles(server.Inbox).Any());
                Assert.True(File.Exists(first) && File.Exists(second) && File.Exists(picture));
            }
        }

        [Fact]
        public void AFormThatCannotBeReadIsReportedAsNotSentAndKept()
        {
            using (TestHome home = new TestHome())
            {
                string broken = saveForm(home, "20261201T101010000.xml", true, "");
                XDocument document = XDocument.Load(broken);
                // Without its images element, the form is reported as BadRequest and its file is
                // kept.
                document.Root.Element(Constants.ximages).Remove();
                document.Save(broken);

                TransportResponse reply = send(home, new List<string> { broken }, "demo").Single();

                Assert.Equal(HttpStatusCode.BadRequest, reply.getCode());
                Assert.True(File.Exists(broken));
            }
        }

        [Fact]
        public void RefusedFormKeepsItsPictureWhenALaterFormOfTheSendIsAccepted()
        {
            using (TestHome home = new TestHome())
            using (HttpListener listener = new HttpListener())
            {
                // Points baseurl at a free local port; the setting is not restored afterwards.
                Properties.Settings.Default.baseurl = string.Format("http://127.0.0.1:{0}/", StandInServer.FreePort());
                listener.Prefixes.Add(Properties.Settings.Default.baseurl);
                listener.Start();
                // The listener answers requests in order: 500 for the first form, then 200 for the
                // second.
                Task server = Task.Run(() =>
                {
                    foreach (int code in new[] { 500, 200 })
                    {
                        HttpListenerContext context = listener.GetContext();
                        context.Response.StatusCode = code;
                        context.Response.Close();
                    }
                });
                string refusedPicture = Path.Combine(home.Info.imagedir.FullName, "pic1.png");
                string acceptedPicture = Path.Combine(home.Info.imagedir.FullName, "pic2.png");
                File.WriteAllBytes(refusedPicture, Picture);
                File.WriteAllBytes(acceptedPicture, Picture);
                string refused = saveForm(home, "20261201T101010000.xml", true, refusedPicture);
                string accepted = saveForm(home, "20261201T111111000.xml", true, acceptedPicture);

                List<TransportResponse> replies = send(home, new List<string> { refused, accepted }, "demo");

                // Waiting on the task confirms that both requests were served.
                Assert.True(server.Wait(5000));
                Assert.Equal(new[] { HttpStatusCode.InternalServerError, HttpStatusCode.OK }, replies.Select(reply => reply.getCode()).ToArray());
                // Deletion happens per form: the refused form keeps its picture even though the
                // later form was accepted.
                Assert.True(File.Exists(refused) && File.Exists(refusedPicture));
                Assert.False(File.Exists(accepted) || File.Exists(acceptedPicture));
            }
        }
    }
}
