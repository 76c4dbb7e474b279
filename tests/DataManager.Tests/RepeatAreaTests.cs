/*
 * Tests RepeatArea, the editor for the rows of the first repeat group on page "p2". open reads the
 * definition with PadReader, builds the RepeatArea from that page's image, offsets and scale, and
 * calls the private refresh to lay out the rows before any control is looked up. Controls are
 * keyed "index.prefix-name", for example "1.2-item_qty": the number before the dot matches the
 * zero-based row, and the prefix is the one-based row number. Private handlers run through
 * reflection. save_Click leaves the saved rows as an XElement in Tag.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace DataManager.Tests
{
    public class RepeatAreaTests
    {
        /// <summary>
        /// rows is the number of rows to show. parentElement is a saved element to fill the rows
        /// from, or null for empty rows.
        /// </summary>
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

        private static void raise(Control control, string name, EventArgs args)
        {
            typeof(Control).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { args });
        }

        /// <summary>
        /// Makes the sample row's quantity a required decimal field in this app home.
        /// </summary>
        private static void requireDecimalQuantity(TestHome home)
        {
            // Edits the copy of 100.pad inside this test home. item_qty must already carry an
            // mfield entry, or Single throws.
            string pad = Path.Combine(home.Info.paddir.FullName, "100.pad");
            XDocument document = XDocument.Load(pad);
            XElement quantity = document.Descendants(Constants.xuserarea).Single(ua => (string)ua.Attribute(Constants.attrName) == "item_qty");
            quantity.Elements(Constants.xapplication_info).Single(info => (string)info.Attribute(Constants.attrName) == "mfield").SetAttributeValue(Constants.attrValue, "decimal");
            quantity.Add(new XElement(Constants.xapplication_info, new XAttribute(Constants.attrName, "mrequired"), new XAttribute(Constants.attrValue, "true")));
            document.Save(pad);
        }

        private static XElement save(RepeatArea repeatArea)
        {
            call(repeatArea, "save_Click", repeatArea, EventArgs.Empty);
            return (XElement)repeatArea.Tag;
        }

        /// <summary>
        /// The prefix is one-based: index 0 gives "1-item_desc", and index 2 gives "3-item_desc".
        /// </summary>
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
                // The definition is changed before open, so PadReader reads the decimal, required
                // quantity.
                requireDecimalQuantity(home);
                FormProperties formProperties = home.Form;
                XElement saved;
                using (RepeatArea repeatArea = open(home, formProperties, 2, null))
                {
                    repeatArea.findControl("0.1-item_desc").Text = "Ladder";
                    Control quantity = repeatArea.findControl("1.2-item_qty");
                    KeyPressEventArgs letter = new KeyPressEventArgs('a');
                    raise(quantity, "OnKeyPress", letter);
                    Assert.True(letter.Handled);
                    // An empty required field shows REQUIRED_BACKGROUND; typing 5 switches it back
                    // to REGULAR_BACKGROUND.
                    Assert.Equal(Constants.REQUIRED_BACKGROUND, quantity.BackColor);
                    quantity.Text = "5";
                    Assert.Equal(Constants.REGULAR_BACKGROUND, quantity.BackColor);
                    // Two adds starting from two rows would make four. The group's maxOccurs of 3
                    // caps the count, so three rows are saved.
                    call(repeatArea, "button1_Click", null, EventArgs.Empty);
                    call(repeatArea, "button1_Click", null, EventArgs.Empty);
                    saved = save(repeatArea);
                }
                Assert.Equal(3, saved.Elements("repeat_child").Count());
                Assert.Equal("Ladder", saved.Descendants(Constants.xuserarea).Single(ua => ua.Attribute(Constants.attrName).Value == "1-item_desc").Value);

                // Opened with three rows and the saved element, so each row is filled from its
                // saved values.
                using (RepeatArea repeatArea = open(home, formProperties, 3, saved))
                {
                    Assert.Equal("Ladder", repeatArea.findControl("0.1-item_desc").Text);
                    Assert.Equal("5", repeatArea.findControl("1.2-item_qty").Text);
                    System.Windows.Forms.Button deleteFirst = new System.Windows.Forms.Button { Tag = 0 };
                    // A button whose Tag is 0 deletes the first row. The rows below move up, so
                    // the old second row's quantity now sits under the "0.1-" key.
                    call(repeatArea, "delete_button_clicked", deleteFirst, EventArgs.Empty);
                    Assert.Equal("5", repeatArea.findControl("0.1-item_qty").Text);
                    // Starting from three rows, three deletes end with one row left.
                    call(repeatArea, "delete_button_clicked", deleteFirst, EventArgs.Empty);
                    call(repeatArea, "delete_button_clicked", deleteFirst, EventArgs.Empty);
                    Assert.Single(save(repeatArea).Elements("repeat_child"));
                }
            }
        }

        [Fact]
        public void TimePickerStepsDownByOneIncrement()
        {
            using (TestHome home = new TestHome())
            using (RepeatArea repeatArea = open(home, home.Form, 1, null))
            {
                repeatArea.findControl("0.1-itemtime_hh").Text = "10";
                repeatArea.findControl("0.1-itemtime_mm").Text = "15";
                // TimeClick sets the private picker from the row's hour and minute boxes, here
                // 10:15.
                call(repeatArea, "TimeClick", repeatArea.findControl("0.1-itemtime_mm"), null);
                DateTimePicker picker = (DateTimePicker)typeof(RepeatArea).GetField("dateTimePicker1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(repeatArea);

                // Stepping back one minute from 10:15 gives 10:14.
                picker.Value = picker.Value.AddMinutes(-1);

                Assert.Equal(new TimeSpan(10, 14, 0), picker.Value.TimeOfDay);
            }
        }
    }
}
