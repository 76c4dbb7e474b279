/*
 * Shows one filled-in copy of a form definition as a stack of page panels, one per page instance,
 * with only the current one visible. The constructor reads the definition through PadReader,
 * rebuilds the page instances from a saved file or from the definition's pages, and builds each
 * panel's controls before filling in the saved values. Every control is named by its page
 * instance's local name for its area. Saving, reloading, formulas, lookups and the date and time
 * pickers all find controls again by that name through findControl. Repeat sections are kept as
 * XML in repeatParents, handwriting goes through HandwritingEntry with undo and redo stacks shared
 * by all pages, and save rewrites the whole file from the controls.
 */
using MathParserTK;
using org.mariuszgromada.math.mxparser;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;

namespace DataManager
{
    /// <summary>
    /// The window a form is filled in: one page instance at a time over its page image, a control
    /// for each user area chosen by its MField as RepeatArea.createControl chooses, and the
    /// repeat sections of a page opened in RepeatArea. Save writes the saved form that
    /// FileUpdateForm, PadDisplayFormat and FormTransport read.
    /// </summary>
    public class PadForm : Form
    {
        /// <summary>
        /// Shared by the form's CustomTextBoxes to measure text when they refit their font.
        /// </summary>
        public Graphics fontSizeGraphics;
        /// <summary>
        /// Reads a length limit out of an area's mode text. A mode such as "char,12" sets MaxLength
        /// to 12, and only a mode with exactly one such match applies it.
        /// </summary>
        private static readonly Regex MAX_CHAR = new Regex("char,([0-9]+)");
        /// <summary>
        /// Finds the {name} references in a formula. Group 1 is the name without braces, so
        /// "{a}+{b}" gives a and then b.
        /// </summary>
        private static readonly Regex FIELD = new Regex(@"\{([^}]+)\}");
        /// <summary>
        /// The pixel width each page is scaled to. Every area position, size and offset is worked
        /// out at this width, and the window is made this wide plus 24.
        /// </summary>
        private const int targetWidth = 800;
        private readonly StartupInfo startupInfo;
        private readonly FormProperties formProperties;
        private readonly SaveFileProperties saveFileProperties;
        /// <summary>
        /// The pages and user areas of the definition. Its Page and UserArea objects are shared by
        /// every instance of a page.
        /// </summary>
        private readonly FormData formData;
        /// <summary>
        /// One panel per page instance, kept at the same index as the instance in
        /// saveFileProperties.getPageInstances(). addPage and removePage change both lists at the
        /// same index.
        /// </summary>
        private readonly List<ScrollingPanel> pagePanels = new List<ScrollingPanel>();
        /// <summary>
        /// Pictures attached to the whole form rather than to one area. They are written to the
        /// images element on save and replaced only when the pictures dialog returns OK.
        /// </summary>
        private List<string> formImages = new List<string>();
        /// <summary>
        /// The repeat_parent of each repeat section, keyed by the page instance's local name of
        /// "repeat" and the section's index.
        /// </summary>
        private readonly Dictionary<string, XElement> repeatParents = new Dictionary<string, XElement>();
        /// <summary>
        /// Starts from the saved file's completed flag. save only ORs into it, so once true it
        /// stays true.
        /// </summary>
        private bool completed;
        /// <summary>
        /// Index of the shown page into both pagePanels and the page instances.
        /// </summary>
        private int pageIndex;
        /// <summary>
        /// The handwriting panel a stroke is being drawn on, from mouse down until mouse up; null
        /// otherwise. Only this panel takes mouse moves.
        /// </summary>
        private Panel activePanel;
        /// <summary>
        /// The text box whose click opened the date or time panel. The picker buttons find its
        /// sibling boxes through this box's name and page instance.
        /// </summary>
        private CustomTextBox pickerTextBox;
        /// <summary>
        /// The lookup list under the active text box. showLookupList disposes and replaces it each
        /// time.
        /// </summary>
        private ListBox listbox = new ListBox();
        /// <summary>
        /// One entry per finished stroke: the panel it was drawn on, in drawing order across all
        /// pages. Undo pops a panel and removes that panel's latest stroke.
        /// </summary>
        readonly Stack<Panel> undoDrawing = new Stack<Panel>();
        /// <summary>
        /// Strokes taken off by undo, with their panels. A new mouse-down clears it, so redo works
        /// only until drawing starts again.
        /// </summary>
        readonly Stack<RedoDrawingInfo> redoDrawing = new Stack<RedoDrawingInfo>();
        private readonly ToolTip toolTip1 = new ToolTip();
        private readonly Panel pagesPanel = new Panel();
        private readonly ToolStripLabel pageLabel = new ToolStripLabel();
        private readonly ToolStripButton toolStripButton_add_page = new ToolStripButton("Add page");
        private readonly ToolStripButton toolStripButton_remove_page = new ToolStripButton("Remove page");
        private readonly ToolStripButton toolStripButton_undo = new ToolStripButton("Undo", Properties.Resources.icon_undo);
        private readonly ToolStripButton toolStripButton_redo = new ToolStripButton("Redo", Properties.Resources.icon_redo);
        /// <summary>
        /// Its text is the count of form pictures, set by showImageCount.
        /// </summary>
        private readonly ToolStripButton toolStripButton_images = new ToolStripButton();
        /// <summary>
        /// The date and time panels are built once and moved into whichever page panel shows a
        /// picker.
        /// </summary>
        private readonly Panel panelDate = new Panel();
        private readonly DateTimePicker datePicker = new DateTimePicker();
        private readonly Panel panelTimer = new Panel();
        private readonly DateTimePicker timePicker = new DateTimePicker();

        /// <summary>
        /// A null saveFileProperties opens a new form, which is saved under its creation time as
        /// the partial import names saved forms.
        /// </summary>
        public PadForm(StartupInfo startupInfo, FormProperties formProperties, SaveFileProperties saveFileProperties)
        {
            this.startupInfo = startupInfo;
            this.formProperties = formProperties;
            InitializeComponent();
            // Made once from this window and disposed in Dispose.
            fontSizeGraphics = CreateGraphics();
            // PadReader reads the definition relative to appdir. Everything below takes pages and
            // areas from this formData.
            formData = new PadReader(formProperties, startupInfo.appdir).read();

            XElement form = null;
            if (saveFileProperties == null)
            {
                // A new form is named after the time it was opened, in the form
                // yyyyMMddTHHmmssfff.xml, down to milliseconds. The file does not exist until the
                // first save.
                string filename = DateTime.Now.ToString("yyyyMMddTHHmmssfff") + ".xml";
                // save tells a new form from a saved one by whether this file already exists.
                saveFileProperties = new SaveFileProperties(startupInfo.appdir, new FileInfo(Path.Combine(startupInfo.formdir.FullName, filename)));
            }
            else
            {
                // A saved form reads its root element from its own file.
                form = XDocument.Load(saveFileProperties.getFilename()).Element(Constants.xform);
            }
            this.saveFileProperties = saveFileProperties;
            // The title uses the form name and the save file's display text.
            completed = saveFileProperties.getCompleted();
            Text = formProperties.getFormName() + " " + saveFileProperties.getDisplay();

            // The page instance list belongs to saveFileProperties and is refilled here. showPage,
            // addPage, removePage and save all work on this same list.
            List<PageInstance> pageInstances = saveFileProperties.getPageInstances();
            pageInstances.Clear();
            List<XElement> xpages = new List<XElement>();
            if (form == null)
            {
                foreach (Page page in formData.getPages())
                {
                    // A new form gets one instance per definition page, numbered 0, 1, 2… in page
                    // order.
                    pageInstances.Add(new PageInstance(page, page.getAddress(), pageInstances.Count));
                    xpages.Add(null);
                }
            }
            else
            {
                foreach (XElement xpage in form.Element(Constants.xpages).Elements(Constants.xpage))
                {
                    // Saved pages are matched to definition pages by their address attribute. A
                    // saved page whose address no longer exists is dropped, along with its values.
                    Page page = formData.getPageByAddress(xpage.Attribute(Constants.attrAddress).Value);
                    if (page != null)
                    {
                        pageInstances.Add(new PageInstance(page, page.getAddress(), pageInstances.Count));
                        // xpages grows only together with pageInstances, so index i pairs each
                        // instance with its saved XML. The instances are renumbered 0, 1, 2… in
                        // file order.
                        xpages.Add(xpage);
                    }
                }
                if (form.Element(Constants.ximages) != null)
                {
                    // A saved form without an images element keeps the empty picture list.
                    formImages = form.Element(Constants.ximages).Elements(Constants.ximage).Select(image => image.Value).ToList();
                }
            }
            for (int i = 0; i < pageInstances.Count; i++)
            {
                // Panels are built in order, so inserting at position i appends. A null xpage
                // marks a page of a new form.
                addPagePanel(pageInstances[i], xpages[i], i);
            }
            showImageCount();
            // Starts on the first page, which also sets the page label and the add and remove
            // buttons.
            showPage(0);
        }

