/*
 * Checks startup work: StartupUtils reading form definitions and saved forms, the splash screen's
 * handling of a broken definition, normalising the server URL from a settings file, and
 * AutocompleteDataReader on the sample form and on a form whose file name is not a number.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace DataManager.Tests
{
    public class StartupTests
    {
        [Fact]
        public void StartLoadsFormDefinitionsAndSavedForms()
        {
            using (TestHome home = new TestHome())
            {
                string saved = Path.Combine(home.Info.formdir.FullName, "20261201T101010000.xml");
                new XElement(Constants.xform, new XElement(Constants.xformfile, "100.xml"), new XElement(Constants.xdisplay, "Visit one"),
                    new XElement(Constants.xcompleted, true), new XElement(Constants.xpages)).Save(saved);
                // A non-form file sits in the forms folder, and the Single below requires it to be
                // skipped.
                File.WriteAllText(Path.Combine(home.Info.formdir.FullName, "notes.txt"), "not a form");

                // Single requires the definition folder to yield exactly one form.
                FormProperties form = StartupUtils.loadFormFiles(home.Info.paddir).Single();
                SaveFileProperties saveFile = StartupUtils.loadSaveFiles(home.Info.appdir, home.Info.formdir).Single();

                Assert.Equal("Site visit", form.getFormName());
                Assert.True(form.getEnabled());
                Assert.Equal("100.pad", form.getPadfiles().Single());
                // The first repeat group on p2 allows at most three rows.
                Assert.Equal(3, form.repeatGroupsDict["p2"][0].getMaxOccurs());
                Assert.Equal("Visit one", saveFile.getDisplay());
                Assert.True(saveFile.getCompleted());
                Assert.Equal("100.xml", saveFile.getFormfile());
                Assert.Equal(saved, saveFile.getFilename());
            }
        }

        [Fact]
        public void AMalformedDefinitionIsReportedAndTheSplashClosesWithoutStartupInfo()
        {
            // A unique temporary folder becomes XDG_DATA_HOME, and the splash screen finds the
            // definitions under DataManager/PAD there. The unclosed XML makes loading fail. The
            // finally block restores the variable and deletes the folder.
            string dataHome = Path.Combine(Path.GetTempPath(), "dm-xdg-" + Guid.NewGuid().ToString("N"));
            string before = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Directory.CreateDirectory(Path.Combine(dataHome, "DataManager", "PAD"));
            File.WriteAllText(Path.Combine(dataHome, "DataManager", "PAD", "100.xml"), "<form><form_name>");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            bool reported = false;
            try
            {
                using (SplashScreen splash = new SplashScreen())
                using (Timer watch = new Timer { Interval = 100 })
                {
                    // If no message appears within 20 seconds, the splash is closed, so the test
                    // fails instead of hanging.
                    DateTime giveUp = DateTime.Now.AddSeconds(20);
                    watch.Tick += (sender, e) =>
                    {
                        // The timer goes on ticking while the message box is up, and answers it.
                        Form message = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Startup failed");
                        if (message != null)
                        {
                            reported = true;
                            message.Close();
                        }
                        else if (DateTime.Now > giveUp)
                        {
                            splash.Close();
                        }
                    };
                    watch.Start();
                    // ShowDialog runs a message loop, so the Windows Forms timer keeps ticking
                    // while the dialog is open.
                    splash.ShowDialog();
                    Assert.True(reported);
                    // A null Tag means the splash handed on no startup information.
                    Assert.Null(splash.Tag);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", before);
                Directory.Delete(dataHome, true);
            }
        }

        [Fact]
        public void AServerUrlWithoutATrailingSlashGetsOne()
        {
            // The settings file sits beside the executable. Surrounding spaces are trimmed and a
            // missing trailing slash is added. The finally block removes the file and restores the
            // setting.
            string settings = Path.Combine(Application.StartupPath, "settings.properties");
            string before = Properties.Settings.Default.baseurl;
            File.WriteAllText(settings, "<preferences><serverUrl> http://127.0.0.1:8080 </serverUrl></preferences>");
            try
            {
                StartupUtils.updateClientPreferences();
                Assert.Equal("http://127.0.0.1:8080/", Properties.Settings.Default.baseurl);
            }
            finally
            {
                File.Delete(settings);
                Properties.Settings.Default.baseurl = before;
            }
        }

        [Fact]
        public void AutocompleteReaderReadsTheSampleForm()
        {
            using (TestHome home = new TestHome())
            {
                // Deployed files are often read-only; they are read all the same.
                File.SetAttributes(Path.Combine(home.Info.paddir.FullName, "100.autocomplete"), FileAttributes.ReadOnly);
                // Reads the autocomplete data for the form from the definition folder.
                AutocompleteData data = AutocompleteDataReader.read(home.Info.paddir, home.Form);

                Assert.True(data.hasField("client"));
                // Client allows free text, and region is limited to its list, matching how PadForm
                // clears unlisted region text.
                Assert.False(data.getField("client").isConstrained());
                Assert.True(data.getField("region").isConstrained());
                Assert.Equal("clients", data.getField("client").getGroupName());
                Assert.Contains("Birch Dental", data.getGroup("clients").getValues());
            }
        }

        [Fact]
        public void AutocompleteReaderGivesEmptyDataForAFormNotNamedByNumber()
        {
            using (TestHome home = new TestHome())
            {
                // Sends the event log to a file inside the test home before the read.
                AppEventLog.assignLogFile(new FileInfo(Path.Combine(home.Info.appdir.FullName, "test.log")));
                // A copy of the definition under a name that is not a number.
                File.Copy(Path.Combine(home.Info.paddir.FullName, "100.xml"), Path.Combine(home.Info.paddir.FullName, "visit.xml"));

                AutocompleteData data = AutocompleteDataReader.read(home.Info.paddir, new FormProperties(new FileInfo(Path.Combine(home.Info.paddir.FullName, "visit.xml"))));

                // The reader returns the shared EMPTY instance itself, not an equal copy.
                Assert.Same(AutocompleteDataReader.EMPTY, data);
            }
        }
    }
}
