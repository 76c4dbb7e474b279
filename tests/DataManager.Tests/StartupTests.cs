using System.IO;
using System.Linq;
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
                File.WriteAllText(Path.Combine(home.Info.formdir.FullName, "notes.txt"), "not a form");

                FormProperties form = StartupUtils.loadFormFiles(home.Info.paddir).Single();
                SaveFileProperties saveFile = StartupUtils.loadSaveFiles(home.Info.appdir, home.Info.formdir).Single();

                Assert.Equal("Site visit", form.getFormName());
                Assert.True(form.getEnabled());
                Assert.Equal("100.pad", form.getPadfiles().Single());
                Assert.Equal(3, form.repeatGroupsDict["p2"][0].getMaxOccurs());
                Assert.Equal("Visit one", saveFile.getDisplay());
                Assert.True(saveFile.getCompleted());
                Assert.Equal("100.xml", saveFile.getFormfile());
                Assert.Equal(saved, saveFile.getFilename());
            }
        }

        [Fact]
        public void AutocompleteReaderReadsTheSampleForm()
        {
            using (TestHome home = new TestHome())
            {
                AutocompleteData data = AutocompleteDataReader.read(home.Info.paddir, home.Form);

                Assert.True(data.hasField("client"));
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
                AppEventLog.assignLogFile(new FileInfo(Path.Combine(home.Info.appdir.FullName, "test.log")));
                File.Copy(Path.Combine(home.Info.paddir.FullName, "100.xml"), Path.Combine(home.Info.paddir.FullName, "visit.xml"));

                AutocompleteData data = AutocompleteDataReader.read(home.Info.paddir, new FormProperties(new FileInfo(Path.Combine(home.Info.paddir.FullName, "visit.xml"))));

                Assert.Same(AutocompleteDataReader.EMPTY, data);
            }
        }
    }
}