        /// <summary>
        /// Returns null when the name matches no control or more than one, searching all pages.
        /// </summary>
        public Control findControl(string controlname)
        {
            // Searches every page panel and their nested panels, including hidden ones, by control
            // Name. Page instances keep names apart through getLocalName, and the host panels of
            // text boxes have no name, so each area control is normally found once.
            Control[] controls = pagesPanel.Controls.Find(controlname, true);
            if (controls.Length != 1)
            {
                return null;
            }
            return controls[0];
        }

        /// <summary>
        /// The list texts of the values that hold the typed text, case ignored.
        /// </summary>
        public static List<string> createFilteredResults(List<AutoCompleteSearchItem> values, IDictionary<string, UserArea> userAreas, string text)
        {
            List<string> found = new List<string>();
            foreach (AutoCompleteSearchItem item in values)
            {
                // The text shown for an item depends on the form's user areas. Items are kept in
                // their own order, and an empty typed text matches every item.
                string listText = item.getStringForList(userAreas);
                if (RepeatArea.Contain(listText, text, StringComparison.OrdinalIgnoreCase))
                {
                    found.Add(listText);
                }
            }
            return found;
        }

        private void addPagePanel(PageInstance pageInstance, XElement xpage, int position)
        {
            // The panel is told its position, the save file and appdir, and is drawn at
            // targetWidth.
            ScrollingPanel panel = new ScrollingPanel(saveFileProperties, startupInfo.appdir.FullName, targetWidth, position);
            // AutoScrollPosition is the origin of the scrolled content. A panel added while the
            // page area is scrolled therefore lines up with the others.
            panel.Location = pagesPanel.AutoScrollPosition;
            panel.Visible = false;
            // A click on the empty page closes the pickers and the lookup list.
            panel.Click += (sender, e) => hideOverlays();
            // Inserting at position keeps pagePanels in step with the page instance list when
            // addPage inserts after the current page.
            pagePanels.Insert(position, panel);
            // The panel joins pagesPanel before any control is looked up, since findControl
            // searches only pagesPanel.
            pagesPanel.Controls.Add(panel);

            Page page = pageInstance.getPage();
            List<RepeatGroup> repeatGroups = getRepeatGroups(page);
            // Areas that belong to a repeat section get no control of their own on the page. They
            // are edited only in RepeatArea through the section's button, and findControl will not
            // find them.
            HashSet<string> repeatChildren = new HashSet<string>(repeatGroups.SelectMany(group => group.getRepeatChildren()).Select(child => child.getUserArea()));
            foreach (UserArea userArea in page.getUserAreas())
            {
                if (!repeatChildren.Contains(userArea.PageName))
                {
                    createControl(panel, pageInstance, userArea, xpage == null);
                }
            }
            if (xpage != null)
            {
                // Saved values are filled in only after every control of the page exists, because
                // populateControls finds them by name. It also loads repeatParents, which the
                // repeat buttons below need for their row counts.
                populateControls(pageInstance, xpage);
            }
            foreach (RepeatGroup repeatGroup in repeatGroups)
            {
                createRepeatButton(panel, pageInstance, repeatGroup);
            }
        }

        private List<RepeatGroup> getRepeatGroups(Page page)
        {
            List<RepeatGroup> repeatGroups;
            // A page with no repeat sections gets an empty list, so callers never receive null.
            if (!formProperties.repeatGroupsDict.TryGetValue(page.getAddress(), out repeatGroups))
            {
                repeatGroups = new List<RepeatGroup>();
            }
            return repeatGroups;
        }

        private void showPage(int index)
        {
            // Pickers and the lookup list belong to the page being left, so they are closed first.
            hideOverlays();
            pageIndex = index;
            for (int i = 0; i < pagePanels.Count; i++)
            {
                // Exactly one panel is visible, the one at index.
                pagePanels[i].Visible = i == index;
            }
            Page page = saveFileProperties.getPageInstances()[index].getPage();
            pageLabel.Text = string.Format("Page {0} of {1}", index + 1, pagePanels.Count);
            // Add page copies the shown page, so it is offered only on repeatable pages.
            toolStripButton_add_page.Enabled = page.getRepeatable();
            // Removing needs a removable page and at least two page instances, so the last page
            // instance can never be removed.
            toolStripButton_remove_page.Enabled = page.getRemovable() && pagePanels.Count > 1;
            // Each page opens scrolled to its top.
            pagesPanel.AutoScrollPosition = Point.Empty;
        }

        private void addPage()
        {
            List<PageInstance> pageInstances = saveFileProperties.getPageInstances();
            PageInstance current = pageInstances[pageIndex];
            // The new instance's number is one above the highest current number, so its local
            // names differ from every existing instance's. For example, numbers 0, 1 and 3 give 4.
            PageInstance pageInstance = new PageInstance(current.getPage(), current.getAddress(), pageInstances.Max(instance => instance.getNS()) + 1);
            pageInstances.Insert(pageIndex + 1, pageInstance);
            // The copy starts empty with its defaults (xpage null), sits right after the current
            // page and is then shown.
            addPagePanel(pageInstance, null, pageIndex + 1);
            showPage(pageIndex + 1);
        }

        private void removePage()
        {
            // The instance and its panel are removed at the same index. Disposing the panel
            // disposes its controls, so findControl no longer sees them.
            saveFileProperties.getPageInstances().RemoveAt(pageIndex);
            pagePanels[pageIndex].Dispose();
            pagePanels.RemoveAt(pageIndex);
            // Both drawing stacks are emptied because they may hold panels of the removed page.
            undoDrawing.Clear();
            redoDrawing.Clear();
            setUndoRedoEnabled();
            // Stays at the same index unless the last page was removed. For example, removing
            // index 2 of 3 shows min(2, 1), which is 1.
            showPage(Math.Min(pageIndex, pagePanels.Count - 1));
        }

