/*
 * Drives PadForm, the form-filling window, through its private methods by reflection and through
 * protected Control event methods, then checks both the live controls and the XML it writes to the
 * forms folder. Each test builds a TestHome, which supplies the app directories through home.Info
 * and a form definition through home.Form, and disposes it at the end. Controls are found by keys
 * of the form "page.name", so "0.client" is the field client on the first page. Saving goes
 * through the private save method. The file is then read back, either raw through savedPage and
 * value or through SaveFileProperties and a second PadForm, so the round trip is checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace DataManager.Tests
{
    public class PadFormTests
    {
        /// <summary>
        /// Looks up a non-public instance or static method by name and invokes it. GetMethod
        /// returns null for an unknown name, so a renamed method surfaces as a
        /// NullReferenceException here. An exception thrown inside the called method comes back
        /// wrapped in a TargetInvocationException.
        /// </summary>
        private static object call(object target, string name, params object[] args)
        {
            return target.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Invoke(target, args);
        }

        /// <summary>
        /// Calls a protected On... method declared on Control, such as OnKeyPress or OnLeave, so
        /// the control's event handlers run as if Windows had sent the event. An override in a
        /// derived control still runs, by virtual dispatch.
        /// </summary>
        private static void raise(Control control, string name, EventArgs args)
        {
            typeof(Control).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { args });
        }

        /// <summary>
        /// Returns the page element at a zero-based position inside the pages element of a saved
        /// file. ElementAt throws when the file holds fewer pages.
        /// </summary>
        private static XElement savedPage(string file, int index)
        {
            return XDocument.Load(file).Root.Element(Constants.xpages).Elements(Constants.xpage).ElementAt(index);
        }

        /// <summary>
        /// Single throws unless the page holds exactly one user area with that name, so each lookup
        /// also checks that names are unique on the page.
        /// </summary>
        private static string value(XElement page, string name)
        {
            return page.Elements(Constants.xuserarea).Single(ua => ua.Attribute(Constants.attrName).Value == name).Value;
        }

        [Fact]
        public void NewFormIsSavedWithItsDisplayAndSequenceAndReopensWithItsValues()
        {
            using (TestHome home = new TestHome())
            {
                // The instance is kept in a local so that its sequence number can still be read
                // after the window is disposed.
                FormProperties formProperties = home.Form;
                string file;
                // A null saved file opens a new, unsaved form.
                using (PadForm pad = new PadForm(home.Info, formProperties, null))
                {
                    Assert.Equal("SV-2", pad.findControl("0.ref_no").Text);
                    Assert.Equal("J. Rivera", pad.findControl("0.inspector").Text);
                    pad.findControl("0.client").Text = "Acme Storage";
                    pad.findControl("0.remarks").Text = "first\r\nsecond";
                    ((RadioButton)pad.findControl("0.weather_rain")).Checked = true;
                    ((CheckBox)pad.findControl("1.agree")).Checked = true;
                    // Saving twice must still leave exactly one file, which the Single below
                    // enforces. A repeated save of the same form therefore rewrites its file
                    // rather than adding another.
                    call(pad, "save", false);
                    call(pad, "save", false);
                    file = home.Info.formdir.GetFiles("*.xml").Single().FullName;
                }

                Assert.Equal(2, formProperties.getSequenceNumber());
                SaveFileProperties saveFile = new SaveFileProperties(home.Info.appdir, new FileInfo(file));
                // The display name is built from the client field and today's date in dd/MM/yy
                // form. The expected value uses DateTime.Now, so a run that crosses midnight can
                // fail.
                Assert.Equal("Visit Acme Storage " + DateTime.Now.ToString("dd/MM/yy"), saveFile.getDisplay());
                Assert.False(saveFile.getCompleted());
                Assert.Equal("100.xml", saveFile.getFormfile());
                Assert.Equal("SV-2", value(savedPage(file, 0), "ref_no"));

                // Passing the SaveFileProperties reopens the saved file, so every value below has
                // to survive the save and the reload.
                using (PadForm pad = new PadForm(home.Info, home.Form, saveFile))
                {
                    Assert.Equal("Acme Storage", pad.findControl("0.client").Text);
                    Assert.Equal("SV-2", pad.findControl("0.ref_no").Text);
                    // The remark is split on either line ending, so the check holds whether the
                    // text box returns CRLF or LF.
                    Assert.Equal(new[] { "first", "second" }, pad.findControl("0.remarks").Text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None));
                    Assert.True(((RadioButton)pad.findControl("0.weather_rain")).Checked);
                    // Only the rain button was checked before saving, so its sibling must come
                    // back unchecked.
                    Assert.False(((RadioButton)pad.findControl("0.weather_sun")).Checked);
                    Assert.True(((CheckBox)pad.findControl("1.agree")).Checked);
                }
            }
        }

        [Fact]
        public void FieldRulesRefuseLettersKeepOneRadioColourRequiredAndBlockCompletion()
        {
            using (TestHome home = new TestHome())
            using (PadForm pad = new PadForm(home.Info, home.Form, null))
            {
                // A handler that sets Handled drops the key. The numeric field must drop the
                // letter and keep the digit.
                KeyPressEventArgs letter = new KeyPressEventArgs('a');
                KeyPressEventArgs digit = new KeyPressEventArgs('5');
                raise(pad.findControl("0.visitors"), "OnKeyPress", letter);
                raise(pad.findControl("0.visitors"), "OnKeyPress", digit);
                Assert.True(letter.Handled);
                Assert.False(digit.Handled);
                KeyPressEventArgs space = new KeyPressEventArgs(' ');
                // The permit field refuses a space as well.
                raise(pad.findControl("0.permit"), "OnKeyPress", space);
                Assert.True(space.Handled);

                Control client = pad.findControl("0.client");
                Assert.Equal(Constants.REQUIRED_BACKGROUND, client.BackColor);
                // Names come back without their page prefix. The weather radio buttons count once,
                // under their group name, and agree sits on the second page.
                Assert.Equal(new List<string> { "client", "visitors", "weather", "agree" }, (List<string>)call(pad, "getMissingRequired"));
                // An empty client leaves its placeholder out of the title and the box empty.
                call(pad, "save", false);
                // This save runs with required fields still empty, and it still writes a file;
                // formdir holds only that file, so Single finds it.
                Assert.Equal("Visit  " + DateTime.Now.ToString("dd/MM/yy"), new SaveFileProperties(home.Info.appdir, home.Info.formdir.GetFiles().Single()).getDisplay());
                Assert.Equal("", client.Text);

                ((RadioButton)pad.findControl("0.weather_sun")).Checked = true;
                ((RadioButton)pad.findControl("0.weather_rain")).Checked = true;
                // Checking rain clears sun, because both buttons belong to one group.
                Assert.False(((RadioButton)pad.findControl("0.weather_sun")).Checked);
                client.Text = "Acme Storage";
                pad.findControl("0.visitors").Text = "3";
                ((CheckBox)pad.findControl("1.agree")).Checked = true;
                // Filling the client field restores REGULAR_BACKGROUND at once, without a save, so
                // the colour follows the text.
                Assert.Equal(Constants.REGULAR_BACKGROUND, client.BackColor);
                Assert.Empty((List<string>)call(pad, "getMissingRequired"));

                // Passing true marks the form completed, and this shows in the file through
                // getCompleted.
                call(pad, "save", true);
                Assert.True(new SaveFileProperties(home.Info.appdir, home.Info.formdir.GetFiles().Single()).getCompleted());
            }
        }

        [Fact]
        public void LookupFiltersFillsTargetsAndConstrainedLookupClearsOtherText()
        {
            using (TestHome home = new TestHome())
            using (PadForm pad = new PadForm(home.Info, home.Form, null))
            {
                // The Tag of each field control is a ControlTag. Its UserArea carries the lookup
                // group whose values are AutoCompleteSearchItem objects.
                UserArea client = ((ControlTag)pad.findControl("0.client").Tag).UserArea;
                List<AutoCompleteSearchItem> values = client.getLookupData().getGroup().getValue().Cast<AutoCompleteSearchItem>().ToList();
                // With no other fields acting as constraints, the mixed-case "cO" still matches,
                // so the match ignores case; only one value of the group matches it.
                Assert.Equal(new List<string> { "Cobalt Works" }, PadForm.createFilteredResults(values, new Dictionary<string, UserArea>(), "cO"));

                // Choosing a value fills the field itself and the phone and city target fields
                // from the same lookup entry.
                call(pad, "chooseLookupValue", pad.findControl("0.client"), "Cobalt Works");
                Assert.Equal("Cobalt Works", pad.findControl("0.client").Text);
                Assert.Equal("555-0103", pad.findControl("0.client_phone").Text);
                Assert.Equal("Southport", pad.findControl("0.client_city").Text);

                // Region is a constrained lookup. On leaving the field, a listed value such as
                // East stays, and any other text is cleared.
                Control region = pad.findControl("0.region");
                region.Text = "East";
                raise(region, "OnLeave", EventArgs.Empty);
                Assert.Equal("East", region.Text);
                region.Text = "Zed";
                raise(region, "OnLeave", EventArgs.Empty);
                Assert.Equal("", region.Text);
            }
        }

        [Fact]
        public void FormulasRecalculateWhenASourceChanges()
        {
            using (TestHome home = new TestHome())
            using (PadForm pad = new PadForm(home.Info, home.Form, null))
            {
                // Setting Text and then raising KeyUp on a source field is how the test starts the
                // recalculation.
                pad.findControl("0.qty").Text = "4";
                pad.findControl("0.price").Text = "2.5";
                raise(pad.findControl("0.price"), "OnKeyUp", new KeyEventArgs(Keys.D5));
                // 4 × 2.5 = 10, and the result is shown without decimals.
                Assert.Equal("10", pad.findControl("0.total").Text);
                pad.findControl("0.qty").Text = "";
                raise(pad.findControl("0.qty"), "OnKeyUp", new KeyEventArgs(Keys.Back));
                // An empty source leaves the total empty rather than 0.
                Assert.Equal("", pad.findControl("0.total").Text);

                pad.findControl("0.start_hh").Text = "9";
                pad.findControl("0.start_mm").Text = "15";
                pad.findControl("0.end_hh").Text = "17";
                pad.findControl("0.end_mm").Text = "45";
                raise(pad.findControl("0.end_mm"), "OnKeyUp", new KeyEventArgs(Keys.D5));
                // From 9:15 to 17:45 is 8 hours 30 minutes, written into separate hour and minute
                // boxes.
                Assert.Equal("8", pad.findControl("0.duration_hh").Text);
                Assert.Equal("30", pad.findControl("0.duration_mm").Text);
            }
        }

        [Fact]
        public void StrokesPicturesAndAddedPagesAreSavedAndReadBack()
        {
            using (TestHome home = new TestHome())
            {
                string picture = Path.Combine(home.Info.imagedir.FullName, "photo.png");
                File.WriteAllBytes(picture, new byte[] { 1, 2, 3 });
                string file;
                using (PadForm pad = new PadForm(home.Info, home.Form, null))
                {
                    Control signature = pad.findControl("1.signature");
                    // A press at (10,10), a move to (40,30) and a release at (80,20) make up one
                    // stroke.
                    raise(signature, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
                    raise(signature, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 40, 30, 0));
                    raise(signature, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 80, 20, 0));
                    // Undo removes the stroke and redo restores it, so the file saved below holds
                    // exactly one stroke.
                    call(pad, "drawingUndo");
                    Assert.Empty(((HandwritingEntry)signature.Tag).getStrokes());
                    call(pad, "drawingRedo");
                    Assert.Single(((HandwritingEntry)signature.Tag).getStrokes());

                    ControlTag gallery = (ControlTag)pad.findControl("1.photos").Tag;
                    Assert.True(gallery.PageInstance.getrepeatable() && gallery.PageInstance.getremovable());
                    // The dictionary is keyed by the page instance's namespace, so the picture is
                    // attached to this page only.
                    gallery.UserArea.addedImagesDict[gallery.PageInstance.getNS()] = new List<string> { picture };
                    // Page two is made current before addPage is called. The reloaded form below
                    // then has a "2.signature" control, which the added page supplies.
                    call(pad, "showPage", 1);
                    call(pad, "addPage");
                    call(pad, "save", false);
                    file = home.Info.formdir.GetFiles().Single().FullName;
                }

                XElement page = savedPage(file, 1);
                // The saved image element holds the picture's full path.
                Assert.Equal(picture, page.Elements(Constants.xuserarea).Single(ua => ua.Attribute(Constants.attrName).Value == "photos").Descendants(Constants.ximage).Single().Value);
                // The stroke's saved text is kept so it can be compared with the reloaded stroke's
                // ToString.
                string stroke = page.Descendants(Constants.xstroke).Single().Value;
                // Three pages: the two used above plus the one added.
                Assert.Equal(3, XDocument.Load(file).Root.Element(Constants.xpages).Elements().Count());

                using (PadForm pad = new PadForm(home.Info, home.Form, new SaveFileProperties(home.Info.appdir, new FileInfo(file))))
                {
                    HandwritingEntry entry = (HandwritingEntry)pad.findControl("1.signature").Tag;
                    Assert.Equal(stroke, entry.getStrokes().Single().ToString());
                    Assert.NotNull(pad.findControl("2.signature"));
                    // The gallery button shows its count of attached pictures.
                    Assert.Equal("1-attachments", ((CustomGalleryBox)pad.findControl("1.photos")).btn.Text);
                }
            }
        }
    }
}
