using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xunit;

namespace DataManager.Tests
{
    public class RepeatAreaTests
    {
        private static RepeatArea open(TestHome home, FormProperties formProperties, int rows, XElement parentElement)
        {
            FormData formData = new PadReader(formProperties, home.Info.appdir).read();
            Page page = formData.getPageByAddress("p2");
            RepeatArea repeatArea = new RepeatArea(formProperties.repeatGroupsDict["p2"][0], null, page.getImageFileName(), home.Info.appdir.FullName, rows,
                parentElement, page.getOffsetXUnscaled(), page.getOffsetYUnscaled(), home.Info.imagedir, page.getScaleWidth(), page.getScaleHeight(), "p2", formData.getUserAreas());
            call(repeatArea, "refresh");
            return repeatArea;
        }

        private static void call(RepeatArea repeatArea, string name, params object[] args)
        {
            typeof(RepeatArea).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(repeatArea, args);
        }

        private static XElement save(RepeatArea repeatArea)
        {
            call(repeatArea, "save_Click", repeatArea, EventArgs.Empty);
            return (XElement)repeatArea.Tag;
        }

        [Fact]
        public void RowNamesArePrefixedWithTheRowNumber()
        {
            using (TestHome home = new TestHome())
            using (RepeatArea repeatArea = open(home, home.Form, 1, null))
            {
                UserArea userArea = new PadReader(home.Form, home.Info.appdir).read().getUserArea("item_desc");
                Assert.Equal("1-item_desc", repeatArea.getRepeatName(userArea, 0));
                Assert.Equal("3-item_desc", repeatArea.getRepeatName(userArea, 2));
            }
        }

        [Fact]
        public void RowsAreSavedAndReadBackAndStayWithinMinAndMax()
        {
            using (TestHome home = new TestHome())
            {
                FormProperties formProperties = home.Form;
                XElement saved;
                using (RepeatArea repeatArea = open(home, formProperties, 2, null))
                {
                    repeatArea.findControl("0.1-item_desc").Text = "Ladder";
                    repeatArea.findControl("1.2-item_qty").Text = "5";
                    call(repeatArea, "button1_Click", null, EventArgs.Empty);
                    call(repeatArea, "button1_Click", null, EventArgs.Empty);
                    saved = save(repeatArea);
                }
                Assert.Equal(3, saved.Elements("repeat_child").Count());
                Assert.Equal("Ladder", saved.Descendants(Constants.xuserarea).Single(ua => ua.Attribute(Constants.attrName).Value == "1-item_desc").Value);

                using (RepeatArea repeatArea = open(home, formProperties, 3, saved))
                {
                    Assert.Equal("Ladder", repeatArea.findControl("0.1-item_desc").Text);
                    Assert.Equal("5", repeatArea.findControl("1.2-item_qty").Text);
                    System.Windows.Forms.Button deleteFirst = new System.Windows.Forms.Button { Tag = 0 };
                    call(repeatArea, "delete_button_clicked", deleteFirst, EventArgs.Empty);
                    Assert.Equal("5", repeatArea.findControl("0.1-item_qty").Text);
                    call(repeatArea, "delete_button_clicked", deleteFirst, EventArgs.Empty);
                    call(repeatArea, "delete_button_clicked", deleteFirst, EventArgs.Empty);
                    Assert.Single(save(repeatArea).Elements("repeat_child"));
                }
            }
        }
    }
}