        /// <summary>
        /// Areas without HWR get a handwriting panel, radio buttons share a panel per group, and
        /// the rest are chosen by MField; any other field is a text box, as in RepeatArea.
        /// </summary>
        private void createControl(ScrollingPanel panel, PageInstance pageInstance, UserArea userArea, bool newForm)
        {
            ControlTag tag = new ControlTag();
            tag.PageInstance = pageInstance;
            tag.UserArea = userArea;
            Page page = pageInstance.getPage();
            // width starts at targetWidth and is passed by reference to the UserArea scaling
            // calls.
            int width = targetWidth;
            // The page's offsets at targetWidth are subtracted from every position, placing areas
            // on the cropped page image.
            int offsetX = page.getOffsetX(targetWidth);
            int offsetY = page.getOffsetY(targetWidth);
            Control control;
            Control placed;
            // An area whose getMHWR is false is taken as handwriting, whatever its MField.
            if (!userArea.getMHWR())
            {
                control = createDrawingControl(tag, userArea.getScaledSize(ref width));
                placed = control;
            }
            else if ("radiobutton".Equals(userArea.MField))
            {
                // The radio button is added inside its group panel. placed is that panel, which
                // already has a parent, so the placing step below is skipped for it.
                control = createRadioButtonControl(panel, tag, offsetX, offsetY);
                placed = control.Parent;
            }
            else if ("checkbox".Equals(userArea.MField))
            {
                CheckBox checkBox = new CheckBox();
                checkBox.CheckAlign = ContentAlignment.MiddleCenter;
                checkBox.BackColor = userArea.getMRequired() ? Constants.REQUIRED_BACKGROUND : Color.Transparent;
                // Only a new form takes the default tick. A saved form gets its value from
                // populateControls.
                checkBox.Checked = newForm && userArea.MDefault;
                control = checkBox;
                placed = control;
            }
            else if ("gallery".Equals(userArea.MField))
            {
                control = createGalleryControl(tag, userArea.getScaledSize(ref width));
                placed = control;
            }
            else
            {
                // A text box is hosted in a transparent DrawPanel that carries the area's position
                // and size, while the box fills it. So textBox.Parent is the host and
                // textBox.Parent.Parent is the page panel, which Tab handling, the lookup list and
                // the pickers rely on.
                control = new CustomTextBox(this);
                placed = new DrawPanel();
                placed.BackColor = Color.Transparent;
                placed.Controls.Add(control);
            }
            // The name combines the page instance with the area name. findControl, save, formulas
            // and lookups all find the control again by it.
            control.Name = pageInstance.getLocalName(userArea.PageName);
            // A handwriting panel keeps its HandwritingEntry as Tag, which holds this ControlTag
            // itself. Every other control gets the ControlTag.
            control.Tag = control.Tag ?? tag;
            if (placed.Parent == null)
            {
                placed.Location = userArea.getTopLeft(ref width, ref offsetY, ref offsetX);
                placed.Size = userArea.getScaledSize(ref width);
                panel.Controls.Add(placed);
            }
            // Both the placed container and the control get the area's tab order, so
            // SelectNextControl walks the containers in form order.
            placed.TabIndex = userArea.getMTabOrder();
            control.TabIndex = userArea.getMTabOrder();
            // Omitted areas still get a control, so they are saved, but it is hidden.
            placed.Visible = !userArea.getOmit();
            // A non-editable area is shown but disabled. Its value is still saved.
            control.Enabled = userArea.mEditable;
            if (userArea.getTooltip() != null)
            {
                toolTip1.SetToolTip(control, userArea.getTooltip());
            }
            if (control is CustomTextBox)
            {
                setUpTextBox((CustomTextBox)control, tag, newForm);
            }
            // Every instance of a page shares its UserArea objects, so this holds the control of
            // the instance built last.
            userArea.setControl(control);
        }

        private Control createDrawingControl(ControlTag tag, Size size)
        {
            DrawPanel control = new DrawPanel();
            // The entry is named like the control and sized to the area, and it remembers whether
            // the area is required.
            control.Tag = new HandwritingEntry(tag, tag.PageInstance.getLocalName(tag.UserArea.PageName), size, tag.UserArea.getMRequired());
            if (tag.UserArea.getMRequired())
            {
                // The border marks a required area until a stroke is drawn. It is cleared on mouse
                // up and by populateDrawingPanel when strokes exist.
                control.BorderStyle = BorderStyle.FixedSingle;
            }
            control.Paint += common_Paint;
            // Dialog areas open DrawingScreen on a click instead of taking strokes on the page.
            // The other areas take strokes straight from the mouse.
            if (tag.UserArea.getMDialog())
            {
                control.MouseClick += DrawingPanelClicked;
            }
            else
            {
                control.MouseDown += common_MouseDown;
                control.MouseUp += common_MouseUp;
                control.MouseMove += common_MouseMove;
            }
            return control;
        }

        private Control createRadioButtonControl(ScrollingPanel panel, ControlTag tag, int offsetX, int offsetY)
        {
            UserArea userArea = tag.UserArea;
            PageInstance pageInstance = tag.PageInstance;
            // The group panel is named by the group Key through the local name. So all buttons of
            // one group in one page instance land in one panel, and WinForms lets only one of them
            // be checked.
            string parentName = pageInstance.getLocalName(userArea.Key);
            UserAreaGroup userAreaGroup = pageInstance.getPage().getUserAreaGroups()[userArea.Key];
            // The ControlCollection indexer returns null for an unknown name, which means this is
            // the group's first button on this page.
            Panel parent = (Panel)panel.Controls[parentName];
            if (parent == null)
            {
                parent = new TransparentPanel();
                parent.BackColor = Color.Transparent;
                parent.Name = parentName;
                // The group panel takes the group's scaled bounds, less the page offsets.
                parent.Left = userAreaGroup.getLeft(targetWidth) - offsetX;
                parent.Top = userAreaGroup.getTop(targetWidth) - offsetY;
                parent.Height = userAreaGroup.getHeight(targetWidth);
                parent.Width = userAreaGroup.getWidth(targetWidth);
                ControlTag parentTag = new ControlTag();
                parentTag.PageInstance = pageInstance;
                parentTag.UserAreaGroup = userAreaGroup;
                parent.Tag = parentTag;
                panel.Controls.Add(parent);
            }
            RadioButton control = new RadioButton();
            control.CheckAlign = ContentAlignment.MiddleCenter;
            // Every button of a required group is tinted, whatever that button's own flags are.
            control.BackColor = userAreaGroup.getRequired() ? Constants.REQUIRED_BACKGROUND : Color.Transparent;
            control.Size = new Size(userArea.getWidth(targetWidth), userArea.getHeight(targetWidth));
            // The button is placed relative to its group panel. For example, an area at left 120
            // in a group at left 100 sits at 20 inside the panel.
            control.Location = new Point(userArea.getLeft(targetWidth) - userAreaGroup.getLeft(targetWidth), userArea.getTop(targetWidth) - userAreaGroup.getTop(targetWidth));
            parent.Controls.Add(control);
            return control;
        }

        private Control createGalleryControl(ControlTag tag, Size size)
        {
            CustomGalleryBox gallery = new CustomGalleryBox();
            gallery.BackColor = Constants.REQUIRED_BACKGROUND;
            gallery.img.BackgroundImage = Properties.Resources.icon_286;
            gallery.img.BackgroundImageLayout = ImageLayout.Stretch;
            // A square icon as tall as the area sits on the left, and the button fills the rest.
            // For example, a 200×40 area gives a 40×40 icon and a button at x 40, 160 wide.
            gallery.img.Size = new Size(size.Height, size.Height);
            gallery.btn.Location = new Point(size.Height, 0);
            gallery.btn.Size = new Size(size.Width - size.Height, size.Height);
            // Both parts carry the tag, since common_gallery_clicked reads it from whichever one
            // was clicked. The gallery itself gets the tag in createControl.
            gallery.img.Tag = tag;
            gallery.btn.Tag = tag;
            gallery.Controls.Add(gallery.btn);
            gallery.Controls.Add(gallery.img);
            gallery.Click += common_gallery_clicked;
            gallery.img.Click += common_gallery_clicked;
            gallery.btn.Click += common_gallery_clicked;
            if (tag.UserArea.addedImagesDict == null)
            {
                tag.UserArea.addedImagesDict = new Dictionary<int, List<string>>();
            }
            // The picture list is kept per page instance number and starts empty. populateControls
            // replaces it for a saved form.
            tag.UserArea.addedImagesDict[tag.PageInstance.getNS()] = new List<string>();
            gallery.btn.Text = "0-attachments";
            return gallery;
        }

