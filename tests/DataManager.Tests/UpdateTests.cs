/*
 * Checks the update flow from server query to installed files: QueryUpdateTransport counts what
 * the PAD lacks, UpdateTransport downloads files or archives through FileUpdateForm, and the
 * form's private updateFiles installs them into PAD or imports partial forms as saved forms.
 * updateFiles is reached by reflection, since the tests drive it directly instead of through the
 * UI. Each test builds its own TestHome and, where a server is needed, either a StandInServer or a
 * one-shot in-process HttpListener, and disposes them so later tests start from fresh folders and
 * a fresh baseurl.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using System.Xml.Linq;
using Xunit;

namespace DataManager.Tests
{
    public class UpdateTests
    {
        /// <summary>
        /// Sorted sample names, compared against the sorted names the download reports.
        /// </summary>
        private static readonly string[] SampleNames = Directory.GetFiles(TestHome.SampleFiles).Select(Path.GetFileName).OrderBy(n => n).ToArray();

        private static void call(FileUpdateForm form, string method, params object[] args)
        {
            // Looks up a private instance method by name; any exception it throws reaches the test
            // wrapped in a TargetInvocationException.
            typeof(FileUpdateForm).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
        }

        private static FileUpdateForm updateForm(TestHome home, DirectoryInfo updateDir, int checkForUpdate)
        {
            FileUpdateForm form = new FileUpdateForm(new MainForm(home.Info), updateDir, true, checkForUpdate);
            // Reading Handle creates the form's window handle, so the form has one before
            // updateFiles is called on it.
            Assert.NotEqual(IntPtr.Zero, form.Handle);
            return form;
        }

        private static void saveForm(string path, string formfile)
        {
            // Minimal saved form that points at formfile, is not completed, and has empty images
            // and pages.
            new XElement(Constants.xform, new XElement(Constants.xformfile, formfile), new XElement(Constants.xdisplay, "Visit one"),
                new XElement(Constants.xcompleted, false), new XElement(Constants.ximages), new XElement(Constants.xpages)).Save(path);
        }

        private static string formfileOf(string savedForm)
        {
            // Returns the formfile a saved form points at, or null if that element is absent.
            return (string)XDocument.Load(savedForm).Root.Element(Constants.xformfile);
        }

        [Fact]
        public void QueryCountsFilesThePadLacksForFullAndPartialChecks()
        {
            using (StandInServer server = new StandInServer())
            {
                using (TestHome empty = new TestHome(false))
                {
                    // Full check (mode 0) against an empty PAD: the test expects the server to
                    // count 5 missing sample files.
                    QueryUpdateResponse response = new QueryUpdateTransport("demo", empty.Info.paddir, 0).requiresUpdate();
                    Assert.True(response.hasUpdates());
                    Assert.Equal(5, response.getUpdates());

                    Directory.CreateDirectory(Path.Combine(server.DataDir, "partial", "demo"));
                    File.WriteAllText(Path.Combine(server.DataDir, "partial", "demo", "p1.xml"), "<form/>");
                    // Partial check (mode 1) counts the files in the user's partial folder on the
                    // server; one file written gives 1.
                    Assert.Equal(1, new QueryUpdateTransport("demo", empty.Info.paddir, 1).requiresUpdate().getUpdates());
                    // The partial check asks for a known user, so the name must reach the server whole.
                    Assert.True(new QueryUpdateTransport(StandInServer.SpecialUser, empty.Info.paddir, 1).requiresUpdate().hasUpdates());
                }
                // With every sample already in PAD the count is 0, yet the test still expects
                // hasUpdates to be true.
                using (TestHome full = new TestHome(true))
                {
                    QueryUpdateResponse response = new QueryUpdateTransport("demo", full.Info.paddir, 0).requiresUpdate();
                    Assert.True(response.hasUpdates());
                    Assert.Equal(0, response.getUpdates());
                }
            }
        }

        [Fact]
        public void DownloadLandsTheMissingFilesInTheTempFolderAndNeedsTheRightPassword()
        {
            // Downloads land in the system temp folder under their own names; deleting them before
            // and after keeps old copies from passing the byte check and from being left behind.
            string[] landed = SampleNames.Select(n => Path.Combine(Path.GetTempPath(), n)).ToArray();
            using (StandInServer server = new StandInServer())
            using (TestHome home = new TestHome(false))
            {
                FileUpdateForm form = new FileUpdateForm(new MainForm(home.Info), home.Info.paddir, true, 0);
                try
                {
                    Array.ForEach(landed, File.Delete);

                    // transportCompleted is called directly with a fresh MyAsyncContext and
                    // returns its result to the test.
                    UpdateTransportResult result = new UpdateTransport(new AuthenticationResult("demo", "demo"), home.Info.paddir, new MyAsyncContext(), 0).transportCompleted(form);

                    Assert.True(result.hasResult());
                    Assert.Equal(SampleNames, result.getResponse().Select(e => e.getFilename()).OrderBy(n => n));
                    // For plain downloads each local name equals the server name, so updateFiles
                    // would look for them under those names.
                    Assert.All(result.getResponse(), e => Assert.Equal(e.getFilename(), e.getLocalFilename()));
                    foreach (string name in SampleNames)
                    {
                        Assert.Equal(File.ReadAllBytes(Path.Combine(TestHome.SampleFiles, name)), File.ReadAllBytes(Path.Combine(Path.GetTempPath(), name)));
                    }

                    // The name and password with characters that need escaping must still
                    // authenticate.
                    Assert.True(new UpdateTransport(new AuthenticationResult(StandInServer.SpecialUser, StandInServer.SpecialPassword), home.Info.paddir, new MyAsyncContext(), 0).transportCompleted(form).hasResult());

                    // A wrong password gives no result and reports 401 Unauthorized.
                    UpdateTransportResult refused = new UpdateTransport(new AuthenticationResult("demo", "wrong"), home.Info.paddir, new MyAsyncContext(), 0).transportCompleted(form);

                    Assert.False(refused.hasResult());
                    Assert.Equal(HttpStatusCode.Unauthorized, refused.getStatus());
                }
                finally
                {
                    Array.ForEach(landed, File.Delete);
                }
            }
        }

        [Fact]
        public void InstallBacksUpTheOldDefinitionForSavedFormsOnlyWhenThePadListChanges()
        {
            using (TestHome home = new TestHome())
            {
                string pad = home.Info.paddir.FullName;
                string oldDefinition = File.ReadAllText(Path.Combine(pad, "100.xml"));
                string saved = Path.Combine(home.Info.formdir.FullName, "20261201T101010000.xml");
                saveForm(saved, "100.xml");
                // An existing backup of 100.xml, which the first install is expected to remove.
                string stale = Path.Combine(pad, "100_20200101T000000.bxml");
                File.WriteAllText(stale, oldDefinition);
                // The download may land under another name than the definition it replaces.
                string download = Path.Combine(Path.GetTempPath(), "dl-100.xml");
                // Maps the PAD name 100.xml to the temp download dl-100.xml.
                List<LocalFileEntry> entries = new List<LocalFileEntry> { new LocalFileEntry("100.xml", "dl-100.xml") };
                FileUpdateForm form = updateForm(home, home.Info.paddir, 0);

                // First update changes only the form name, not the pad list: 100.xml is replaced,
                // the saved form keeps pointing at 100.xml, and no backup remains.
                XDocument renamed = XDocument.Parse(oldDefinition);
                renamed.Root.Element(Constants.xformName).Value = "Site visit 2";
                renamed.Save(download);
                call(form, "updateFiles", entries);

                Assert.Equal("Site visit 2", new FormProperties(new FileInfo(Path.Combine(pad, "100.xml"))).getFormName());
                Assert.Equal("100.xml", formfileOf(saved));
                Assert.Empty(Directory.GetFiles(pad, "*.bxml"));

                string current = File.ReadAllText(Path.Combine(pad, "100.xml"));
                // Second update renames the pad file, so the old definition is kept as 100_<8
                // digits>T<6 digits>.bxml and the saved form is repointed at that backup.
                XDocument repadded = XDocument.Parse(current);
                repadded.Root.Element(Constants.xpads).Element(Constants.xpad).Element(Constants.xfilename).Value = "101.pad";
                repadded.Save(download);
                call(form, "updateFiles", entries);

                string backup = Path.GetFileName(Directory.GetFiles(pad, "*.bxml").Single());
                Assert.Matches(new Regex(@"^100_\d{8}T\d{6}\.bxml$"), backup);
                Assert.Equal(current, File.ReadAllText(Path.Combine(pad, backup)));
                Assert.Equal(backup, formfileOf(saved));
                Assert.Equal("101.pad", new FormProperties(new FileInfo(Path.Combine(pad, "100.xml"))).getPadfiles().Single());
                // The temp download is gone once it has been installed.
                Assert.False(File.Exists(download));
            }
        }

        [Fact]
        public void ArchiveEntriesInASubfolderAreInstalledInThatSubfolderOfPad()
        {
            using (TestHome home = new TestHome(false))
            using (HttpListener listener = new HttpListener())
            {
                // Points baseurl at a free port and listens there, so the transport reaches this
                // listener instead of a server process.
                Properties.Settings.Default.baseurl = string.Format("http://127.0.0.1:{0}/", StandInServer.FreePort());
                listener.Prefixes.Add(Properties.Settings.Default.baseurl);
                listener.Start();
                // Answers exactly one request with a zip holding a folder entry "extra/" and a
                // three-byte file inside it.
                Task server = Task.Run(() =>
                {
                    HttpListenerContext context = listener.GetContext();
                    using (ZipOutputStream zip = new ZipOutputStream(context.Response.OutputStream))
                    {
                        zip.PutNextEntry(new ZipEntry("extra/"));
                        zip.PutNextEntry(new ZipEntry("extra/logo.png"));
                        zip.Write(new byte[] { 1, 2, 3 }, 0, 3);
                    }
                    // Closing the response ends the body, so the client receives the whole
                    // archive.
                    context.Response.Close();
                });
                FileUpdateForm form = updateForm(home, home.Info.paddir, 0);
                try
                {
                    UpdateTransportResult result = new UpdateTransport(new AuthenticationResult("demo", "demo"), home.Info.paddir, new MyAsyncContext(), 0).transportCompleted(form);
                    // Waits up to five seconds for the one-request server task to finish.
                    Assert.True(server.Wait(5000));
                    call(form, "updateFiles", result.getResponse());

                    Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(home.Info.paddir.FullName, "extra", "logo.png")));
                }
                finally
                {
                    // An "extra" folder may be left in the temp folder by the archive; it is
                    // removed if present.
                    if (Directory.Exists(Path.Combine(Path.GetTempPath(), "extra")))
                    {
                        Directory.Delete(Path.Combine(Path.GetTempPath(), "extra"), true);
                    }
                }
            }
        }

        [Fact]
        public void PartialIsDownloadedIntoPartialformsAndImportedAsAnIncompleteSavedForm()
        {
            using (StandInServer server = new StandInServer())
            using (TestHome home = new TestHome())
            {
                string sample = Path.Combine(TestHome.Root, "stubs", "server", "partial", "demo", "visit_cobalt_works.xml");
                Directory.CreateDirectory(Path.Combine(server.DataDir, "partial", "demo"));
                File.Copy(sample, Path.Combine(server.DataDir, "partial", "demo", "visit_cobalt_works.xml"));
                // Snapshot of PAD, to show later that importing a partial form leaves PAD
                // untouched.
                string[] pad = Directory.GetFiles(home.Info.paddir.FullName);
                // The folder the main window hands to a partial check (CheckForUpdate 1).
                FileUpdateForm form = updateForm(home, home.Info.partialdir, 1);

                // Partial download (mode 1) targets Partialforms, matching the folder given to the
                // form.
                UpdateTransportResult result = new UpdateTransport(new AuthenticationResult("demo", "demo"), home.Info.partialdir, new MyAsyncContext(), 1).transportCompleted(form);
                call(form, "updateFiles", result.getResponse());

                // Single throws unless the import produced exactly one saved form.
                SaveFileProperties saved = StartupUtils.loadSaveFiles(home.Info.appdir, home.Info.formdir).Single();
                Assert.Equal("Visit Cobalt Works 18/12/26", saved.getDisplay());
                Assert.False(saved.getCompleted());
                Assert.Equal("100.xml", saved.getFormfile());
                // The imported partial file is removed from Partialforms.
                Assert.Empty(home.Info.partialdir.GetFiles());
                Assert.Equal(pad, Directory.GetFiles(home.Info.paddir.FullName));
            }
        }
    }
}