        /// <summary>
        /// Joins a text box's key checks, pickers, lookups and formulas, as RepeatArea's create
        /// methods do for rows, and fills a new form's defaults and sequence number.
        /// </summary>
        private void setUpTextBox(CustomTextBox textBox, ControlTag tag, bool newForm)
        {
            UserArea userArea = tag.UserArea;
            string mField = userArea.MField;
            textBox.Dock = DockStyle.Fill;
            // In word mode the space key is blocked.
            if ("multi".Equals(userArea.getMMode()))
            {
                textBox.Multiline = true;
                textBox.ScrollBars = ScrollBars.Vertical;
            }
            else if ("word".Equals(userArea.getMMode()))
            {
                textBox.KeyPress += common_wordTextBox_KeyPress;
            }
            // The limit is applied only when the mode holds exactly one "char,N" match.
            MatchCollection matches = MAX_CHAR.Matches(userArea.getMMode());
            if (matches.Count == 1)
            {
                textBox.MaxLength = Convert.ToInt32(matches[0].Groups[1].Value);
            }
            // Date parts are the dd, MM and yy fields and time parts the hh and mm fields. All of
            // them take digits only and open a picker on click.
            bool date = "dd".Equals(mField) || "MM".Equals(mField) || "yy".Equals(mField);
            bool time = "hh".Equals(mField) || "mm".Equals(mField);
            // Only ALNUM is matched without regard to case.
            if ("ALNUM".Equals(mField, StringComparison.OrdinalIgnoreCase))
            {
                textBox.KeyPress += common_alphanumericTextBox_KeyPress;
            }
            else if ("numeric".Equals(mField) || date || time)
            {
                textBox.KeyPress += common_numericTextBox_KeyPress;
            }
            else if ("decimal".Equals(mField))
            {
                textBox.KeyPress += common_decimalTextBox_KeyPress;
            }
            if (date)
            {
                textBox.MouseClick += DateClick;
            }
            if (time)
            {
                textBox.MouseClick += TimeClick;
            }
            // Run once now so an empty required box is tinted before any typing.
            if (userArea.getMRequired())
            {
                textBox.TextChanged += common_requiredTextBox_TextChanged;
                common_requiredTextBox_TextChanged(textBox, EventArgs.Empty);
            }
            // Lookups need a group of values. A lookup without one gets no list handling.
            if (userArea.getLookupData() != null && userArea.getLookupData().getGroup() != null)
            {
                textBox.KeyUp += common_wordTextBox_KeyUpAutoComplete;
                textBox.MouseClick += common_wordTextBox_MouseClickAutoComplete;
                textBox.Leave += common_wordTextBox_LostFocusAutoComplete;
            }
            // gettField and getFieldTime list the areas whose formulas use this box. Each key
            // release recalculates them.
            if (userArea.gettField().Count > 0 || userArea.getFieldTime().Count > 0)
            {
                textBox.KeyUp += (sender, evt) => recalculate(tag);
            }
            // The box takes Tab as input, so the window moves the focus on in tab order.
            textBox.KeyDown += (sender, evt) =>
            {
                if (evt.KeyCode == Keys.Tab)
                {
                    evt.SuppressKeyPress = true;
                    textBox.Parent.Parent.SelectNextControl(textBox, !evt.Shift, true, true, true);
                }
            };
            // The font is fitted to the box once it has its final size and settings.
            textBox.redoFontSize();
            // Defaults go only into a new form. A saved form's text comes from populateControls
            // afterwards.
            if (!newForm)
            {
                return;
            }
            if (userArea.getSequence())
            {
                // Shows the number the form will take. For example, prefix A with stored number 41
                // shows A42, and save increments the stored number only on the first save.
                textBox.Text = formProperties.getSequencePrefix() + (formProperties.getSequenceNumber() + 1);
            }
            else if (userArea.MDefault && (date || time))
            {
                // Maps the field to a format of the current time: dd, MM and yy map to themselves,
                // hh to the 24-hour HH, and mm to minutes.
                textBox.Text = DateTime.Now.ToString("dd".Equals(mField) ? "dd" : "MM".Equals(mField) ? "MM" : "yy".Equals(mField) ? "yy" : "hh".Equals(mField) ? "HH" : "mm");
            }
            else if (userArea.MDefaultValue != null)
            {
                textBox.Text = userArea.MDefaultValue;
            }
        }

        private void createRepeatButton(ScrollingPanel panel, PageInstance pageInstance, RepeatGroup repeatGroup)
        {
            // Repeat group bounds are in the page's own units. For example, a scale width of 1600
            // gives 0.5, so a left of 400 becomes 200 before the page offset is taken off.
            float scale = (float)targetWidth / pageInstance.getPage().getScaleWidth();
            Button button = new Button();
            button.BackColor = Color.AliceBlue;
            button.FlatStyle = FlatStyle.Flat;
            button.Location = new Point((int)(scale * repeatGroup.getLeft()) - pageInstance.getPage().getOffsetX(targetWidth), (int)(scale * repeatGroup.getTop()) - pageInstance.getPage().getOffsetY(targetWidth));
            button.Size = new Size((int)(scale * repeatGroup.getWidth()), (int)(scale * repeatGroup.getHeight()));
            // "repeat" plus the section index, through the local name, is the key this section
            // uses in repeatParents. populateControls and serialisePage build the same key.
            string key = pageInstance.getLocalName("repeat" + repeatGroup.getIndex());
            showRowCount(button, key);
            button.Click += (sender, e) => openRepeatArea(button, pageInstance, repeatGroup, key);
            panel.Controls.Add(button);
        }

        private void showRowCount(Button button, string key)
        {
            // Counts the repeat_child elements of the kept section, or 0 when it has none. For
            // example, 1 gives "1 row" and 0 gives "0 rows".
            int rows = repeatParents.ContainsKey(key) ? repeatParents[key].Elements(Constants.repeat_child).Count() : 0;
            button.Text = string.Format("Repeat section: {0} row{1} (click to edit)", rows, rows == 1 ? "" : "s");
        }

        /// <summary>
        /// Opens the section with its current rows, or its minimum number of empty rows, and
        /// keeps the repeat_parent that its save hands back.
        /// </summary>
        private void openRepeatArea(Button button, PageInstance pageInstance, RepeatGroup repeatGroup, string key)
        {
            XElement parentElement = repeatParents.ContainsKey(key) ? repeatParents[key] : null;
            // A section without saved rows opens with its minimum number of empty rows. Otherwise
            // it opens with as many rows as are kept.
            int rows = parentElement == null ? repeatGroup.getMinOccurs() : parentElement.Elements(Constants.repeat_child).Count();
            Page page = pageInstance.getPage();
            using (RepeatArea repeatArea = new RepeatArea(repeatGroup, null, page.getImageFileName(), startupInfo.appdir.FullName, rows,
                parentElement, page.getOffsetXUnscaled(), page.getOffsetYUnscaled(), startupInfo.imagedir, page.getScaleWidth(), page.getScaleHeight(), page.getAddress(), formData.getUserAreas()))
            {
                // Only OK replaces the kept repeat_parent with the one in the dialog's Tag.
                // Cancelling keeps the old rows.
                if (DialogResult.OK.Equals(repeatArea.ShowDialog(this)))
                {
                    repeatParents[key] = (XElement)repeatArea.Tag;
                    showRowCount(button, key);
                }
            }
        }

        private void save(bool complete)
        {
            string filename = saveFileProperties.getFilename();
            // A new form takes its sequence number when it is first saved.
            if (!File.Exists(filename) && formData.getUserAreas().Values.Any(userArea => userArea.getSequence()))
            {
                formProperties.incrementSequenceNumber();
            }
            // Saving without completing never clears a completed flag.
            completed |= complete;
            XElement xpages = new XElement(Constants.xpages);
            foreach (PageInstance pageInstance in saveFileProperties.getPageInstances())
            {
                // Pages are written in the current instance order, and the constructor reads them
                // back in that order.
                xpages.Add(serialisePage(pageInstance));
            }
            // With a client display the text is built from this window and the save file.
            // Otherwise it is built from the definition and the file's name.
            string display = formProperties.hasClientDisplay()
                ? PadDisplayFormat.getDisplayName(this, formProperties.getClientDisplay(), saveFileProperties)
                : PadDisplayFormat.getDisplayName(formProperties, Path.GetFileName(filename));
            XElement form = new XElement(Constants.xform,
                new XElement(Constants.xformfile, formProperties.getFilename()),
                new XElement(Constants.xdisplay, display),
                new XElement(Constants.xcompleted, completed),
                new XElement(Constants.ximages, formImages.Select(image => new XElement(Constants.ximage, image))),
                xpages);
            // Each save rewrites the whole file from the current controls and repeatParents.
            new XDocument(form).Save(filename);
            Text = formProperties.getFormName() + " " + display;
        }

        /// <summary>
        /// Names the required areas that are left empty: text boxes without text, unticked check
        /// boxes, handwriting without strokes, and radio groups with no button checked.
        /// </summary>
        private List<string> getMissingRequired()
        {
            List<string> missing = new List<string>();
            foreach (PageInstance pageInstance in saveFileProperties.getPageInstances())
            {
                foreach (UserArea userArea in pageInstance.getPage().getUserAreas())
                {
                    // Controls are looked up per page instance. An area with no control, such as a
                    // repeat child, is passed over.
                    Control control = findControl(pageInstance.getLocalName(userArea.PageName));
                    // A required, shown area counts as missing when its text box is blank after
                    // trimming, its check box is unticked or its handwriting has no strokes. It is
                    // listed by area name, once per page instance where it is empty.
                    if (userArea.getMRequired() && !userArea.getOmit() && control != null
                        && ((control is CustomTextBox && control.Text.Trim().Length == 0)
                            || (control is CheckBox && !((CheckBox)control).Checked)
                            || (control is DrawPanel && ((HandwritingEntry)control.Tag).getStrokes().Count == 0)))
                    {
                        missing.Add(userArea.PageName);
                    }
                    else if (control is RadioButton && !userArea.getOmit() && pageInstance.getPage().getUserAreaGroups()[userArea.Key].getRequired()
                        && !control.Parent.Controls.OfType<RadioButton>().Any(radio => radio.Checked) && !missing.Contains(userArea.Key))
                    {
                        missing.Add(userArea.Key);
                    }
                }
            }
            return missing;
        }

        private XElement serialisePage(PageInstance pageInstance)
        {
            // The address attribute lets the constructor match this page back to its definition
            // page.
            XElement xpage = new XElement(Constants.xpage, new XAttribute(Constants.attrAddress, pageInstance.getAddress()));
            foreach (UserArea userArea in pageInstance.getPage().getUserAreas())
            {
                // Each area is written under its plain area name. The page instance is implied by
                // the page element.
                Control control = findControl(pageInstance.getLocalName(userArea.PageName));
                XElement xuserArea = new XElement(Constants.xuserarea, new XAttribute(Constants.attrName, userArea.PageName));
                if (control is DrawPanel)
                {
                    xuserArea.Add(serialiseStrokes((HandwritingEntry)control.Tag));
                }
                else if (control is CheckBox)
                {
                    xuserArea.Value = ((CheckBox)control).Checked.ToString().ToLower();
                }
                else if (control is RadioButton)
                {
                    // Each radio button is stored on its own as true or false.
                    xuserArea.Value = ((RadioButton)control).Checked.ToString().ToLower();
                }
                else if (control is CustomGalleryBox)
                {
                    // The gallery stores the picture list of this page instance.
                    xuserArea.Add(new XElement(Constants.ximages, userArea.addedImagesDict[pageInstance.getNS()].Select(image => new XElement(Constants.ximage, image))));
                }
                else if (control is CustomTextBox)
                {
                    // CRLF is stored as a literal escape text, as RepeatArea stores it.
                    xuserArea.Value = control.Text.Replace("\r\n", "&#xD;&#xA;");
                }
                else
                {
                    // Areas without a control, or with a control of another kind, are left out of
                    // the file.
                    continue;
                }
                xpage.Add(xuserArea);
            }
            // The repeat_parent of each kept section of this page instance goes into one
            // repeat_group element. The element is written only when at least one section has rows
            // kept.
            XElement repeatGroup = new XElement("repeat_group");
            foreach (RepeatGroup group in getRepeatGroups(pageInstance.getPage()))
            {
                string key = pageInstance.getLocalName("repeat" + group.getIndex());
                if (repeatParents.ContainsKey(key))
                {
                    repeatGroup.Add(repeatParents[key]);
                }
            }
            if (repeatGroup.HasElements)
            {
                xpage.Add(repeatGroup);
            }
            return xpage;
        }

        private static XElement serialiseStrokes(HandwritingEntry handWritingEntry)
        {
            XElement xstrokes = new XElement(Constants.xstrokes);
            foreach (HandwritingStroke stroke in handWritingEntry.getStrokes())
            {
                // Each stroke keeps the time of its first point as yyyyMMddHHmmssfff, and its
                // points as the stroke's text.
                string firstStroke = string.Format("{0:yyyyMMddHHmmssfff}", stroke.getFirstStroke());
                xstrokes.Add(new XElement(Constants.xstroke, new XAttribute(Constants.attrFirstStroke, firstStroke), stroke.ToString()));
            }
            return xstrokes;
        }

        private void populateControls(PageInstance pageInstance, XElement xpage)
        {
            foreach (XElement xuserArea in xpage.Elements(Constants.xuserarea))
            {
                // Saved names are turned back into this page instance's local names. A name with
                // no matching control fits none of the branches and is skipped.
                Control control = findControl(pageInstance.getLocalName(xuserArea.Attribute(Constants.attrName).Value));
                if (control is DrawPanel)
                {
                    populateDrawingPanel((Panel)control, xuserArea);
                }
                else if (control is CheckBox)
                {
                    ((CheckBox)control).Checked = "true".Equals(xuserArea.Value);
                }
                else if (control is RadioButton)
                {
                    ((RadioButton)control).Checked = "true".Equals(xuserArea.Value);
                }
                else if (control is CustomGalleryBox && xuserArea.Element(Constants.ximages) != null)
                {
                    // The saved pictures replace the empty list that createGalleryControl set for
                    // this page instance, and the button shows their count.
                    List<string> images = xuserArea.Element(Constants.ximages).Elements(Constants.ximage).Select(image => image.Value).ToList();
                    ((ControlTag)control.Tag).UserArea.addedImagesDict[pageInstance.getNS()] = images;
                    ((CustomGalleryBox)control).btn.Text = images.Count + "-attachments";
                }
                else if (control is CustomTextBox)
                {
                    // Only multiline boxes turn the stored escape text back into line breaks.
                    // Single-line boxes keep the text as stored.
                    control.Text = ((TextBox)control).Multiline ? xuserArea.Value.Replace("&#xD;&#xA;", "\r\n") : xuserArea.Value;
                }
            }
            XElement repeatGroup = xpage.Element("repeat_group");
            if (repeatGroup != null)
            {
                foreach (XElement repeatParent in repeatGroup.Elements(Constants.repeat_parent))
                {
                    // Keyed by the same "repeat" + index local name that createRepeatButton and
                    // serialisePage use.
                    repeatParents[pageInstance.getLocalName("repeat" + repeatParent.Attribute("index").Value)] = repeatParent;
                }
            }
        }

        /// <summary>
        /// Rebuilds the panel's HandwritingEntry from stored strokes at the panel's size.
        /// </summary>
        private void populateDrawingPanel(Panel panel, XElement xuserArea)
        {
            // An area saved without strokes gives an empty entry.
            List<XElement> xstrokes = new List<XElement>();
            if (xuserArea.Element(Constants.xstrokes) != null)
            {
                xstrokes.AddRange(xuserArea.Element(Constants.xstrokes).Elements());
            }
            HandwritingEntry handWritingEntry = (HandwritingEntry)panel.Tag;
            // The new entry keeps the old entry's ControlTag and required flag, but takes the
            // panel's current size and name.
            HandwritingEntry newHandwritingEntry = new HandwritingEntry(handWritingEntry.getControlTag(), panel.Name, panel.Size, xstrokes, handWritingEntry.getRequired());
            panel.Tag = newHandwritingEntry;
            // The border stays only while a required area has no strokes.
            panel.BorderStyle = newHandwritingEntry.getRequired() && newHandwritingEntry.getStrokes().Count == 0 ? BorderStyle.FixedSingle : BorderStyle.None;
            panel.Invalidate();
        }

        /// <summary>
        /// Recalculates the formulas that depend on the changed box, in its page instance: plain
        /// formulas are blank while a field they name is empty; time formulas take an empty field
        /// as 0, are worked out for hours and minutes apart, and show a negative result as 0.
        /// </summary>
        private void recalculate(ControlTag tag)
        {
            PageInstance pageInstance = tag.PageInstance;
            // Each plain formula that names the changed box is worked out again in the same page
            // instance.
            foreach (UserArea userArea in tag.UserArea.gettField())
            {
                Control result = findControl(pageInstance.getLocalName(userArea.PageName));
                // Passing null for empty makes the formula null when any field it names is blank.
                // The result box is then cleared instead of computed.
                string formula = substituteFields(userArea.getMFormula(), pageInstance, "", null);
                if (result != null)
                {
                    // For example, "{a}*{b}" with a = 3 and b = 4 becomes "3*4" and shows 12.
                    result.Text = formula == null ? "" : new Expression(formula).calculate().ToString();
                }
            }
            foreach (UserArea userArea in tag.UserArea.getFieldTime())
            {
                // The area's name less its last two characters is the base of its hh and mm pair.
                // For example, an area named xhh gives x.
                string baseName = userArea.PageName.Substring(0, userArea.PageName.Length - 2);
                // The formula comes from the hh area, or from the mm area when the hh formula is
                // empty.
                string formula = formData.getUserArea(baseName + "hh").getMFormula();
                if (formula == "")
                {
                    formula = formData.getUserArea(baseName + "mm").getMFormula();
                }
                foreach (string part in new string[] { "hh", "mm" })
                {
                    Control result = findControl(pageInstance.getLocalName(baseName + part));
                    if (result != null)
                    {
                        // The same formula is worked out once per part, with "_hh" or "_mm" added
                        // to each field it names and blanks taken as 0. For example,
                        // "{end}-{start}" with end_hh = 17 and start_hh = 9 gives 8, while minutes
                        // 5 and 30 give -25, which shows as 0.
                        double value = new MathParser().Parse(substituteFields(formula, pageInstance, "_" + part, "0"), false);
                        result.Text = Convert.ToInt32(value) < 0 ? "0" : value.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Replaces each {name} with the text of the area name + suffix in the page instance. An
        /// empty text becomes empty, or makes the whole result null when empty is null.
        /// </summary>
        private string substituteFields(string formula, PageInstance pageInstance, string suffix, string empty)
        {
            bool blank = false;
            // The lambda sets blank whenever a field it replaces is empty.
            string substituted = FIELD.Replace(formula, match =>
            {
                Control source = findControl(pageInstance.getLocalName(match.Groups[1].Value + suffix));
                // A name with no control counts as empty.
                string text = source == null ? "" : source.Text.Trim();
                blank |= text.Length == 0;
                return text.Length == 0 ? empty : text;
            });
            // For example, "{a}+{b}" with b empty gives null when empty is null, "3+" when it is
            // "", and "3+0" when it is "0".
            return blank && empty == null ? null : substituted;
        }

        private void common_wordTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Only the space key is blocked. Pasted text is not checked.
            e.Handled = ' ' == e.KeyChar;
        }

        // colour backgrounds of required text boxes
        private void common_requiredTextBox_TextChanged(object sender, EventArgs e)
        {
            CustomTextBox textBox = (CustomTextBox)sender;
            textBox.BackColor = textBox.Text.Trim().Length == 0 ? Constants.REQUIRED_BACKGROUND : Constants.REGULAR_BACKGROUND;
        }

        private void common_numericTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // \b is backspace so make sure that is allowed
            e.Handled = !((e.KeyChar >= '0' && e.KeyChar <= '9') || e.KeyChar == '\b');
        }

        private void common_alphanumericTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // In line mode an alphanumeric box also accepts spaces.
            bool mixed = "line".Equals(((ControlTag)((Control)sender).Tag).UserArea.getMMode());
            e.Handled = !(char.IsDigit(e.KeyChar) || e.KeyChar == '\b' || (e.KeyChar >= 'a' && e.KeyChar <= 'z') || (e.KeyChar >= 'A' && e.KeyChar <= 'Z') || (mixed && e.KeyChar == ' '));
        }

        private void common_decimalTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            string text = ((Control)sender).Text;
            // A point is accepted only once and never first. For example, "" refuses '.', "3"
            // accepts it, and "3.1" refuses a second one.
            e.Handled = !((e.KeyChar >= '0' && e.KeyChar <= '9') || e.KeyChar == '\b' || (e.KeyChar == '.' && !text.Contains(".") && text.Length > 0));
        }

        private List<AutoCompleteSearchItem> getLookupValues(ControlTag tag)
        {
            // A copy, so filtering never changes the group's own list.
            return new List<AutoCompleteSearchItem>(tag.UserArea.getLookupData().getGroup().getValue());
        }

        private void common_wordTextBox_KeyUpAutoComplete(object sender, KeyEventArgs evt)
        {
            CustomTextBox textBox = (CustomTextBox)sender;
            ControlTag tag = (ControlTag)textBox.Tag;
            // Tab closes the list. An unconstrained lookup also closes it while the box is empty,
            // whereas a constrained one then lists every value.
            if (evt.KeyCode == Keys.Tab || (!tag.UserArea.getLookupData().getConstrained() && textBox.Text.Length < 1))
            {
                listbox.Visible = false;
                return;
            }
            showLookupList(textBox, createFilteredResults(getLookupValues(tag), formData.getUserAreas(), textBox.Text));
        }

        /// <summary>
        /// A click opens the list only for constrained lookups; an empty box lists every value.
        /// </summary>
        private void common_wordTextBox_MouseClickAutoComplete(object sender, MouseEventArgs e)
        {
            CustomTextBox textBox = (CustomTextBox)sender;
            ControlTag tag = (ControlTag)textBox.Tag;
            if (tag.UserArea.getLookupData().getConstrained())
            {
                showLookupList(textBox, createFilteredResults(getLookupValues(tag), formData.getUserAreas(), textBox.Text));
            }
        }

        /// <summary>
        /// For constrained lookups, leaving the box clears any text that is none of the lookup
        /// values, unless the focus went to the list to choose one.
        /// </summary>
        private void common_wordTextBox_LostFocusAutoComplete(object sender, EventArgs evt)
        {
            CustomTextBox textBox = (CustomTextBox)sender;
            LookupData lookupData = ((ControlTag)textBox.Tag).UserArea.getLookupData();
            // Leaving for the list keeps the typed text, so a value can be picked before the check
            // runs.
            if (lookupData.getConstrained() && !listbox.Focused && !lookupData.getGroup().hasValue(textBox.Text, formData.getUserAreas()))
            {
                textBox.Text = "";
            }
        }

        private void showLookupList(CustomTextBox textBox, List<string> items)
        {
            // The old list is disposed and a new one made, so its click handler fills the box that
            // opened this list and no other.
            listbox.Dispose();
            listbox = new ListBox();
            listbox.Items.AddRange(items.ToArray());
            // An empty result shows no list.
            listbox.Visible = items.Count > 0;
            // The list is at least 150 wide, sits just under the text box's host panel and is
            // added to the page panel.
            listbox.Width = Math.Max(textBox.Parent.Width, 150);
            listbox.Height = 120;
            listbox.Location = new Point(textBox.Parent.Left, textBox.Parent.Bottom);
            listbox.Click += (sender, e) =>
            {
                if (listbox.SelectedItem != null)
                {
                    chooseLookupValue(textBox, listbox.SelectedItem.ToString());
                }
            };
            textBox.Parent.Parent.Controls.Add(listbox);
            listbox.BringToFront();
        }

        /// <summary>
        /// Fills the box with the chosen value and each target area from the target's group at
        /// the chosen value's index, so target groups must line up with the lookup's group.
        /// </summary>
        private void chooseLookupValue(CustomTextBox textBox, string value)
        {
            ControlTag tag = (ControlTag)textBox.Tag;
            IDictionary<string, UserArea> userAreas = formData.getUserAreas();
            LookupData lookupData = tag.UserArea.getLookupData();
            textBox.Text = value;
            // The value is found by its list text. The first match wins, and -1 (not found) leaves
            // the targets unchanged.
            int i = lookupData.getGroup().getValue().FindIndex(item => item.getStringForList(userAreas) == value);
            foreach (LookupTarget target in lookupData.getTargets())
            {
                Control control = findControl(tag.PageInstance.getLocalName(target.getUAName()));
                // A target is filled only when its control exists, it has a group, and that group
                // has an entry at the same index.
                if (control != null && target.getGroup() != null && i >= 0 && i < target.getGroup().getValue().Count)
                {
                    control.Text = target.getGroup().getValue()[i].getStringForList(userAreas);
                }
            }
            listbox.Visible = false;
            // Focus goes back to the box, which was left while the list had focus, so the chosen
            // text stays.
            textBox.Focus();
        }

        /// <summary>
        /// Opens the date panel over the page. An empty box starts on today; otherwise the date is
        /// read from the sibling dd, mm and yy boxes, with the year taken as 2000 + yy.
        /// </summary>
        private void DateClick(object sender, MouseEventArgs evt)
        {
            pickerTextBox = (CustomTextBox)sender;
            DateTime value;
            // The parts are joined with "/" and parsed as d/M/yy. A missing or blank part fails
            // the parse, and the picker then starts on today.
            if (!DateTime.TryParseExact(string.Join("/", getPickerBoxes("dd", "mm", "yy").Select(box => box.Text)), "d/M/yy", null, System.Globalization.DateTimeStyles.None, out value))
            {
                value = DateTime.Today;
            }
            datePicker.Value = value;
            showOverlay(panelDate);
        }

        private void TimeClick(object sender, MouseEventArgs evt)
        {
            pickerTextBox = (CustomTextBox)sender;
            DateTime value;
            // The parts are joined with ":" and parsed as H:m. For example, "9" and "5" give
            // 09:05. A failed parse starts the picker at the current time.
            if (!DateTime.TryParseExact(string.Join(":", getPickerBoxes("hh", "mm").Select(box => box.Text)), "H:m", null, System.Globalization.DateTimeStyles.None, out value))
            {
                value = DateTime.Now;
            }
            timePicker.Value = value;
            showOverlay(panelTimer);
        }

        /// <summary>
        /// The boxes of the picker's date or time: the clicked box's name less its last two
        /// characters, followed by each suffix, in its page instance.
        /// </summary>
        private List<Control> getPickerBoxes(params string[] suffixes)
        {
            ControlTag tag = (ControlTag)pickerTextBox.Tag;
            // The clicked box's area name less its last two characters is the base that each
            // suffix is added to.
            string baseName = tag.UserArea.PageName.Substring(0, tag.UserArea.PageName.Length - 2);
            // A part with no control becomes a detached TextBox. Callers can then read empty text
            // and write to it without checks, and what they write there goes nowhere.
            return suffixes.Select(suffix => findControl(tag.PageInstance.getLocalName(baseName + suffix)) ?? new TextBox()).ToList();
        }

        private void showOverlay(Panel overlay)
        {
            hideOverlays();
            // The picker's page is the page panel, two levels above the box.
            Control page = pickerTextBox.Parent.Parent;
            // The panel is placed under the box's host and pulled left to fit the page. For
            // example, a page 800 wide, a panel 230 wide and a box at left 700 give 570.
            overlay.Location = new Point(Math.Min(pickerTextBox.Parent.Left, page.Width - overlay.Width), pickerTextBox.Parent.Bottom);
            // Adding the panel to this page moves it out of whichever page showed it before.
            page.Controls.Add(overlay);
            overlay.Visible = true;
            overlay.BringToFront();
        }

        private void hideOverlays()
        {
            panelDate.Visible = false;
            panelTimer.Visible = false;
            listbox.Visible = false;
        }

        private void setPickerBoxes(string[] values, params string[] suffixes)
        {
            List<Control> boxes = getPickerBoxes(suffixes);
            for (int i = 0; i < boxes.Count; i++)
            {
                // values and suffixes pair by position, so they must be in the same order.
                boxes[i].Text = values[i];
            }
            hideOverlays();
        }

        private void btnDateDone_Click(object sender, EventArgs e)
        {
            // The picked date is formatted as dd/MM/yy and split into three parts that go to the
            // dd, mm and yy boxes in that order.
            setPickerBoxes(datePicker.Value.ToString("dd/MM/yy").Split('/'), "dd", "mm", "yy");
        }

        private void btnTimeOk_Click(object sender, EventArgs e)
        {
            // The picked time is split as HH:mm into the hh and mm boxes.
            setPickerBoxes(timePicker.Value.ToString("HH:mm").Split(':'), "hh", "mm");
            // Dependent time formulas are recalculated after the picker writes hh and mm.
            recalculate((ControlTag)pickerTextBox.Tag);
        }

        private void DrawingPanelClicked(object sender, MouseEventArgs evt)
        {
            // The dialog edits its own entry; the panel is rebuilt from the strokes it hands back.
            Panel panel = (Panel)sender;
            HandwritingEntry handwritingEntry = (HandwritingEntry)panel.Tag;
            UserArea userArea = handwritingEntry.getControlTag().UserArea;
            // The entry's strokes are wrapped like a saved user area, the form DrawingScreen
            // takes.
            XElement draw = new XElement("draw", new XElement(Constants.xuserarea, new XAttribute(Constants.attrName, userArea.PageName), serialiseStrokes(handwritingEntry)));
            using (DrawingScreen drawingScreen = new DrawingScreen(draw, handwritingEntry.getControlTag(), userArea.Page.getImageFileName(), startupInfo.appdir.FullName, userArea.PageName))
            {
                if (DialogResult.OK.Equals(drawingScreen.ShowDialog(this)))
                {
                    // Only OK rebuilds the panel, from the strokes in the dialog's Tag.
                    populateDrawingPanel(panel, new XElement(Constants.xuserarea, serialiseStrokes((HandwritingEntry)drawingScreen.Tag)));
                }
            }
        }

        private void common_MouseDown(object sender, MouseEventArgs e)
        {
            // Starting a stroke drops everything that could be redone.
            redoDrawing.Clear();
            // A press only starts a stroke when none is active, so the first point goes to the
            // pressed panel.
            if (activePanel == null)
            {
                activePanel = (Panel)sender;
                ((HandwritingEntry)activePanel.Tag).addPoint(e.Location);
            }
            setUndoRedoEnabled();
        }

        private void common_MouseUp(object sender, MouseEventArgs e)
        {
            if (activePanel != null)
            {
                ((HandwritingEntry)activePanel.Tag).stopDrawing(e.Location);
                // Each finished stroke pushes its panel once, which is what undo pops.
                undoDrawing.Push(activePanel);
                // A stroke clears a required area's border.
                activePanel.BorderStyle = BorderStyle.None;
                activePanel.Invalidate();
                activePanel = null;
                setUndoRedoEnabled();
            }
        }

        private void common_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves are taken only on the panel the stroke started on.
            if (activePanel != null && sender == activePanel)
            {
                ((HandwritingEntry)activePanel.Tag).addPoint(e.Location);
                activePanel.Invalidate();
            }
        }

        private void common_Paint(object sender, PaintEventArgs e)
        {
            // Paints the entry's display image at full size from the top left corner.
            e.Graphics.DrawImageUnscaled(((HandwritingEntry)((Panel)sender).Tag).getDisplay(), 0, 0);
        }

        private void drawingUndo()
        {
            if (undoDrawing.Count > 0)
            {
                RedoDrawingInfo item = new RedoDrawingInfo();
                // Pops the panel of the latest stroke and takes that panel's latest stroke off,
                // keeping it for redo.
                item.Panel = undoDrawing.Pop();
                item.Stroke = ((HandwritingEntry)item.Panel.Tag).pop();
                redoDrawing.Push(item);
                item.Panel.Invalidate();
                setUndoRedoEnabled();
            }
        }

        private void drawingRedo()
        {
            if (redoDrawing.Count > 0)
            {
                RedoDrawingInfo item = redoDrawing.Pop();
                ((HandwritingEntry)item.Panel.Tag).push(item.Stroke);
                undoDrawing.Push(item.Panel);
                item.Panel.Invalidate();
                setUndoRedoEnabled();
            }
        }

        private void setUndoRedoEnabled()
        {
            // The buttons are enabled only while their stacks hold something.
            toolStripButton_undo.Enabled = undoDrawing.Count > 0;
            toolStripButton_redo.Enabled = redoDrawing.Count > 0;
        }

        /// <summary>
        /// A gallery keeps its pictures per page instance in its area's addedImagesDict.
        /// </summary>
        private void common_gallery_clicked(object sender, EventArgs e)
        {
            // The sender may be the gallery, its icon or its button. Each of them carries the same
            // tag.
            ControlTag tag = (ControlTag)((Control)sender).Tag;
            List<string> images = tag.UserArea.addedImagesDict[tag.PageInstance.getNS()];
            using (AttachedImageForm attachedImageForm = new AttachedImageForm(images, startupInfo.imagedir))
            {
                if (DialogResult.OK.Equals(attachedImageForm.ShowDialog(this)))
                {
                    // Only OK replaces this page instance's list with the one in the dialog's Tag.
                    images = (List<string>)attachedImageForm.Tag;
                    tag.UserArea.addedImagesDict[tag.PageInstance.getNS()] = images;
                    ((CustomGalleryBox)findControl(tag.PageInstance.getLocalName(tag.UserArea.PageName))).btn.Text = images.Count + "-attachments";
                }
            }
        }

        private void formImages_Click(object sender, EventArgs e)
        {
            using (AttachedImageForm attachedImageForm = new AttachedImageForm(formImages, startupInfo.imagedir))
            {
                if (DialogResult.OK.Equals(attachedImageForm.ShowDialog(this)))
                {
                    // Only OK replaces the form's picture list and its count on the button.
                    formImages = (List<string>)attachedImageForm.Tag;
                    showImageCount();
                }
            }
        }

        private void showImageCount()
        {
            toolStripButton_images.Text = string.Format("Pictures ({0})", formImages.Count);
        }

        private void save_Click(object sender, EventArgs e)
        {
            // A plain save leaves the window open and the completed flag as it was.
            save(false);
        }

        private void complete_Click(object sender, EventArgs e)
        {
            // Completing is refused while any required area is empty. The message names the
            // missing areas, one per line.
            List<string> missing = getMissingRequired();
            if (missing.Count > 0)
            {
                MessageBox.Show(this, "Please fill in the required fields:" + Environment.NewLine + string.Join(Environment.NewLine, missing), "Complete", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // A complete save marks the form completed and then closes the window.
            save(true);
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Frees the graphics made in the constructor and the tooltip.
                fontSizeGraphics.Dispose();
                toolTip1.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the toolbar and the two picker panels and docks the page area under the toolbar.
        /// Previous and Next are clamped to the first and last page. The Clear button of each
        /// picker empties the boxes, and the time picker's Clear also recalculates its formulas.
        /// </summary>
        private void InitializeComponent()
        {
            ToolStrip toolStrip = new ToolStrip();
            toolStrip.Items.Add(new ToolStripButton("Save", null, save_Click));
            toolStrip.Items.Add(new ToolStripButton("Complete", null, complete_Click));
            toolStrip.Items.Add(new ToolStripSeparator());
            toolStrip.Items.Add(new ToolStripButton("< Previous", null, (sender, e) => showPage(Math.Max(pageIndex - 1, 0))));
            toolStrip.Items.Add(pageLabel);
            toolStrip.Items.Add(new ToolStripButton("Next >", null, (sender, e) => showPage(Math.Min(pageIndex + 1, pagePanels.Count - 1))));
            toolStrip.Items.Add(toolStripButton_add_page);
            toolStrip.Items.Add(toolStripButton_remove_page);
            toolStrip.Items.Add(new ToolStripSeparator());
            toolStrip.Items.Add(toolStripButton_undo);
            toolStrip.Items.Add(toolStripButton_redo);
            toolStrip.Items.Add(toolStripButton_images);
            toolStripButton_add_page.Click += (sender, e) => addPage();
            toolStripButton_remove_page.Click += (sender, e) => removePage();
            toolStripButton_undo.Click += (sender, e) => drawingUndo();
            toolStripButton_redo.Click += (sender, e) => drawingRedo();
            toolStripButton_images.Click += formImages_Click;
            setUndoRedoEnabled();

            datePicker.Format = DateTimePickerFormat.Custom;
            datePicker.CustomFormat = "dd/MM/yy";
            createPickerPanel(panelDate, datePicker, btnDateDone_Click, (sender, e) => setPickerBoxes(new string[] { "", "", "" }, "dd", "mm", "yy"));
            timePicker.Format = DateTimePickerFormat.Custom;
            timePicker.CustomFormat = "HH:mm";
            timePicker.ShowUpDown = true;
            createPickerPanel(panelTimer, timePicker, btnTimeOk_Click, (sender, e) =>
            {
                setPickerBoxes(new string[] { "", "" }, "hh", "mm");
                recalculate((ControlTag)pickerTextBox.Tag);
            });

            pagesPanel.Dock = DockStyle.Fill;
            pagesPanel.AutoScroll = true;
            pagesPanel.BackColor = Color.White;
            Controls.Add(pagesPanel);
            toolStrip.LayoutStyle = ToolStripLayoutStyle.Flow;
            Controls.Add(toolStrip);
            ClientSize = new Size(targetWidth + 24, 700);
            StartPosition = FormStartPosition.CenterParent;
        }

        /// <summary>
        /// Lays out a picker above its Done, Clear and Cancel buttons, with the panel hidden.
        /// Cancel only hides it, while Done and Clear run the handlers given.
        /// </summary>
        private static void createPickerPanel(Panel panel, DateTimePicker picker, EventHandler done, EventHandler clear)
        {
            panel.BorderStyle = BorderStyle.FixedSingle;
            panel.BackColor = SystemColors.Control;
            panel.Size = new Size(230, 70);
            panel.Visible = false;
            picker.Location = new Point(5, 5);
            picker.Width = 215;
            Button doneButton = new Button { Text = "Done", Location = new Point(5, 38), Width = 70 };
            Button clearButton = new Button { Text = "Clear", Location = new Point(78, 38), Width = 70 };
            Button cancelButton = new Button { Text = "Cancel", Location = new Point(151, 38), Width = 70 };
            doneButton.Click += done;
            clearButton.Click += clear;
            cancelButton.Click += (sender, e) => panel.Visible = false;
            panel.Controls.AddRange(new Control[] { picker, doneButton, clearButton, cancelButton });
        }
    }
}
