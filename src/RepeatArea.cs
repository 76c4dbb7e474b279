/*
 * Edits the rows of one repeating group from a page: each row is shown as a picture cut from the
 * page image, with input controls laid over it at the children's positions. The constructor loads
 * the page image and works out the header crop and the row crop, either from the group's own box
 * or from the bounding box of its child areas. On load, refresh builds one picture, one set of
 * controls and one delete button per row, registers a copy of each child area in the shared
 * dictionary under a row-numbered name, and then fills the controls from parentElement. Adding a
 * row appends a picture and its controls. Deleting a row serialises the remaining rows to XML,
 * clears the panel and rebuilds everything from that XML. Save serialises all rows into Tag,
 * restores the dictionary entries this form replaced and closes with DialogResult.OK.
 */
using MathParserTK;
using org.mariuszgromada.math.mxparser;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;

namespace DataManager
{
    public class RepeatArea : Form
    {
        /// <summary>
        /// Holds the full page image until the constructor finishes, and after that the crop of a
        /// single row. That crop is the background of every row picture.
        /// </summary>
        private Bitmap croppedBitmap;
        /// <summary>
        /// Crop of the group's own box. It is shown above the rows only when the group is a header.
        /// </summary>
        private Bitmap croppedHeaderBitmap;
        /// <summary>
        /// Pixel padding that is added to drawing panels and taken off the widths of some controls.
        /// </summary>
        int margin = 4;
        private static DateTimePicker dateTimePicker = new DateTimePicker();
        static Timer MyTimer = new Timer();
        private string ControlTimemm;
        /// <summary>
        /// Name prefix of the last date part created with MDefault set, which is its PageName minus
        /// the last three characters. Later date parts whose names are this prefix plus a part
        /// suffix are filled with today's value too, so a part is filled this way only when it is
        /// created after the default one.
        /// </summary>
        private string ControlDate;
        /// <summary>
        /// The single autocomplete dropdown. Every handler disposes the current one before it
        /// builds a new one. The field is static, so it is shared by all open RepeatArea forms.
        /// </summary>
        static ListBox listbox = new ListBox();
        /// <summary>
        /// Captures the number in a mode string such as "char,12". createControl uses that number
        /// as the MaxLength of the text box.
        /// </summary>
        private static readonly Regex MAX_CHAR = new Regex("char,([0-9]+)");
        /// <summary>
        /// Area whose time picker is open; the autocomplete click handler also sets it. The time
        /// OK, clear and ValueChanged handlers work out the hh/mm pair from this area's name.
        /// </summary>
        private UserArea currUserArea;
        /// <summary>
        /// Area whose date picker is open. The date Done, Today and Clear handlers take the
        /// dd/mm/yy base name from it.
        /// </summary>
        private UserArea currUserAreaDate;
        private System.Windows.Forms.ToolTip toolTipGallery = new System.Windows.Forms.ToolTip();
        /// <summary>
        /// Text box most recently made by the notes, alnum, date/time or decimal builders. The
        /// time-formula loops only check that it is not null.
        /// </summary>
        private CustomTextBox globalTextBox = new CustomTextBox();
        /// <summary>
        /// Text box that opened the current dropdown. The selection handler writes the chosen item
        /// into it. It is static, so it is shared across forms.
        /// </summary>
        private static object globalSender;
        /// <summary>
        /// Key into each gallery area's addedImagesDict. Nothing in this class assigns it, so it
        /// keeps its default of 0 for every row.
        /// </summary>
        private int pageIndex;
        /// <summary>
        /// Name-to-area map supplied by the caller and shared with it. This form adds one entry per
        /// row control, and the formula, time and lookup code find sibling boxes through it.
        /// </summary>
        private IDictionary<string, UserArea> dictionary;
        /// <summary>
        /// Picker value before the latest change. dateTimePicker1_ValueChanged compares against it
        /// to spot a one-minute step.
        /// </summary>
        private DateTime refTime;
        private readonly DirectoryInfo imageDir;
        private RepeatGroup repeatGroup;
        /// <summary>
        /// Number of rows currently laid out. The add and delete handlers keep it within the
        /// group's min and max occurs.
        /// </summary>
        private int num_child;
        /// <summary>
        /// Dictionary entries that a row-named copy pushed out. For each name only the first entry
        /// displaced is kept, and RetrieveBackUp writes these back on save.
        /// </summary>
        private IDictionary<string, UserArea> backUpDict;
        /// <summary>
        /// XML of the saved rows, read by populateControlsAndLoadAttachedImages. The delete and
        /// save handlers replace it with a fresh serialisation.
        /// </summary>
        private XElement parentElement;
        /// <summary>
        /// Most recently created row picture. createControl and the wrapper builders place controls
        /// into it and scale by its size, so it must be assigned before that row's controls are
        /// built.
        /// </summary>
        private System.Windows.Forms.PictureBox image;
        private object currSender;
        /// <summary>
        /// Starts very large so that the first child's left and top are always smaller and replace
        /// it when the minimum over the children is taken.
        /// </summary>
        int repeatLeft = 999999;
        int repeatTop = 999999;
        /// <summary>
        /// Right and bottom start at 0 and grow to the maximum child edge.
        /// </summary>
        int repeatRight;
        int repeatBottom;
        /// <summary>
        /// Row size in the group's unscaled page coordinates. Row heights and every control
        /// position are divided by these values.
        /// </summary>
        int repeatWidth;
        int repeatHeight;
        /// <summary>
        /// Height in panel pixels kept above the first row for the header picture. It stays 0 when
        /// the group is not a header.
        /// </summary>
        int headerHeight;
        /// <summary>
        /// Panel of the stroke being drawn between mouse down and mouse up. Null when no stroke is
        /// in progress.
        /// </summary>
        Panel activePanel;
        private System.Windows.Forms.ToolTip toolTip1 = new System.Windows.Forms.ToolTip();
        private System.Windows.Forms.ToolStripButton toolStripButton_undo = new System.Windows.Forms.ToolStripButton();
        private System.Windows.Forms.ToolStripButton toolStripButton_redo = new System.Windows.Forms.ToolStripButton();
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton toolStrip_another_page;
        private string _appdir;
        private string imageFileName;
        /// <summary>
        /// One entry per finished stroke, holding the panel it was drawn on. Undo takes the newest
        /// stroke first, across all panels.
        /// </summary>
        readonly Stack<Panel> undoDrawing = new Stack<Panel>();

        /// <summary>
        /// Strokes removed by undo, each with its panel. Any new stroke clears this stack.
        /// </summary>
        readonly Stack<RedoDrawingInfo> redoDrawing = new Stack<RedoDrawingInfo>();

        /// <summary>
        /// Loads the page image from the PAD folder under _appdir and cuts the header crop and the
        /// row crop out of it. Page coordinates map to image pixels as (coordinate - offset) *
        /// bitmap size / scaled image size. For example, top 300, offsetY 100, a bitmap 2000 high
        /// and scaleImageHeight 1000 give (300 - 100) * 2000 / 1000 = 400. The multiplication comes
        /// before the integer division, so the scale is not truncated to zero.
        /// </summary>
        public RepeatArea(RepeatGroup repeatGroup, UserArea userarea, string imageFileName, string _appdir, int num_child,
                          XElement parentElement, int imageOffsetX, int imageOffsetY, DirectoryInfo imageDir, int scaleImageWidth, int scaleImageHeight, string address, IDictionary<string, UserArea> dict)
        {
            FileInfo imageFile = new FileInfo(_appdir + Path.DirectorySeparatorChar + "PAD" + Path.DirectorySeparatorChar + imageFileName);
            try
            {
                // If this load throws, for example because the file does not exist, the catch
                // below tries the file named address plus ".png" in the same folder. A failure
                // there is not caught.
                croppedBitmap = new Bitmap(imageFile.FullName);
            }
            catch (Exception e)
            {
                imageFile = new FileInfo(_appdir + Path.DirectorySeparatorChar + "PAD" + Path.DirectorySeparatorChar + address + ".png");
                croppedBitmap = new Bitmap(imageFile.FullName);
            }

            this.repeatGroup = repeatGroup;
            this.imageDir = imageDir;
            this._appdir = _appdir;


            this.num_child = num_child;
            this.parentElement = parentElement;
            this.imageFileName = imageFileName;
            dictionary = dict;
            // Collects only entries displaced while this form is open.
            backUpDict = new Dictionary<string, UserArea>();

            InitializeComponent();
            // Removes all of panel1's designer children, panelDate and panelTimer included.
            // DateClick and TimeClick add those panels back when they open.
            if (this.panel1.Controls != null)
            {
                this.panel1.Controls.Clear();
            }
            // Any failure while cropping is caught and skipped, for example a rectangle that falls
            // outside the bitmap. The crop fields are then left as they were when the failure
            // happened.
            try
            {

                // Header crop origin in image pixels, with the offset-and-scale mapping used for
                // the rows below.
                int headerCropTop = (repeatGroup.getTop() - imageOffsetY) * croppedBitmap.Height / scaleImageHeight;
                int headerCropLeft = (repeatGroup.getLeft() - imageOffsetX) * croppedBitmap.Width / scaleImageWidth;

                // The crop width and height are the group's size scaled by the same
                // bitmap-to-scaled-image ratio.
                croppedHeaderBitmap = croppedBitmap.Clone(new Rectangle(headerCropLeft, headerCropTop, repeatGroup.getWidth() * croppedBitmap.Width / scaleImageWidth, repeatGroup.getHeight() * croppedBitmap.Height / scaleImageHeight), System.Drawing.Imaging.PixelFormat.Undefined);
                panel1.BackgroundImageLayout = ImageLayout.Stretch;
                // For a background group the row is the group's own box.
                if (repeatGroup.getIsBackground())
                {
                    repeatLeft = repeatGroup.getLeft();
                    repeatRight = repeatLeft + repeatGroup.getWidth();
                    repeatTop = repeatGroup.getTop();
                    repeatBottom = repeatTop + repeatGroup.getHeight();
                    repeatWidth = repeatGroup.getWidth();
                    repeatHeight = repeatGroup.getHeight();
                }
                else
                {


                    // Otherwise the row is the bounding box of all child areas. For example,
                    // children at (100,50,40x20) and (150,55,30x10) give left 100, top 50, right
                    // 180, bottom 70, so the row is 80 by 20.
                    foreach (RepeatChild repeatChild in repeatGroup.getRepeatChildren())
                    {
                        string childName = repeatChild.getUserArea();
                        UserArea childUserArea;
                        try
                        {
                            childUserArea = dictionary[childName];
                        }
                        catch (Exception e)
                        {
                            // A child that is not in the dictionary is left out of the bounds.
                            continue;
                        }
                        if (repeatLeft > childUserArea.getLeftUnscaled())
                        {
                            repeatLeft = childUserArea.getLeftUnscaled();
                        }
                        if (repeatTop > childUserArea.getTopUnscaled())
                        {
                            repeatTop = childUserArea.getTopUnscaled();
                        }

                        if (repeatBottom < childUserArea.getTopUnscaled() + childUserArea.getHeightUnscaled())
                        {
                            repeatBottom = childUserArea.getTopUnscaled() + childUserArea.getHeightUnscaled();
                        }
                        if (repeatRight < childUserArea.getLeftUnscaled() + childUserArea.getWidthUnscaled())
                        {
                            repeatRight = childUserArea.getLeftUnscaled() + childUserArea.getWidthUnscaled();
                        }
                    }
                    repeatWidth = repeatRight - repeatLeft;
                    repeatHeight = repeatBottom - repeatTop;
                }

                // Header height at panel width keeps the group's aspect ratio. A 724-wide panel
                // and a 500x100 group give 724 * 100 / 500 = 144.
                if (repeatGroup.getIsHeader())
                {
                    headerHeight = panel1.Width * repeatGroup.getHeight() / repeatGroup.getWidth();
                }
                // Row crop origin. It uses the same mapping as the header, but starts from the row
                // bounds.
                int cropImageTop = (repeatTop - imageOffsetY) * croppedBitmap.Height / scaleImageHeight;
                int cropImageLeft = (repeatLeft - imageOffsetX) * croppedBitmap.Width / scaleImageWidth;
                // croppedBitmap is replaced by the row crop, and the full page it was cut from is
                // released. Any later crop must load the full page again.
                Bitmap fullBitmap = croppedBitmap;
                croppedBitmap = croppedBitmap.Clone(new Rectangle(cropImageLeft, cropImageTop, repeatWidth * croppedBitmap.Width / scaleImageWidth, repeatHeight * croppedBitmap.Height / scaleImageHeight), System.Drawing.Imaging.PixelFormat.Undefined);
                fullBitmap.Dispose();

            }
            catch (Exception e)
            {
            }


        }

        private List<AutoCompleteSearchItem> values = new List<AutoCompleteSearchItem>();
        private List<ScrollingPanel> panels = new List<ScrollingPanel>();

        readonly Dictionary<string, string> textBoxValues = new Dictionary<string, string>();

        /// <summary>
        /// Lays out the header, then one picture, set of controls and delete button per row, and
        /// finally loads the saved values. It adds to panel1 without clearing it, so callers that
        /// rebuild clear panel1 first.
        /// </summary>
        private void refresh()
        {


            // A max occurs of 0 means no limit. With max 3 and 3 rows the add button is disabled;
            // with max 0 it stays enabled.
            if ((num_child >= repeatGroup.getMaxOccurs() && repeatGroup.getMaxOccurs() != 0))
                button1.Enabled = false;
            else button1.Enabled = true;
            if (repeatGroup.getIsHeader())
            {
                image = new PictureBox();
                // The width leaves a 50-pixel column on the right for the delete buttons. The
                // height is still derived from the full panel width.
                image.Size = new Size(panel1.Width - 50, panel1.Width * repeatGroup.getHeight() / repeatGroup.getWidth());

                image.Location = new Point(0, 0);
                image.BackgroundImageLayout = ImageLayout.Stretch;
                image.BackgroundImage = croppedHeaderBitmap;
                image.BringToFront();
                panel1.Controls.Add(image);


            }
            // Every row uses the same cropped background, so row i differs only in its controls
            // and its vertical offset.
            for (int i = 0; i < num_child; i++)
            {
                image = new PictureBox();
                image.Size = new Size(panel1.Width - 50, panel1.Width * repeatHeight / repeatWidth);

                // Top of row i is (row height + vertical padding) * i + headerHeight. A 724 panel
                // with a row of 80x20 gives a row height of 181; with padding 10 and no header,
                // row 1 starts at 191.
                image.Location = new Point(0, ((panel1.Width) * repeatHeight / repeatWidth + repeatGroup.getVerticalPadding()) * i + headerHeight);
                image.BackgroundImageLayout = ImageLayout.Stretch;
                image.BackgroundImage = croppedBitmap;
                image.BringToFront();
                panel1.Controls.Add(image);
                // Controls are built right after image is set, because createControl places them
                // into that picture.
                createControlsForPageInstance(repeatGroup, i);
                createDeleteButton(i);
            }
            // Runs last so that every named control exists when findControl looks it up.
            populateControlsAndLoadAttachedImages();

        }
        private void RepeatArea_Load(object sender, EventArgs e)
        {

            refresh();
        }

        /// <summary>
        /// Adds a delete button whose Tag carries the row index that delete_button_clicked reads
        /// back.
        /// </summary>
        private void createDeleteButton(int index)
        {
            Button deleteBtn = new System.Windows.Forms.Button();
            deleteBtn.Name = "delete";
            deleteBtn.Tag = index;
            deleteBtn.BackgroundImageLayout = ImageLayout.Stretch;
            deleteBtn.BackgroundImage = DataManager.Properties.Resources.minus_4_32;
            // Subtracting the current scroll offset places the button at the row's position even
            // when the auto-scrolling panel is scrolled, because child locations are set relative
            // to the visible area.
            int scroll = this.panel1.VerticalScroll.Value;
            deleteBtn.Location = new Point(panel1.Width - 50, (panel1.Width * repeatHeight / repeatWidth + repeatGroup.getVerticalPadding()) * index + headerHeight - scroll);
            // Button size is 50 pixels, capped at the row height. A row 30 pixels high gets a
            // 30x30 button.
            int delBtnSize = 50;
            if (delBtnSize > ((panel1.Width) * repeatHeight / repeatWidth))
            {
                delBtnSize = (panel1.Width) * repeatHeight / repeatWidth;
            }
            deleteBtn.Size = new Size(delBtnSize, delBtnSize);
            deleteBtn.Click += delegate (System.Object sender, EventArgs evt)
            {
                delete_button_clicked(sender, evt);
            };
            panel1.Controls.Add(deleteBtn);
        }

        /// <summary>
        /// Builds the controls of row i. Each child area is copied under a row-specific name, all
        /// copies are registered in the dictionary, and only then is a control created for each
        /// one.
        /// </summary>
        private void createControlsForPageInstance(RepeatGroup repeatGroup, int i)
        {
            // Offset of row i: i times the group's height scaled to the panel width. It is passed
            // through to createControl.
            int scaleOffsetY = 0;
            if (repeatGroup.getIsHeader())
            {
                scaleOffsetY = i * ((panel1.Width * repeatGroup.getHeight()) / repeatGroup.getWidth());
            }
            else
            {
                scaleOffsetY = i * ((panel1.Width * repeatGroup.getHeight()) / repeatGroup.getWidth());
            }

            // The controls are created only once the whole row is in the dictionary, because a
            // time box looks up the other box of its hh/mm pair.
            List<UserArea> rowUserAreas = new List<UserArea>();
            foreach (RepeatChild repeatChild in repeatGroup.getRepeatChildren())
            {
                string childName = repeatChild.getUserArea();
                UserArea childUserArea = null;
                try
                {
                    childUserArea = dictionary[childName];
                }
                catch (Exception e)
                {
                    continue;
                }
                // Row name for the child. For example, child "1-qty" in row index 1 becomes
                // "2-qty".
                string childControlName = getRepeatName(childUserArea, i);
                // The copy takes panel1.Width - 50 as its scaling width and every other setting
                // from the template child.
                UserArea userArea = new UserArea(panel1.Width - 50, childUserArea.getLeftUnscaled(), childUserArea.getTopUnscaled(), childUserArea.getWidthUnscaled(), childUserArea.getHeightUnscaled(), childControlName, childUserArea.getMMode(), childUserArea.getMHWR(), childUserArea.getMRequired(), childUserArea.getTooltip(), childUserArea.getOmit(), childUserArea.MDefault, childUserArea.mEditable, childUserArea.getLookupData(), childUserArea.getMFormula(), childUserArea.MField, childUserArea.getMSource(), childUserArea.getTime(), childUserArea.getMTabOrder(), childUserArea.getMIncrement(), childUserArea.getMRepeatName(), childUserArea.getMDialog(), childUserArea.getMBackground(), childUserArea.getSequence(), childUserArea.MDefaultValue);
                try
                {
                    // Add throws on a duplicate name, which happens whenever rows are rebuilt or
                    // the name already existed.
                    dictionary.Add(childControlName, userArea);
                }
                catch (Exception e)
                {
                    try
                    {
                        // Saves the displaced entry before it is replaced. If the name is already
                        // in backUpDict, that Add throws and is ignored, so the first entry saved
                        // is the one kept.
                        backUpDict.Add(childControlName, dictionary[childControlName]);
                    }
                    catch (Exception e2)
                    {
                    }
                    dictionary.Remove(childControlName);
                    dictionary.Add(childControlName, userArea);
                }
                rowUserAreas.Add(userArea);
            }
            foreach (UserArea userArea in rowUserAreas)
            {
                createControl(repeatGroup, userArea, panel1.Width, i, scaleOffsetY);
            }
        }

        /// <summary>
        /// Chooses the kind of control from the handwriting flag and the field type, puts it into
        /// the current row picture at a scaled position, and gives it a ControlTag, a font and a
        /// tooltip. Areas that are not handwriting-recognised get a drawing panel. A "radiobutton"
        /// field gets no control at all.
        /// </summary>
        private void createControl(RepeatGroup repeatGroup, UserArea userArea, int targetWidth, int i, int scaleOffsetY)
        {
            // Becomes the control's Name, which findControl later uses to locate the control for
            // loading and saving.
            string localName = repeatGroup.getRepeatLocalName(userArea.PageName, i);

            Control control = null;
            if (!userArea.getMHWR())
            {
                ControlTag tag = new ControlTag();
                tag.UserArea = userArea;
                control = createDrawingControl(tag, localName, targetWidth);
            }
            else if ("notes".Equals(userArea.MField))
            {
                control = createNotesControl(userArea, targetWidth);
            }
            else if ("ALNUM".Equals(userArea.MField, StringComparison.OrdinalIgnoreCase))
            {
                control = createAlnumControl(userArea);
            }
            else if ("radiobutton".Equals(userArea.MField))
            {
            }
            else if ("dd".Equals(userArea.MField) || "MM".Equals(userArea.MField) || "yy".Equals(userArea.MField) || "hh".Equals(userArea.MField) || "mm".Equals(userArea.MField))
            {
                control = createDateTimeControl(userArea);
            }
            else if ("checkbox".Equals(userArea.MField))
            {
                control = createCheckBoxControl(userArea);
            }
            else if ("numeric".Equals(userArea.MField))
            {
                control = createNumericControl(userArea);
            }

            else if ("decimal".Equals(userArea.MField))
            {
                control = createDecimalControl(userArea);
            }
            else if ("gallery".Equals(userArea.MField))
            {
                control = createGalleryControl(userArea);
            }
            else
            {
                // Any other field type is rebuilt as a single-line recognised text area without
                // lookup data and shown as a notes box. It is a new object, so from here on
                // userArea is not the instance stored in the dictionary.
                userArea = new UserArea(repeatGroup.getWidth(), userArea.getLeftUnscaled(), userArea.getTopUnscaled(), userArea.getWidthUnscaled(), userArea.getHeightUnscaled(), userArea.PageName, "line", true, userArea.getMRequired(), userArea.getTooltip(), userArea.getOmit(), userArea.MDefault, userArea.mEditable, null, userArea.getMFormula(), userArea.MField, userArea.getMSource(), userArea.getTime(), userArea.getMTabOrder(), userArea.getMIncrement(), userArea.getMRepeatName(), userArea.getMDialog(), userArea.getMBackground(), userArea.getSequence(), userArea.MDefaultValue);
                control = createNotesControl(userArea, targetWidth);

            }

            if (control != null)
            {
                // Tab order comes from the area definition.
                control.TabIndex = userArea.getMTabOrder();
                // hook up autocomplete search handlers
                if (userArea.getLookupData() != null)
                {
                    // Lookup areas get the autocomplete dropdown: it opens on click and while
                    // typing, closes on move, and its value is checked on leave.
                    control.MouseClick += delegate (System.Object sender, MouseEventArgs evt)
                    {
                        common_wordTextBox_MouseClickAutoComplete(sender, evt);
                    };
                    control.KeyUp += delegate (System.Object sender, KeyEventArgs evt)
                    {
                        common_wordTextBox_KeyUpAutoComplete(sender, evt);

                    };
                    control.Move += delegate (System.Object sender, EventArgs evt)
                    {
                        common_wordTextBox_MoveAutoComplete(sender, evt);

                    };
                    control.Leave += delegate (System.Object sender, EventArgs evt)
                    {
                        common_wordTextBox_LostFocusAutoComplete(sender, evt);
                    };
                    control.BringToFront();
                }

                // Areas that other fields' formulas depend on recompute those fields on every key
                // release.
                if (userArea.gettField().Count > 0)
                {
                    control.KeyUp += delegate (System.Object sender, KeyEventArgs evt)
                    {
                        common_wordTextBox_KeyUpFormula(sender, evt);
                    };
                }
                // Same for areas that hh/mm time formulas depend on.
                if (userArea.getFieldTime().Count > 0)
                {
                    control.KeyUp += delegate (System.Object sender, KeyEventArgs evt)
                    {
                        common_wordTextBox_KeyUpFormulaTime(sender, evt);
                    };
                }

                control.Visible = !userArea.getOmit();

                // An exact type comparison, so subclasses of these types fall through to the
                // branch below.
                if (typeof(TextBox).Equals(control.GetType()) || typeof(CustomTextBox).Equals(control.GetType()) || typeof(CustomGalleryBox).Equals(control.GetType()))
                {
                    control.Name = localName;
                    if (control.Tag == null)
                    {
                        ControlTag tag = new ControlTag();
                        tag.UserArea = userArea;
                        tag.repeatIndex = i;
                        control.Tag = tag;
                    }
                    // Matched here but applied after the control is placed.
                    MatchCollection matches = MAX_CHAR.Matches(userArea.getMMode());
                    // Single-line boxes go into a wrapper panel that is sized to the area.
                    // Multi-line boxes are placed directly on the row picture.
                    if ((!"multi".Equals(userArea.getMMode())))

                    {
                        if (control.GetType().FullName.Equals("DataManager.CustomGalleryBox")){
                            createGalleryBoxWrapperAndSetSize((CustomGalleryBox)control, userArea, targetWidth, repeatGroup, scaleOffsetY);
                        }
                        else
                        {
                            createTextBoxWrapperAndSetSize((CustomTextBox)control, userArea, targetWidth, repeatGroup, scaleOffsetY);
                        }
                    }
                    else
                    {
                        // Position relative to the group's top-left corner, scaled by picture size
                        // over group size. With group left 100, width 80, picture 674 wide and
                        // child left 120, left is 20 * 674 / 80 = 168.
                        int controlTop = (int)((userArea.getTopUnscaled() - repeatGroup.getTop()) * (image.Height * 1.0 / repeatGroup.getHeight()));
                        int controlLeft = (int)((userArea.getLeftUnscaled() - repeatGroup.getLeft()) * (image.Width * 1.0 / repeatGroup.getWidth()));
                        control.Location = new Point(controlLeft, controlTop);
                        control.Size = new Size((int)(userArea.getWidthUnscaled() * (image.Width * 1.0 / repeatGroup.getWidth())), (int)(userArea.getHeightUnscaled() * (image.Height * 1.0 / repeatGroup.getHeight())));
                        image.Controls.Add(control);
                    }

                    // Only a single "char,N" match sets MaxLength, and the control is cast to
                    // CustomTextBox to set it.
                    if (matches.Count == 1)
                    {
                        int maxChars = Convert.ToInt32(matches[0].Groups[1].Value);
                        ((CustomTextBox)control).MaxLength = maxChars;
                    }
                    // Multi-line boxes are resized from the scaling width, and their font is one
                    // seventh of the area's scaled height.
                    if ("multi".Equals(userArea.getMMode()))
                    {
                        control.Size = new Size(userArea.getWidth(targetWidth) - (2 * margin), userArea.getHeight(targetWidth));
                        control.Font = new Font("Segoe", (int)(userArea.getHeightUnscaled() * (image.Height * 1.0 / repeatHeight) / 7));
                    }
                    else
                    {
                        // Single-line font is the scaled height divided by 2.5. An unscaled height
                        // of 10 on a 181-pixel picture of a 20-high row gives 10 * 181 / 20 / 2.5
                        // = 36.
                        control.Font = new Font("Segoe", (int)((userArea.getHeightUnscaled() * (image.Height * 1.0 / repeatHeight)) / 2.5));
                    }
                }
                else if (!"radiobutton".Equals(userArea.MField))
                {

                    // Covers check boxes, drawing panels and the other non-text controls. The font
                    // is half the row picture's height.
                    control.Font = new Font("Segoe", image.Height / 2);
                    control.Size = new Size(userArea.getWidth(targetWidth) - (2 * margin), userArea.getHeight(targetWidth));
                    control.Height = userArea.getHeight(targetWidth);
                    control.Name = localName;
                    int controlLeft = (int)((userArea.getLeftUnscaled() - repeatGroup.getLeft()) * (image.Width * 1.0 / repeatGroup.getWidth()));
                    // The top is measured from repeatTop while the left is measured from the
                    // group's left. For a background group these two origins are the same point.
                    int controlTop = (int)((userArea.getTopUnscaled() - repeatTop) * (image.Height * 1.0 / repeatGroup.getHeight()));
                    control.Location = new Point(controlLeft, controlTop);
                    // This last Size replaces the two sizes set above, so this one decides the
                    // control's size.
                    control.Size = new Size((int)(userArea.getWidthUnscaled() * (image.Width * 1.0 / repeatGroup.getWidth())), (int)(userArea.getHeightUnscaled() * (image.Height * 1.0 / repeatGroup.getHeight())));
                    image.Controls.Add(control);
                    // Drawing panels already carry a HandwritingEntry tag, which is kept.
                    if (control.Tag == null)
                    {
                        ControlTag tag = new ControlTag();
                        tag.UserArea = userArea;
                        control.Tag = tag;
                    }
                }

                // Only ControlTag tags are checked, so drawing panels, whose tag is a
                // HandwritingEntry, get no tooltip.
                if (control.Tag != null && typeof(ControlTag).Equals(control.Tag.GetType()))
                {
                    ControlTag controlTag = (ControlTag)control.Tag;

                    if (controlTag.UserArea.getTooltip() != null)
                    {
                        toolTip1.SetToolTip(control, controlTag.UserArea.getTooltip());
                    }
                }
            }
            // The area keeps a reference to its control; it is null for radio buttons. Sibling
            // lookups and formulas reach the box through getControl.
            userArea.setControl(control);

        }

        /// <summary>
        /// Opens the date popup for a date-part box. The picker starts at today when the box is
        /// empty; otherwise it starts at the date read from the sibling boxes. Siblings are found
        /// by replacing the last two characters of the area's name, so "3-visit_dd" uses
        /// "3-visit_yy", "3-visit_mm" and "3-visit_dd".
        /// </summary>
        private void DateClick(object sender, MouseEventArgs evt)
        {
            try
            {
                dateTimePicker2.CustomFormat = "dd/MM/yy";
                ControlTag tag = (ControlTag)((Control)sender).Tag;
                UserArea userArea = tag.UserArea;
                if (((CustomTextBox)sender).Text.Equals(""))
                {
                    dateTimePicker2.Value = DateTime.Now;
                }
                else
                {
                    // The year box holds two digits, so 2000 is added. Empty or non-numeric
                    // sibling text throws, the exception is caught, and the popup is not shown.
                    dateTimePicker2.Value = new DateTime(2000 + Convert.ToInt32(dictionary[userArea.PageName.Substring(0, (userArea.PageName.Length - 2)) + "yy"].getControl().Text), Convert.ToInt32(dictionary[userArea.PageName.Substring(0, (userArea.PageName.Length - 2)) + "mm"].getControl().Text), Convert.ToInt32(dictionary[userArea.PageName.Substring(0, (userArea.PageName.Length - 2)) + "dd"].getControl().Text), 0, 0, 0, 0);

                }
                dateTimePicker2.Format = DateTimePickerFormat.Custom;
                // Closes any open autocomplete list so it cannot overlap the popup.
                listbox.Dispose();
                currUserAreaDate = userArea;
                panelDate.Visible = true;
                int controlTop = userArea.getTop(this.panel1.Width) + margin;
                int controlLeft = userArea.getLeft(this.panel1.Width) + margin;

                if ((controlLeft + panelTimer.Width) > this.panel1.Width)
                {
                    controlLeft = this.panel1.Width - panelTimer.Width;
                }
                if ((controlTop + panelTimer.Height) > this.panel1.Height)
                {
                    controlTop = this.panel1.Height - panelTimer.Height;
                }
                // The popup is centred on the most recently created row picture, not placed at the
                // clicked box.
                panelDate.Location = new Point(image.Width / 2, image.Height / 2);
                // Adds the popup back to panel1, because the constructor and the delete handler
                // clear panel1.
                panel1.Controls.Add(panelDate);
                panelDate.BringToFront();
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// For a constrained lookup, clears the box on leave unless its text exactly matches the
        /// display string of one of the lookup items. Unconstrained lookups keep any text.
        /// </summary>
        private void common_wordTextBox_LostFocusAutoComplete(object sender, EventArgs evt)
        {

            ControlTag tag = (ControlTag)((Control)sender).Tag;
            UserArea userArea = tag.UserArea;
            CustomTextBox txtBox = (CustomTextBox)sender;
            LookupData lookupData = userArea.getLookupData();
            LookupGroup lookupGroup = lookupData.getGroup();
            values = new List<AutoCompleteSearchItem>();
            values.AddRange(lookupGroup.getValue());
            if (lookupData.getConstrained())
            {
                foreach (AutoCompleteSearchItem item in values)
                {
                    if (item.getStringToDisplay(dictionary) == txtBox.Text)
                    {
                        return;
                    }
                }
                txtBox.Text = "";
                txtBox.Invalidate();
            }


        }

        /// <summary>
        /// Opens the time popup for an hh or mm box. The hh/mm pair is found by replacing the last
        /// two characters of the area's name. The picker starts from the box values, from a source
        /// pair, or from the current time rounded down to the minute increment.
        /// </summary>
        private void TimeClick(object sender, MouseEventArgs evt)
        {
            try
            {
                currSender = sender;
                dateTimePicker1.CustomFormat = "HH:mm";
                dateTimePicker1.Format = DateTimePickerFormat.Custom;
                listbox.Dispose();
                CustomTextBox txtBox = (CustomTextBox)sender;

                ControlTag tag = (ControlTag)((Control)sender).Tag;
                UserArea userArea = tag.UserArea;
                // The increment comes from the hh area if it differs from 1, otherwise from the mm
                // area.
                int minuteIncrement = 1;
                bool minutehourSource = false;
                currUserArea = userArea;
                panelTimer.Visible = true;
                int controlTop = userArea.getTop(this.panel1.Width) + margin;
                int controlLeft = userArea.getLeft(this.panel1.Width) + margin;
                String pageName = userArea.PageName;
                UserArea hhU = dictionary[pageName.Substring(0, (pageName.Length - 2)) + "hh"];
                UserArea mmU = dictionary[pageName.Substring(0, (pageName.Length - 2)) + "mm"];
                if (hhU.getMIncrement() != 1)
                {
                    minuteIncrement = hhU.getMIncrement();
                }
                else if (mmU.getMIncrement() != 1)
                {
                    minuteIncrement = mmU.getMIncrement();
                }
                // A source on either half of the pair means an empty box starts from the time in
                // the source pair's boxes.
                if (hhU.getMSource() != null || mmU.getMSource() != null)
                {
                    minutehourSource = true;
                }
                if (txtBox.Text.Equals(""))
                {

                    if (minutehourSource)
                    {
                        try
                        {
                            // Reads the source pair's boxes named MSource + "_hh" and "_mm" onto a
                            // fixed calendar day; only the hour and minute matter to the HH:mm
                            // picker.
                            dateTimePicker1.Value = new DateTime(2013, 08, 06, Convert.ToInt32(dictionary[userArea.getMSource() + "_hh"].getControl().Text), Convert.ToInt32(dictionary[userArea.getMSource() + "_mm"].getControl().Text), 0, 0);
                        }
                        catch
                        {
                            // If the source boxes are missing or not numeric, the picker falls
                            // back to the current time rounded down. For 10:47 with increment 15,
                            // the remainder is 2 and the picker shows 10:45.
                            DateTime currentTime = DateTime.Now;
                            // Skips the rounding for a zero increment so that the modulo cannot
                            // divide by zero.
                            if (minuteIncrement != 0)
                            {
                                int remainder = currentTime.Minute % minuteIncrement;
                                currentTime = currentTime.AddMinutes(-1 * remainder);
                            }
                            dateTimePicker1.Value = currentTime;
                        }
                    }
                    else if (txtBox.Text.Equals(""))
                    {
                        // With no source, an empty box starts at the current time rounded down to
                        // the increment.
                        DateTime currentTime = DateTime.Now;
                        if (minuteIncrement != 0)
                        {
                            int remainder = currentTime.Minute % minuteIncrement;
                            currentTime = currentTime.AddMinutes(-1 * remainder);
                        }
                        dateTimePicker1.Value = currentTime;
                    }
                    else
                    {
                        dateTimePicker1.Value = new DateTime(2013, 08, 06, Convert.ToInt32(dictionary[userArea.PageName.Substring(0, (userArea.PageName.Length - 2)) + "hh"].getControl().Text), Convert.ToInt32(dictionary[userArea.PageName.Substring(0, (userArea.PageName.Length - 2)) + "mm"].getControl().Text), 0, 0);
                    }
                }
                else
                {
                    // A box that already has text starts from both boxes of its pair. If either
                    // holds non-numeric text, the exception is caught and the popup stays hidden.
                    dateTimePicker1.Value = new DateTime(2013, 08, 06, Convert.ToInt32(dictionary[userArea.PageName.Substring(0, (userArea.PageName.Length - 2)) + "hh"].getControl().Text), Convert.ToInt32(dictionary[userArea.PageName.Substring(0, (userArea.PageName.Length - 2)) + "mm"].getControl().Text), 0, 0);
                }
                if ((controlLeft + panelTimer.Width) > this.panel1.Width)
                {
                    controlLeft = this.panel1.Width - panelTimer.Width;
                }
                if ((controlTop + panelTimer.Height) > this.panel1.Height)
                {
                    controlTop = this.panel1.Height - panelTimer.Height - 40;
                }

                // Baseline for dateTimePicker1_ValueChanged, so that the first arrow step is
                // measured from the value shown on open.
                refTime = dateTimePicker1.Value;
                panelTimer.Location = new Point(image.Width / 2, image.Height / 2);
                // Adds the popup back to panel1 after the clears done by the constructor and
                // delete.
                panel1.Controls.Add(panelTimer);
                panelTimer.BringToFront();
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Any move of the box closes the dropdown, which was placed at the box's old position.
        /// </summary>
        private void common_wordTextBox_MoveAutoComplete(object sender, EventArgs evt)
        {
            listbox.Dispose();
        }


        /// <summary>
        /// Creates a drawing panel. Its Tag is a HandwritingEntry sized to the scaled area plus the
        /// margin, not a ControlTag. Dialog areas are drawn in a separate DrawingScreen opened on
        /// click; other areas take strokes directly with the mouse.
        /// </summary>
        private Control createDrawingControl(ControlTag controlTag, string controlName, int targetWidth)
        {
            Control control = new DrawPanel();
            Size unscaledSize = new Size(controlTag.UserArea.getWidthUnscaled(), controlTag.UserArea.getHeightUnscaled());
            Size scaledSize = new Size(controlTag.UserArea.getWidth(targetWidth) + margin, controlTag.UserArea.getHeight(targetWidth) + margin);
            HandwritingEntry h = new HandwritingEntry(controlTag, controlName, scaledSize, controlTag.UserArea.getMRequired());
            control.Tag = h;
            control.AllowDrop = true;
            if (controlTag.UserArea.getMDialog())
            {
                registerDrawingPanelEvents(control);
                control.MouseClick += delegate (System.Object sender, MouseEventArgs evt)
                {
                    DrawingPanelClicked(sender, evt);
                };

            }
            else
            {
                registerAllDrawingPanelEvents(control);
            }
            return control;
        }

        /// <summary>
        /// Builds one radio button inside a transparent panel per user-area group. The group panel
        /// is reused if the picture already has one with that name. The button's position is
        /// relative to the group, and a required group colours its buttons.
        /// </summary>
        private Control createRadioButtonControl(UserArea userArea, PageInstance pageInstance, int globaloffsetY, int targetWidth)
        {

            string localName = pageInstance.getLocalName(userArea.PageName);
            Panel parent;
            string parentName = pageInstance.getLocalName(userArea.Key);
            UserAreaGroup userAreaGroup = pageInstance.getPage().getUserAreaGroups()[userArea.Key];
            // Buttons of the same group share one parent, which is what makes them mutually
            // exclusive.
            if (image.Controls.ContainsKey(parentName))
            {
                parent = (Panel)image.Controls[parentName];
            }
            else
            {
                parent = new TransparentPanel();
                parent.BackColor = Color.Transparent;
                parent.Name = parentName;
                parent.Left = userAreaGroup.getLeft(targetWidth) - pageInstance.getPage().getOffsetX(targetWidth);
                parent.Top = userAreaGroup.getTop(targetWidth) - pageInstance.getPage().getOffsetY(targetWidth) + globaloffsetY;
                parent.Height = userAreaGroup.getHeight(targetWidth);
                parent.Width = userAreaGroup.getWidth(targetWidth);
                image.Controls.Add(parent);
                ControlTag parentTag = new ControlTag();
                parentTag.PageInstance = pageInstance;
                parentTag.UserAreaGroup = userAreaGroup;
                parent.Tag = parentTag;
            }


            RadioButton control = new RadioButton();
            control.CheckAlign = ContentAlignment.MiddleCenter;
            if (userAreaGroup.getRequired())
            {
                control.BackColor = Constants.REQUIRED_BACKGROUND;
            }
            control.Size = new Size(userArea.getWidth(targetWidth), userArea.getHeight(targetWidth));
            control.Name = localName;
            ControlTag controlTag = new ControlTag();
            controlTag.PageInstance = pageInstance;
            controlTag.UserArea = userArea;
            control.Tag = controlTag;
            int controlTop = userArea.getTop(targetWidth) - userAreaGroup.getTop(targetWidth);
            int controlLeft = userArea.getLeft(targetWidth) - userAreaGroup.getLeft(targetWidth);
            control.Location = new Point(controlLeft, controlTop);
            parent.Controls.Add(control);
            return control;
        }

        /// <summary>
        /// Builds a text box for notes fields and for unrecognised field types. "multi" mode gives
        /// a scrolling multi-line box, "word" mode blocks spaces, and required areas get the colour
        /// handlers and background. The box is also stored in globalTextBox.
        /// </summary>
        private Control createNotesControl(UserArea userArea, int targetWidth)
        {
            globalTextBox = new CustomTextBox();

            if ("multi".Equals(userArea.getMMode()))
            {
                globalTextBox.Multiline = true;
                globalTextBox.ScrollBars = ScrollBars.Vertical;
            }
            else if ("word".Equals(userArea.getMMode()))
            {
                globalTextBox.KeyPress += delegate (System.Object sender, KeyPressEventArgs evt)
                {
                    common_wordTextBox_KeyPress(sender, evt);
                };
            }
            if (userArea.getMRequired())
            {
                globalTextBox.KeyPress += delegate (System.Object sender, KeyPressEventArgs evt)
                {
                    common_requiredTextBox_KeyPress(sender, evt);
                };

                globalTextBox.TextChanged += delegate (System.Object sender, EventArgs evt)
                {
                    common_requiredTextBox_TextChanged(sender, evt);
                };
                globalTextBox.BackColor = Constants.REQUIRED_BACKGROUND;

            }
            // A provisional size; createControl sets the final size once it has placed the box.
            globalTextBox.Size = new System.Drawing.Size(userArea.getWidth(targetWidth), userArea.getHeight(targetWidth));

            return globalTextBox;
        }

        /// <summary>
        /// Builds a text box that accepts only letters, digits, backspace and, in "line" mode,
        /// space. Required areas also get the colour handlers.
        /// </summary>
        private Control createAlnumControl(UserArea userArea)
        {
            globalTextBox = new CustomTextBox();
            if ("multi".Equals(userArea.getMMode()))
            {
                globalTextBox.Multiline = true;
            }
            if (userArea.getMRequired())
            {
                globalTextBox.KeyPress += delegate (System.Object sender, KeyPressEventArgs evt)
                {
                    common_requiredTextBox_KeyPress(sender, evt);
                };

                globalTextBox.TextChanged += delegate (System.Object sender, EventArgs evt)
                {
                    common_requiredTextBox_TextChanged(sender, evt);
                };
                globalTextBox.BackColor = Constants.REQUIRED_BACKGROUND;

            }

            // Added after the required handlers, so those run first on each key press, even for a
            // key this filter then rejects.
            globalTextBox.KeyPress += delegate (System.Object sender, KeyPressEventArgs evt)
                {
                    common_alphanumericTextBox_KeyPress(sender, evt);
                };
            return globalTextBox;
        }

        /// <summary>
        /// Builds a digit-only text box for a date or time part. It fills in a default value, opens
        /// the date or time popup on click, and follows the area's editable flag.
        /// </summary>
        private Control createDateTimeControl(UserArea userArea)
        {
            globalTextBox = new CustomTextBox();
            if (userArea.getMRequired())
            {

                globalTextBox.TextChanged += delegate (System.Object sender, EventArgs evt)
                {
                    common_requiredTextBox_TextChanged(sender, evt);
                };
                globalTextBox.BackColor = Constants.REQUIRED_BACKGROUND;

            }

            // For default areas a date part gets today's day, month or two-digit year, and records
            // ControlDate so that later sibling parts are filled as well.
            if (userArea.MDefault)
            {
                if (userArea.MField == "dd" || userArea.MField == "MM" || userArea.MField == "yy")
                {
                    String pageName = userArea.PageName;
                    ControlDate = pageName.Substring(0, pageName.Length - 3);
                    if (userArea.MField == "dd")
                    {
                        globalTextBox.Text = DateTime.Now.Day.ToString();

                    }
                    if (userArea.MField == "MM")
                    {
                        globalTextBox.Text = DateTime.Now.Month.ToString();

                    }
                    if (userArea.MField == "yy")
                    {
                        globalTextBox.Text = DateTime.Now.ToString("yy");

                    }
                }


                if (userArea.MField == "hh" || userArea.MField == "mm")
                {
                    if (userArea.MField == "hh")
                    {
                        ControlTimemm = userArea.PageName;
                        ControlTimemm = ControlTimemm.Substring(0, ControlTimemm.Length - 3);
                        // Parses the 12-hour short time. Example: "3:45 PM" gives "3", and PM
                        // adds 12 to make 15.
                        string currTime = DateTime.Now.ToString("h:mm tt", System.Globalization.CultureInfo.InvariantCulture);
                        String getTail2 = currTime.Substring(currTime.Length - 2, 2);
                        // Cuts the minutes, colon, space and AM/PM off "h:mm tt", which leaves
                        // only the hour digits.
                        currTime = currTime.Substring(0, currTime.Length - 6);
                        if (getTail2 == "PM")
                        {
                            currTime = (Convert.ToInt32(currTime) + 12).ToString();
                        }
                        globalTextBox.Text = currTime;
                    }
                    // From "3:45 PM", removing the last three characters gives "3:45" and the last
                    // two of that give "45".
                    if (userArea.MField == "mm")
                    {
                        string curr_time = DateTime.Now.ToString("h:mm tt", System.Globalization.CultureInfo.InvariantCulture);
                        curr_time = curr_time.Substring(0, curr_time.Length - 3);
                        curr_time = curr_time.Substring(curr_time.Length - 2, 2);

                        globalTextBox.Text = curr_time;
                    }
                }

            }
            else
            {
                // A non-default part is filled when its name is the last recorded default prefix
                // plus "_yy", "_mm", "_dd" or "_yyyy". ControlDate persists across rows, so a part
                // in a later row can match an earlier row's prefix only if the names line up.
                if ((ControlDate + "_yy") == userArea.PageName)
                {
                    globalTextBox.Text = DateTime.Now.ToString("yy");

                }
                if ((ControlDate + "_mm") == userArea.PageName)
                {
                    globalTextBox.Text = DateTime.Now.Month.ToString();

                }
                if ((ControlDate + "_dd") == userArea.PageName)
                {
                    globalTextBox.Text = DateTime.Now.Day.ToString();

                }
                if ((ControlDate + "_yyyy") == userArea.PageName)
                {
                    globalTextBox.Text = DateTime.Now.ToString("yy");
                }
            }
            // Both halves of the pair must already be in the dictionary.
            // createControlsForPageInstance registers the whole row before it creates any control,
            // which is what makes this lookup possible.
            if (userArea.MField == "hh" || userArea.MField == "mm")
            {
                String pageName = userArea.PageName;
                UserArea hhU = dictionary[pageName.Substring(0, (pageName.Length - 2)) + "hh"];
                UserArea mmU = dictionary[pageName.Substring(0, (pageName.Length - 2)) + "mm"];
                // When either half is default, the current 24-hour time replaces any text set
                // above, padded to two digits. At 9:05 the boxes get "09" and "05".
                if (hhU.MDefault || mmU.MDefault)
                {
                    if (userArea.MField == "hh")
                    {
                        ControlTimemm = userArea.PageName;
                        ControlTimemm = ControlTimemm.Substring(0, ControlTimemm.Length - 3);

                        if (DateTime.Now.Hour < 10)
                        {
                            globalTextBox.Text = "0" + DateTime.Now.Hour.ToString();
                        }
                        else
                        {
                            globalTextBox.Text = DateTime.Now.Hour.ToString();
                        }
                    }
                    if (userArea.MField == "mm")
                    {
                        int mms = DateTime.Now.Minute;

                        if (mms < 10)
                        {
                            globalTextBox.Text = "0" + mms.ToString();
                        }
                        else
                        {
                            globalTextBox.Text = mms.ToString();
                        }
                    }
                }

                globalTextBox.Invalidate();

            }


            // Non-editable areas still get their default text but cannot be typed into or clicked.
            globalTextBox.Enabled = userArea.mEditable;

            // Only digits and backspace reach the box.
            globalTextBox.KeyPress += delegate (System.Object sender, KeyPressEventArgs evt)
                {
                    common_numericTextBox_KeyPress(sender, evt);
                };
            // A click opens the time picker for hh and mm, the date picker for the date parts.
            if (userArea.MField == "hh" || userArea.MField == "mm")
                globalTextBox.MouseClick += TimeClick;
            else
                globalTextBox.MouseClick += DateClick;
            return globalTextBox;
        }

        /// <summary>
        /// A check box is transparent unless required, in which case it gets the required colour.
        /// createControl places it and sets its tag.
        /// </summary>
        private Control createCheckBoxControl(UserArea userArea)
        {
            CheckBox control = new CheckBox();
            control.CheckAlign = ContentAlignment.MiddleCenter;
            if (userArea.getMRequired())
            {
                control.BackColor = Constants.REQUIRED_BACKGROUND;
            }
            else
            {
                control.BackColor = Color.Transparent;
            }
            return control;
        }

        /// <summary>
        /// Digit-only box. Required areas get the colour on text change only, with no required
        /// key-press handler, and this builder does not set globalTextBox.
        /// </summary>
        private Control createNumericControl(UserArea userArea)
        {

            CustomTextBox numericTextBox = new CustomTextBox();
            numericTextBox.KeyPress += delegate (System.Object sender, KeyPressEventArgs evt)
                {
                    common_numericTextBox_KeyPress(sender, evt);
                };
            if (userArea.getMRequired())
            {
                numericTextBox.TextChanged += delegate (System.Object sender, EventArgs evt)
                {
                    common_requiredTextBox_TextChanged(sender, evt);

                };
                numericTextBox.BackColor = Constants.REQUIRED_BACKGROUND;
            }
            return numericTextBox;

        }

        /// <summary>
        /// Decimal box. Its key filter also runs the required key handler for accepted keys when
        /// the area is required.
        /// </summary>
        private Control createDecimalControl(UserArea userArea)
        {
            globalTextBox = new CustomTextBox();
            globalTextBox.KeyPress += common_decimalTextBox_KeyPress;
            if (userArea.getMRequired())
            {
                globalTextBox.TextChanged += common_requiredTextBox_TextChanged;
                globalTextBox.BackColor = Constants.REQUIRED_BACKGROUND;
            }
            return globalTextBox;
        }
        /// <summary>
        /// Builds an attachment box: an icon picture and a count button inside a CustomGalleryBox.
        /// All three route clicks to common_gallery_clicked, and the picture and button share the
        /// area's ControlTag so that the handler can find the area.
        /// </summary>
        private Control createGalleryControl(UserArea userArea)
        {
            CustomGalleryBox galleryTextBox = new CustomGalleryBox();
            galleryTextBox.img.BackgroundImageLayout = ImageLayout.Center;
            galleryTextBox.img.BackgroundImage = DataManager.Properties.Resources.icon_2861;
            galleryTextBox.img.Location = new Point(0, 0);
            galleryTextBox.img.BringToFront();
            ControlTag tag = new ControlTag();
            tag.UserArea = userArea;
            galleryTextBox.img.Tag = tag;
            galleryTextBox.btn.Tag = tag;
            galleryTextBox.Controls.Add(galleryTextBox.btn);
            galleryTextBox.Controls.Add(galleryTextBox.img);
            galleryTextBox.Click += delegate (System.Object sender, EventArgs evt)
            {
                common_gallery_clicked(sender, evt);
            };

            galleryTextBox.img.Click += delegate (System.Object sender, EventArgs evt)
            {
                common_gallery_clicked(sender, evt);
            };

            galleryTextBox.btn.Click += delegate (System.Object sender, EventArgs evt)
            {
                common_gallery_clicked(sender, evt);
            };

            galleryTextBox.BackColor = Constants.REQUIRED_BACKGROUND;
            galleryTextBox.img.BackgroundImageLayout = ImageLayout.Stretch;
            galleryTextBox.img.BackgroundImage = DataManager.Properties.Resources.icon_286;
            // The tooltip is set only when the area has no image list yet. The button always
            // starts at zero, and loading or the dialog updates it.
            if (userArea.addedImagesDict == null)
            {

                this.toolTipGallery.SetToolTip(galleryTextBox.img, "0 attachments");
                this.toolTipGallery.SetToolTip(galleryTextBox.btn, "0 attachments");
                
            }
            galleryTextBox.btn.Text = "0-attachments";
            galleryTextBox.Invalidate();
            return galleryTextBox;
        }


        /// <summary>
        /// Puts a single-line text box inside a transparent DrawPanel that carries the area's
        /// ControlTag. The box fills the panel, and the panel is placed on the row picture at the
        /// area's position relative to the row bounds.
        /// </summary>
        private void createTextBoxWrapperAndSetSize(CustomTextBox textbox, UserArea userArea, int targetWidth, RepeatGroup repeatGroup, int scaleOffsetY)
        {
            DrawPanel parent = new DrawPanel();
            ControlTag controlTag = new ControlTag();
            controlTag.UserArea = userArea;
            parent.Tag = controlTag;
            parent.BackColor = Color.Transparent;
            int controlTop = userArea.getTopUnscaled();
            int controlLeft = userArea.getLeftUnscaled();
            textbox.Location = new Point(0, 0);
            // Size is the unscaled size times picture over row size. A width of 40 on a 674-wide
            // picture of an 80-wide row gives 337.
            textbox.Size = new Size((int)(userArea.getWidthUnscaled() * ((float)image.Width / (float)repeatWidth)), (int)(userArea.getHeightUnscaled() * ((float)image.Height / (float)repeatHeight)));
            parent.Controls.Add(textbox);

            parent.Click += delegate (System.Object sender, EventArgs evt)
            {
                common_textbox_panel_Click(sender, evt);
            };
            // Position relative to repeatTop and repeatLeft. For example, left 120 with repeatLeft
            // 100, on a 674 picture over an 80-wide row, gives 20 * 8.425 = 168.
            controlTop = (int)((userArea.getTopUnscaled() - repeatTop) * (image.Height * 1.0 / repeatHeight));
            controlLeft = (int)((userArea.getLeftUnscaled() - repeatLeft) * (image.Width * 1.0 / repeatWidth));
            parent.Location = new Point(controlLeft, controlTop);
            parent.Size = new Size((int)(userArea.getWidthUnscaled() * ((float)image.Width / (float)repeatWidth)), (int)(userArea.getHeightUnscaled() * ((float)image.Height / (float)repeatHeight)));
            parent.BringToFront();
            this.image.Controls.Add(parent);


        }

        /// <summary>
        /// Puts the attachment box inside a second CustomGalleryBox that carries the area's
        /// ControlTag, lays the icon and count button side by side, and places the wrapper on the
        /// row picture.
        /// </summary>
        private void createGalleryBoxWrapperAndSetSize(CustomGalleryBox gallery, UserArea userArea, int targetWidth, RepeatGroup repeatGroup, int scaleOffsetY)
        {
            CustomGalleryBox parent = new CustomGalleryBox();
            ControlTag controlTag = new ControlTag();
            controlTag.UserArea = userArea;
            parent.Tag = controlTag;
            parent.BackColor = Color.Transparent;

            parent.TabIndex = gallery.TabIndex;
            int controlTop = userArea.getTopUnscaled();
            int controlLeft = userArea.getLeftUnscaled();
            gallery.Location = new Point(0, 0);
            gallery.Size = new Size(userArea.getWidth(targetWidth), userArea.getHeight(targetWidth));
            gallery.BackColor = Color.Transparent;
            gallery.img.Location = new Point(0, 0);
            // The icon width keeps the icon image's aspect ratio at the box height. A 32x32 icon
            // in a 20-high box is 20 wide, and the button takes the remaining width.
            gallery.img.Size = new Size((gallery.img.BackgroundImage.Width * gallery.Height) / gallery.img.BackgroundImage.Height, gallery.Height);
            gallery.btn.Location = new Point(gallery.img.Width, 0);
            gallery.btn.Size = new Size(gallery.Width - gallery.img.Width, gallery.Height);
            gallery.btn.Font = new Font("Segoe", (int)(userArea.getHeight(targetWidth) / 3.5));
            gallery.btn.Name = "b";
            gallery.img.Name = "i";
            parent.Controls.Add(gallery);

            parent.Click += delegate (System.Object sender, EventArgs evt)
            {
                common_textbox_panel_Click(sender, evt);
            };
            // The top is measured from repeatTop and the left from the group's left, both scaled
            // by the group's size.
            controlTop = (int)((userArea.getTopUnscaled() - repeatTop) * (image.Height * 1.0 / repeatGroup.getHeight()));
            controlLeft = (int)((userArea.getLeftUnscaled() - repeatGroup.getLeft()) * (image.Width * 1.0 / repeatGroup.getWidth()));
            parent.Location = new Point(controlLeft, controlTop);
            parent.Size = new Size((int)(userArea.getWidthUnscaled() * (image.Width * 1.0 / repeatGroup.getWidth())), (int)(userArea.getHeightUnscaled() * (image.Height * 1.0 / repeatGroup.getHeight())));
            parent.BringToFront();
            this.image.Controls.Add(parent);


        }


        /// <summary>
        /// Recomputes the hh and mm boxes of every time field that depends on the released box.
        /// Each {name} in the pair's formula is replaced first with the value of name + "_hh" to
        /// set the hour box, then with the value of name + "_mm" to set the minute box. An empty
        /// source counts as 0, and a negative result is shown as "0". For example, "{start}+1" with
        /// start_hh "8" evaluates to 9.
        /// </summary>
        private void common_wordTextBox_KeyUpFormulaTime(object sender, KeyEventArgs evt)
        {
            CustomTextBox sourceHourTextBox = (CustomTextBox)sender;
            CustomTextBox sourceMinuteTextBox = (CustomTextBox)sender;
            ControlTag tag = (ControlTag)((Control)sender).Tag;
            UserArea clickedUserArea = tag.UserArea;
            UserArea minUserArea = tag.UserArea;
            UserArea hourUserArea = tag.UserArea;
            foreach (UserArea userArea in clickedUserArea.getFieldTime())
            {
                String baseName = userArea.PageName.Substring(0, (userArea.PageName.Length - 2));
                minUserArea = dictionary[baseName + "mm"];
                hourUserArea = dictionary[baseName + "hh"];
                // The formula is taken from the hh area, or from the mm area when the hh formula
                // is empty.
                String mFormula = hourUserArea.getMFormula();
                if (mFormula == "")
                {
                    mFormula = minUserArea.getMFormula();
                }
                String formulaTail = "";
                int index2 = 0;
                do
                {
                    int index1 = mFormula.IndexOf("{");
                    index2 = mFormula.IndexOf("}");
                    // With no braces left both indexes are -1, which ends the substitution.
                    if (index1 == index2)
                    {
                        break;
                    }

                    if (globalTextBox != null)
                    {
                        String field = mFormula.Substring(index1 + 1, (index2 - index1 - 1)) + "_hh";
                        sourceHourTextBox = (CustomTextBox)(dictionary[field].getControl());
                        formulaTail = mFormula;
                        if (sourceHourTextBox.Text == "")
                        {
                            mFormula = formulaTail.Substring(0, index1) + "0" + formulaTail.Substring(index2 + 1, (formulaTail.Length - index2 - 1));
                        }
                        else
                        {
                            mFormula = formulaTail.Substring(0, index1) + sourceHourTextBox.Text + formulaTail.Substring(index2 + 1, (formulaTail.Length - index2 - 1));
                        }
                    }
                } while ((index2 != mFormula.Length));
                CustomTextBox hourUserTextBox = (CustomTextBox)hourUserArea.getControl();
                CustomTextBox minUserTextBox = (CustomTextBox)minUserArea.getControl();
                MathParser mp = new MathParser();
                bool useRadian = false;
                if (mFormula != "")
                {
                    // The substituted text is evaluated by MathParser with angles in degrees. Text
                    // it cannot parse throws out of this handler.
                    double result = mp.Parse(mFormula, useRadian);
                    if (Convert.ToInt32(result) < 0)
                    {
                        hourUserTextBox.Text = "0";
                    }
                    else
                    {
                        hourUserTextBox.Text = result.ToString();
                    }
                }
                else
                {
                    hourUserTextBox.Text = "";
                }
                hourUserTextBox.Invalidate();
            }
            // The second pass repeats the substitution with "_mm" sources and writes the minute
            // box.
            foreach (UserArea userArea in clickedUserArea.getFieldTime())
            {
                String baseName = userArea.PageName.Substring(0, (userArea.PageName.Length - 2));
                minUserArea = dictionary[baseName + "mm"];
                hourUserArea = dictionary[baseName + "hh"];
                String mFormula = hourUserArea.getMFormula();
                if (mFormula == "")
                {
                    mFormula = minUserArea.getMFormula();
                }
                String formulaTail = "";
                int index2 = 0;
                do
                {
                    int index1 = mFormula.IndexOf("{");
                    index2 = mFormula.IndexOf("}");
                    if (index1 == index2)
                    {
                        break;
                    }

                    if (globalTextBox != null)
                    {
                        String field = mFormula.Substring(index1 + 1, (index2 - index1 - 1)) + "_mm";
                        sourceMinuteTextBox = (CustomTextBox)(dictionary[field].getControl());
                        formulaTail = mFormula;
                        if (sourceMinuteTextBox.Text == "")
                        {
                            mFormula = formulaTail.Substring(0, index1) + "0" + formulaTail.Substring(index2 + 1, (formulaTail.Length - index2 - 1));
                        }
                        else
                        {
                            mFormula = formulaTail.Substring(0, index1) + sourceMinuteTextBox.Text + formulaTail.Substring(index2 + 1, (formulaTail.Length - index2 - 1));
                        }
                    }
                } while ((index2 != mFormula.Length));
                CustomTextBox hourUserTextBox = (CustomTextBox)hourUserArea.getControl();
                CustomTextBox minUserTextBox = (CustomTextBox)minUserArea.getControl();
                MathParser mp = new MathParser();
                bool useRadian = false;
                if (mFormula != "")
                {
                    double result = mp.Parse(mFormula, useRadian);
                    if (Convert.ToInt32(result) < 0)
                    {
                        minUserTextBox.Text = "0";
                    }
                    else
                    {
                        minUserTextBox.Text = result.ToString();
                    }
                }
                else
                {
                    minUserTextBox.Text = "";
                }
                minUserTextBox.Invalidate();
            }
            // Both popups are hidden after a recompute.
            panelTimer.Visible = false;
            panelDate.Visible = false;
        }

        /// <summary>
        /// Recomputes every field whose formula depends on the released box. Each {name} is
        /// replaced with the verbatim text of that area's control and the result is evaluated with
        /// mXparser. For example, "{a}*{b}" with 3 and 4 becomes "3*4" and gives 12. If any source
        /// is empty, the target is cleared.
        /// </summary>
        private void common_wordTextBox_KeyUpFormula(object sender, KeyEventArgs evt)
        {
            CustomTextBox sourceTextBox = (CustomTextBox)sender;
            foreach (UserArea userArea in ((ControlTag)((Control)sender).Tag).UserArea.gettField())
            {
                String mFormula = userArea.getMFormula();
                if (mFormula != "")
                {
                    String formulaTail = "";
                    int index2 = 0;
                    do
                    {
                        int index1 = mFormula.IndexOf("{");
                        index2 = mFormula.IndexOf("}");
                        if (index1 == index2)
                        {
                            break;
                        }
                        // Unlike the time formulas, names are used as they stand, without an hh/mm
                        // suffix.
                        String field = mFormula.Substring(index1 + 1, (index2 - index1 - 1));
                        sourceTextBox = (CustomTextBox)(dictionary[field].getControl());
                        formulaTail = mFormula;
                        if (sourceTextBox.Text == "")
                        {
                            mFormula = "";
                            break;
                        }
                        mFormula = formulaTail.Substring(0, index1) + sourceTextBox.Text + formulaTail.Substring(index2 + 1, (formulaTail.Length - index2 - 1));

                    } while ((index2 != mFormula.Length));
                    CustomTextBox textboxUser = (CustomTextBox)userArea.getControl();
                    if (mFormula != "")
                    {
                        // mXparser returns NaN instead of throwing for text it cannot evaluate, so
                        // the box may show "NaN".
                        Expression e = new Expression(mFormula);
                        double result = e.calculate();
                        textboxUser.Text = result.ToString();
                    }
                    else
                    {
                        textboxUser.Text = "";
                    }
                    textboxUser.Invalidate();
                }
            }
        }

        /// <summary>
        /// Blocks the space key in "word" boxes. Every other key is handed to the required handler
        /// when the area is required.
        /// </summary>
        private void common_wordTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (' ' == e.KeyChar)
            {
                e.Handled = true;
            }
            else
            {
                UserArea userArea = ((ControlTag)((Control)sender).Tag).UserArea;
                if (userArea != null && userArea.getMRequired())
                {
                    common_requiredTextBox_KeyPress(sender, e);
                }
            }
        }

        /// <summary>
        /// Opens the drawing dialog for a dialog-mode panel. The current strokes are serialised as
        /// the dialog's starting content. After OK the panel's tag is replaced by the dialog's Tag,
        /// and the panel is rebuilt from a fresh serialisation so that its HandwritingEntry fits
        /// the panel size.
        /// </summary>
        private void DrawingPanelClicked(object sender, MouseEventArgs evt)
        {

            Panel panel = (DrawPanel)sender;
            HandwritingEntry handwritingEntry = (HandwritingEntry)((Control)sender).Tag;
            UserArea userArea = handwritingEntry.getControlTag().UserArea;
            string controlName = userArea.PageName;
            XElement draw = new XElement("draw");
            serialisePanelNew(panel, draw, userArea);

            DrawingScreen drawingScreen = new DrawingScreen(draw, handwritingEntry.getControlTag(), imageFileName, this._appdir,controlName);
            if (DialogResult.OK.Equals(drawingScreen.ShowDialog()))
            {
                panel.Tag = drawingScreen.Tag;
            }
            draw = new XElement("draw");
            serialisePanelNew(panel, draw, userArea);
            populateDrawingPanel(panel, draw.Element(Constants.xUser_area));
        }

        /// <summary>
        /// Writes the panel's strokes under one user-area element named by the area's PageName.
        /// Each stroke element carries its first-stroke time in the yyyyMMddHHmmssfff pattern,
        /// which is 17 digits, and its text is stroke.ToString().
        /// </summary>
        private void serialisePanelNew(Panel panel, XElement xpage, UserArea userArea)
        {
            HandwritingEntry handWritingEntry = (HandwritingEntry)panel.Tag;
            if (handWritingEntry != null)
            {
                XElement xuserArea = new XElement(Constants.xuserarea, new XAttribute(Constants.attrName, userArea.PageName));
                xpage.Add(xuserArea);
                XElement xstrokes = new XElement(Constants.xstrokes);
                xuserArea.Add(xstrokes);
                foreach (HandwritingStroke stroke in handWritingEntry.getStrokes())
                {
                    String firstStroke = String.Format("{0:yyyyMMddHHmmssfff}", stroke.getFirstStroke());
                    xstrokes.Add(new XElement(Constants.xstroke, new XAttribute(Constants.attrFirstStroke, firstStroke), stroke.ToString()));
                }
            }
        }

        /// <summary>
        /// Deletes row index by rebuilding the rows. The data is serialised with that row skipped,
        /// panel1 is cleared, and refresh rebuilds everything from the new XML. At the minimum
        /// count num_child does not drop, so the deleted row's data is gone and a blank row appears
        /// last.
        /// </summary>
        private void delete_button_clicked(object sender, EventArgs e)
        {

            int index = (int)((Button)sender).Tag;

            // Must run before the clear, because serialising reads values from the live controls.
            this.parentElement = CustomserialisePages(index);
            this.panel1.Controls.Clear();
            if (num_child > repeatGroup.getMinOccurs())
            {
                num_child = num_child - 1;
            }
            if (num_child < repeatGroup.getMaxOccurs() || repeatGroup.getMaxOccurs() == 0)
            {
                button1.Enabled = true;
            }
            refresh();
        }

        // colour backgrounds of required text boxes
        private void common_requiredTextBox_TextChanged(object sender, EventArgs e)
        {
            CustomTextBox textBox = (CustomTextBox)sender;
            if (string.Empty.Equals(textBox.Text.Trim()) && textBoxValues.ContainsKey(textBox.Name))
            {
                textBox.BackColor = Constants.REQUIRED_BACKGROUND;
                checkTextBoxParent(textBox, Constants.REQUIRED_BACKGROUND);
            }
            else
            {
                textBox.BackColor = Constants.REGULAR_BACKGROUND;
                checkTextBoxParent(textBox, Constants.REGULAR_BACKGROUND);
            }
        }

        // colour backgrounds of required text boxes
        private void common_requiredTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            CustomTextBox textBox = (CustomTextBox)sender;
            if (e.KeyChar == '\b')
            {
                if ((textBox.Text.Length - 1) <= 0)
                {
                    textBox.BackColor = Constants.REQUIRED_BACKGROUND;
                    checkTextBoxParent(textBox, Constants.REQUIRED_BACKGROUND);
                }
            }
            else
            {
                checkTextBoxParent(textBox, Constants.REGULAR_BACKGROUND);
                textBox.BackColor = Constants.REGULAR_BACKGROUND;
                textBoxValues.Remove(textBox.Name);
                textBoxValues.Add(textBox.Name, textBox.Text);
            }
        }

        /// <summary>
        /// Accepts digits and backspace; every other key is marked handled and dropped.
        /// </summary>
        private void common_numericTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // \b is backspace so make sure that is allowed
            if ((e.KeyChar >= '0' && e.KeyChar <= '9') || e.KeyChar == '\b')
            {
                UserArea userArea = ((ControlTag)((Control)sender).Tag).UserArea;
                if (userArea != null && userArea.getMRequired())
                {
                }
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Letters, digits and backspace are accepted, and space only in "line" mode. All other
        /// keys are dropped.
        /// </summary>
        private void common_alphanumericTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            UserArea userArea = ((ControlTag)((Control)sender).Tag).UserArea;
            bool mixed = ("line".Equals(userArea.getMMode()) || "line".Equals(userArea.getMMode()));
            // \b is backspace so make sure that is allowed
            if ((e.KeyChar >= '0' && e.KeyChar <= '9') || e.KeyChar == '\b' ||
                         (e.KeyChar >= 'a' && e.KeyChar <= 'z') ||
                         (e.KeyChar >= 'A' && e.KeyChar <= 'Z') ||
                         (mixed && e.KeyChar == ' '))
            {
                if (userArea != null && userArea.getMRequired())
                {
                }
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Rebuilds the dropdown below the box on each key release. It lists the lookup items whose
        /// display matches the area control's text. An unconstrained lookup with empty text shows
        /// nothing. Any exception here is swallowed and leaves no list.
        /// </summary>
        private void common_wordTextBox_KeyUpAutoComplete(object sender, KeyEventArgs evt)
        {
            try
            {
                listbox.Dispose();
                CustomTextBox userTextBox = (CustomTextBox)sender;
                ControlTag tag = (ControlTag)((Control)sender).Tag;
                UserArea userArea = tag.UserArea;
                CustomTextBox txtBox = (CustomTextBox)userArea.getControl();
                if (userArea != null && userArea.getLookupData() != null)
                {
                    // The list is placed at the box's own position within panel1.
                    Point controlPoint = panel1.PointToClient(userTextBox.PointToScreen(Point.Empty));
                    int controlTop = controlPoint.Y;
                    int controlLeft = controlPoint.X;
                    LookupData lookupData = userArea.getLookupData();
                    if (!lookupData.getConstrained() && userTextBox.Text.Length < 1)
                    {
                        return;
                    }
                    LookupGroup lookupGroup = lookupData.getGroup();
                    values = new List<AutoCompleteSearchItem>();
                    values.AddRange(lookupGroup.getValue());
                    listbox = new System.Windows.Forms.ListBox();
                    // 32 pixels below the top of the box, at its left edge. The list is as wide as
                    // the area and 200 pixels tall.
                    listbox.Location = new Point(controlLeft, controlTop + 32);
                    listbox.Size = new Size(userArea.getWidth(panel1.Width), 200);
                    List<String> foundItems = PadForm.createFilteredResults(values, dictionary, txtBox.Text);
                    listbox.DataSource = foundItems;
                    // An empty result keeps the list hidden but still added to panel1 until the
                    // next dispose.
                    if (foundItems.Count <= 0)
                    {
                        listbox.Visible = false;
                    }
                    else
                    {
                        listbox.Text = "";
                        listbox.Visible = true;
                    }
                    panel1.Controls.Add(listbox);
                    globalSender = sender;
                    // Subscribed after DataSource is set and the list is added, so binding the
                    // data does not count as a user selection.
                    listbox.SelectedIndexChanged += delegate (System.Object s, EventArgs el)
                    {
                        common_listboxSelectedChange(s, el);
                    };
                    listbox.BringToFront();

                }
            }
            catch (Exception e)
            {
            }
        }

        protected void listbox_SelectedIndexChanged(object sender, EventArgs e)
        {
            listbox.Text = "";
        }

        /// <summary>
        /// True when toCheck occurs in source under the given comparison. An empty toCheck is found
        /// at index 0, so it returns true.
        /// </summary>
        public static bool Contain(string source, string toCheck, StringComparison comp) => source.IndexOf(toCheck, comp) >= 0;
        /// <summary>
        /// Opens the dropdown on click, only for constrained lookups. Empty text lists every item's
        /// list string sorted; otherwise the list holds the filtered matches. Exceptions are
        /// swallowed.
        /// </summary>
        private void common_wordTextBox_MouseClickAutoComplete(object sender, MouseEventArgs e)
        {
            try
            {
                listbox.Dispose();
                CustomTextBox userTextBox = (CustomTextBox)sender;
                ControlTag tag = (ControlTag)((Control)sender).Tag;
                UserArea userArea = tag.UserArea;
                currUserArea = userArea;
                CustomTextBox txtBox = (CustomTextBox)userArea.getControl();


                if (userArea != null && userArea.getLookupData() != null)
                {
                    Point controlPoint = panel1.PointToClient(userTextBox.PointToScreen(Point.Empty));
                    int controlTop = controlPoint.Y;
                    int controlLeft = controlPoint.X;
                    LookupData lookupData = userArea.getLookupData();
                    if (!lookupData.getConstrained())
                    {
                        return;
                    }
                    LookupGroup lookupGroup = lookupData.getGroup();
                    values = new List<AutoCompleteSearchItem>();
                    values.AddRange(lookupGroup.getValue());
                    listbox = new ListBox();
                    listbox.Location = new Point(controlLeft, controlTop + 34);
                    listbox.Size = new Size(userArea.getWidth(panel1.Width), 200);
                    if (txtBox.Text != "")
                    {
                        List<String> foundItems = PadForm.createFilteredResults(values, dictionary, txtBox.Text);
                        listbox.DataSource = foundItems;
                        if (foundItems.Count <= 0)
                        {
                            listbox.Visible = false;
                        }
                        else
                        {
                            listbox.Text = "";
                            listbox.Visible = true;
                        }

                    }
                    else
                    {
                        // Shows the full set sorted with the default string order, so the user can
                        // pick without typing.
                        listbox.DataSource = values.Select(v => v.getStringForList(dictionary)).OrderBy(v => v).ToList();
                    }
                    panel1.Controls.Add(listbox);
                    globalSender = sender;
                    listbox.SelectedIndexChanged += delegate (System.Object s, EventArgs el)
                    {
                        common_listboxSelectedChange(s, el);
                    };
                    listbox.BringToFront();

                }
            }
            catch (Exception e1)
            {
            }
        }

        /// <summary>
        /// Copies the chosen item into the box that opened the list. It then finds the item's index
        /// i in the source group and sets each lookup target from its own group at that same index.
        /// </summary>
        private void common_listboxSelectedChange(object sender, EventArgs el)
        {
            int i = 0;

            // globalSender identifies the box, because the listbox itself holds no reference to
            // it.
            CustomTextBox textBox = (CustomTextBox)globalSender;
            textBox.Text = listbox.SelectedItem.ToString();
            textBox.Invalidate();
            LookupData lookupData = ((ControlTag)textBox.Tag).UserArea.getLookupData();
            for (i = 0; i < lookupData.getGroup().getValue().Count; i++)
            {
                if (lookupData.getGroup().getValue()[i].getStringForList(dictionary).Equals(listbox.SelectedItem.ToString()))
                {
                    break;
                }
            }
            foreach (LookupTarget target in lookupData.getTargets())
            {
                // Each target is filled from its own group at the same index i, so target groups
                // must line up with the source group.
                // A target that is a child of this group is the one in the same row as the box.
                string targetName = getRepeatName(dictionary[target.getUAName()], ((ControlTag)textBox.Tag).repeatIndex);
                targetName = dictionary.ContainsKey(targetName) ? targetName : target.getUAName();
                dictionary[targetName].getControl().Text = target.getGroup().getValue()[i].getStringForList(dictionary);
                dictionary[targetName].getControl().Invalidate();
            }
            // Closes the list after the targets are filled.
            listbox.Dispose();
        }
        /// <summary>
        /// Decimal filter. Backspace is always allowed, a point only when the box has text and no
        /// point yet, and any other character only if it parses as a decimal by itself, which
        /// digits do. Accepted keys also run the required handler for required areas.
        /// </summary>
        private void common_decimalTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // \b is backspace so make sure that is allowed
            if (e.KeyChar == '\b' || (e.KeyChar == '.' && !(sender as CustomTextBox).Text.Contains(".") && !String.Empty.Equals((sender as CustomTextBox).Text)))
            {
                UserArea userArea = ((ControlTag)((Control)sender).Tag).UserArea;
                if (userArea != null && userArea.getMRequired())
                {
                    common_requiredTextBox_KeyPress(sender, e);
                }
            }
            else
            {
                decimal value;
                if (!decimal.TryParse(e.KeyChar.ToString(), out value))
                {

                    e.Handled = true;
                }
                else
                {
                    UserArea userArea = ((ControlTag)((Control)sender).Tag).UserArea;
                    if (userArea != null && userArea.getMRequired())
                    {
                        common_requiredTextBox_KeyPress(sender, e);
                    }
                }
            }



        }

        /// <summary>
        /// Opens the attachment dialog with the area's list for pageIndex, or a new list if there
        /// is none. OK takes the dialog's list and updates the count button. The list is then
        /// stored for pageIndex either way, replacing any existing one, and both tooltips show its
        /// count.
        /// </summary>
        private void common_gallery_clicked(object sender, EventArgs e)
        {
            Control src = (Control)sender;
            ControlTag tag = (ControlTag)src.Tag;
            UserArea userArea = tag.UserArea;
            if (userArea.addedImagesDict == null)
            {
                userArea.addedImagesDict = new Dictionary<int, List<string>>();
            }
            List<string> tabletFiles;
            try
            {
                tabletFiles = userArea.addedImagesDict[pageIndex];
            }
            catch
            {
                tabletFiles = new List<string>();
            }
            AttachedImageForm attachedImageForm = new AttachedImageForm(tabletFiles, imageDir);
            if (DialogResult.OK.Equals(attachedImageForm.ShowDialog()))
            {
                tabletFiles = (List<string>)attachedImageForm.Tag;
                ((CustomGalleryBox)tag.UserArea.getControl()).btn.Text = tabletFiles.Count.ToString() + "-attachments";
            }
            try
            {
                // Add throws when pageIndex already has a list; the catch then replaces it.
                userArea.addedImagesDict.Add(pageIndex, tabletFiles);
            }
            catch
            {
                userArea.addedImagesDict.Remove(pageIndex);
                userArea.addedImagesDict.Add(pageIndex, tabletFiles);

            }
            this.toolTipGallery.SetToolTip(((CustomGalleryBox)tag.UserArea.getControl()).img, userArea.addedImagesDict[pageIndex].Count.ToString() + " attachments");
            this.toolTipGallery.SetToolTip(((CustomGalleryBox)tag.UserArea.getControl()).btn, userArea.addedImagesDict[pageIndex].Count.ToString() + " attachments");

        }

        /// <summary>
        /// Gives focus to the first CustomTextBox inside a clicked wrapper. Senders whose exact
        /// type is not Panel are ignored.
        /// </summary>
        private void common_textbox_panel_Click(object sender, EventArgs e)
        {
            if (!typeof(Panel).Equals(sender.GetType()))
            {
                return;
            }
            Panel textboxPanel = (Panel)sender;
            foreach (Control control in textboxPanel.Controls)
            {
                if (typeof(CustomTextBox).Equals(control.GetType()))
                {
                    control.Focus();
                    return;
                }
            }
        }

        /// <summary>
        /// Recolours the box's parent only when the parent's exact type is Panel and its Tag is a
        /// plain object.
        /// </summary>
        private void checkTextBoxParent(CustomTextBox textbox, Color color)
        {
            Control parent = textbox.Parent;
            if (parent != null && typeof(Panel).Equals(parent.GetType()) && parent.Tag != null && typeof(object).Equals(parent.Tag.GetType()))
            {
                parent.BackColor = color;
            }
        }

        /// <summary>
        /// Writes the picker's "HH:mm" text into the pair's boxes. "09:30" gives "09" and "30";
        /// splitting on a space drops any suffix. Time formulas are recomputed if other fields
        /// depend on this area.
        /// </summary>
        private void btnTimeOk_Click(object sender, EventArgs e)
        {
            UserArea my_Area = currUserArea;
            string cname;
            string baseName;
            string[] timeT = dateTimePicker1.Text.Split(':');
            string s = my_Area.PageName;
            baseName = s.Substring(0, (s.Length - 2));
            cname = baseName + "hh";
            CustomTextBox calHours = (CustomTextBox)(this.dictionary[cname].getControl());
            calHours.Text = timeT[0];
            calHours.Invalidate();
            cname = baseName + "mm";
            CustomTextBox calMins = (CustomTextBox)(this.dictionary[cname].getControl());
            calMins.Text = timeT[1].Split(' ')[0];
            calMins.Invalidate();
            if (my_Area.getFieldTime().Count > 0)
            {
                TimeDoneFormula(calHours);
            }
            panelTimer.Visible = false;
        }
        /// <summary>
        /// Same two-pass hour and minute recompute as common_wordTextBox_KeyUpFormulaTime, started
        /// from the picker instead of a key. It also makes each minute box transparent.
        /// </summary>
        private void TimeDoneFormula(CustomTextBox hourTextBox)
        {
            CustomTextBox sourceHourTextBox = hourTextBox;
            CustomTextBox sourceMinuteTextBox = hourTextBox;
            ControlTag tag = (ControlTag)hourTextBox.Tag;
            UserArea clickedUserArea = tag.UserArea;
            UserArea minUserArea = tag.UserArea;
            UserArea hourUserArea = tag.UserArea;
            foreach (UserArea userArea in clickedUserArea.getFieldTime())
            {
                String baseName = userArea.PageName.Substring(0, (userArea.PageName.Length - 2));
                minUserArea = dictionary[baseName + "mm"];
                hourUserArea = dictionary[baseName + "hh"];
                String mFormula = hourUserArea.getMFormula();
                if (mFormula == "")
                {
                    mFormula = minUserArea.getMFormula();
                }
                String formulaTail = "";
                int index2 = 0;
                do
                {
                    int index1 = mFormula.IndexOf("{");
                    index2 = mFormula.IndexOf("}");
                    if (index1 == index2)
                    {
                        break;
                    }

                    if (globalTextBox != null)
                    {
                        String field = mFormula.Substring(index1 + 1, (index2 - index1 - 1)) + "_hh";
                        sourceHourTextBox = (CustomTextBox)(dictionary[field].getControl());
                        formulaTail = mFormula;
                        if (sourceHourTextBox.Text == "")
                        {
                            mFormula = formulaTail.Substring(0, index1) + "0" + formulaTail.Substring(index2 + 1, (formulaTail.Length - index2 - 1));
                        }
                        else
                        {
                            mFormula = formulaTail.Substring(0, index1) + sourceHourTextBox.Text + formulaTail.Substring(index2 + 1, (formulaTail.Length - index2 - 1));
                        }
                    }
                } while ((index2 != mFormula.Length));
                CustomTextBox hourUserTextBox = (CustomTextBox)hourUserArea.getControl();
                CustomTextBox minUserTextBox = (CustomTextBox)minUserArea.getControl();
                MathParser mp = new MathParser();
                bool useRadian = false;
                if (mFormula != "")
                {
                    double result = mp.Parse(mFormula, useRadian);
                    if (Convert.ToInt32(result) < 0)
                    {
                        hourUserTextBox.Text = "0";
                    }
                    else
                    {
                        hourUserTextBox.Text = result.ToString();
                    }
                }
                else
                {
                    hourUserTextBox.Text = "";
                }
                hourUserTextBox.Invalidate();
            }
            foreach (UserArea userArea in clickedUserArea.getFieldTime())
            {
                String baseName = userArea.PageName.Substring(0, (userArea.PageName.Length - 2));
                minUserArea = dictionary[baseName + "mm"];
                hourUserArea = dictionary[baseName + "hh"];
                String mFormula = hourUserArea.getMFormula();
                if (mFormula == "")
                {
                    mFormula = minUserArea.getMFormula();
                }
                String formulaTail = "";
                int index2 = 0;
                do
                {
                    int index1 = mFormula.IndexOf("{");
                    index2 = mFormula.IndexOf("}");
                    if (index1 == index2)
                    {
                        break;
                    }

                    if (globalTextBox != null)
                    {
                        String field = mFormula.Substring(index1 + 1, (index2 - index1 - 1)) + "_mm";
                        sourceMinuteTextBox = (CustomTextBox)(dictionary[field].getControl());
                        formulaTail = mFormula;
                        if (sourceMinuteTextBox.Text == "")
                        {
                            mFormula = formulaTail.Substring(0, index1) + "0" + formulaTail.Substring(index2 + 1, (formulaTail.Length - index2 - 1));
                        }
                        else
                        {
                            mFormula = formulaTail.Substring(0, index1) + sourceMinuteTextBox.Text + formulaTail.Substring(index2 + 1, (formulaTail.Length - index2 - 1));
                        }
                    }
                } while ((index2 != mFormula.Length));
                CustomTextBox hourUserTextBox = (CustomTextBox)hourUserArea.getControl();
                CustomTextBox minUserTextBox = (CustomTextBox)minUserArea.getControl();
                minUserTextBox.BackColor = Color.Transparent;
                MathParser mp = new MathParser();
                bool useRadian = false;
                if (mFormula != "")
                {
                    double result = mp.Parse(mFormula, useRadian);
                    if (Convert.ToInt32(result) < 0)
                    {
                        minUserTextBox.Text = "0";
                    }
                    else
                    {
                        minUserTextBox.Text = result.ToString();
                    }
                }
                else
                {
                    minUserTextBox.Text = "";
                }
                minUserTextBox.Invalidate();
            }

            panelTimer.Visible = false;
            panelDate.Visible = false;

        }


        /// <summary>
        /// Hides the time popup and leaves the boxes unchanged.
        /// </summary>
        private void btnCancelTime_Click(object sender, EventArgs e)
        {
            panelTimer.Visible = false;
        }

        /// <summary>
        /// Clears the dd, mm and yy boxes that share the date area's base name, which is the name
        /// minus its last two characters.
        /// </summary>
        private void clear_date_Click(object sender, EventArgs e)
        {
            UserArea my_Area = currUserAreaDate;
            string cname;
            string baseName;
            string s = my_Area.PageName;
            baseName = s.Substring(0, (s.Length - 2));
            cname = baseName + "dd";
            CustomTextBox calDate = (CustomTextBox)(this.dictionary[cname].getControl());

            calDate.Text = "";
            calDate.Invalidate();
            cname = baseName + "mm";
            CustomTextBox calMonth = (CustomTextBox)(this.dictionary[cname].getControl());
            calMonth.Text = "";
            calMonth.Invalidate();
            cname = baseName + "yy";
            CustomTextBox calYears = (CustomTextBox)(this.dictionary[cname].getControl());
            calYears.Text = "";
            calYears.Invalidate();
            panelDate.Visible = false;
        }

        /// <summary>
        /// Fills today's day and month without leading zeros. The year box gets the last two digits
        /// of the four-digit year.
        /// </summary>
        private void today_Click(object sender, EventArgs e)
        {
            UserArea my_Area = currUserAreaDate;
            string cname;
            string baseName;
            string s = my_Area.PageName;
            baseName = s.Substring(0, (s.Length - 2));
            cname = baseName + "dd";
            CustomTextBox calDate = (CustomTextBox)(this.dictionary[cname].getControl());
            calDate.Text = System.DateTime.Now.Day.ToString();
            calDate.Invalidate();
            cname = baseName + "mm";
            CustomTextBox calMonth = (CustomTextBox)(this.dictionary[cname].getControl());
            calMonth.Text = System.DateTime.Now.Month.ToString();
            calMonth.Invalidate();
            cname = baseName + "yy";
            CustomTextBox calYears = (CustomTextBox)(this.dictionary[cname].getControl());
            string year = System.DateTime.Now.Year.ToString();
            calYears.Text = year.Substring(year.Length - 2, 2);
            calYears.Invalidate();
            panelDate.Visible = false;
        }





        /// <summary>
        /// Empties both time boxes and reruns dependent formulas, where the empty sources now count
        /// as 0.
        /// </summary>
        private void btn_time_clear_Click(object sender, EventArgs e)
        {

            UserArea my_Area = currUserArea;
            string cname;
            string baseName;
            string s = my_Area.PageName;
            baseName = s.Substring(0, (s.Length - 2));
            cname = baseName + "hh";
            CustomTextBox calHours = (CustomTextBox)(this.dictionary[cname].getControl());
            calHours.Text = "";
            calHours.Invalidate();
            cname = baseName + "mm";
            CustomTextBox calMins = (CustomTextBox)(this.dictionary[cname].getControl());
            calMins.Text = "";
            calMins.Invalidate();

            if (my_Area.getFieldTime().Count > 0)
            {
                TimeDoneFormula(calHours);
            }
            panelTimer.Visible = false;

        }
        /// <summary>
        /// Makes the up/down arrows step by the minute increment, the larger of the two areas'
        /// increments. A one-minute step from refTime is stretched: with increment 15 and 10:00,
        /// the arrow gives 10:01 and the handler adds 14 for 10:15. Setting Value raises this
        /// handler again, and that nested call sees a 14-minute difference, so it only updates
        /// refTime.
        /// </summary>
        private void dateTimePicker1_ValueChanged(object sender, EventArgs e)
        {


            int refMinute = refTime.Minute;
            string pageName = this.currUserArea.PageName;
            int minuteIncrement = 1;
            string baseName = pageName.Substring(0, (pageName.Length - 2));
            if (dictionary[baseName + "hh"].getMIncrement() > dictionary[baseName + "mm"].getMIncrement())
                minuteIncrement = dictionary[baseName + "hh"].getMIncrement();
            else
                minuteIncrement = dictionary[baseName + "mm"].getMIncrement();
            // Only a step of exactly one minute is stretched. A wrap from 59 to 0 gives -59 and is
            // left as is.
            if ((dateTimePicker1.Value.Minute - refMinute) == 1)
            {
                dateTimePicker1.Value = dateTimePicker1.Value.AddMinutes(minuteIncrement - 1);
            }
            else if ((dateTimePicker1.Value.Minute - refMinute) == -1)
            {
                dateTimePicker1.Value = dateTimePicker1.Value.AddMinutes((-1 * minuteIncrement) + 1);
            }
            refTime = dateTimePicker1.Value;
        }


        /// <summary>
        /// Splits the "dd/MM/yy" picker text on '/' into day, month and two-digit year strings with
        /// leading zeros, and writes them to the dd, mm and yy boxes of the date area's base name.
        /// </summary>
        private void btnDateDone_Click(object sender, EventArgs e)
        {
            UserArea my_Area = currUserAreaDate;
            string cname;
            string[] dateT = dateTimePicker2.Text.Split('/');
            string baseName;
            string s = my_Area.PageName;
            baseName = s.Substring(0, (s.Length - 2));
            cname = baseName + "dd";
            CustomTextBox calDate = (CustomTextBox)(this.dictionary[cname].getControl());
            calDate.Text = dateT[0];
            calDate.Invalidate();
            cname = baseName + "mm";
            CustomTextBox calMonth = (CustomTextBox)(this.dictionary[cname].getControl());
            calMonth.Text = dateT[1];
            calMonth.Invalidate();
            cname = baseName + "yy";
            CustomTextBox calYears = (CustomTextBox)(this.dictionary[cname].getControl());
            calYears.Text = dateT[2];
            calYears.Invalidate();
            panelDate.Visible = false;


        }

        private void btnDateCancel_Click(object sender, EventArgs e)
        {
            panelDate.Visible = false;
        }
        /// <summary>
        /// Dialog panels only repaint and react to moves. Moves do nothing here, because strokes
        /// start only in the mouse-down handler that these panels lack.
        /// </summary>
        private void registerDrawingPanelEvents(Control control)
        {
            control.MouseMove += delegate (System.Object sender, MouseEventArgs evt)
            {
                common_MouseMove(sender, evt);
            };
            control.Paint += delegate (System.Object sender, PaintEventArgs evt)
            {
                common_Paint(sender, evt);
            };
        }
        /// <summary>
        /// Direct-drawing panels build strokes from mouse down through move to up.
        /// </summary>
        private void registerAllDrawingPanelEvents(Control control)
        {
            control.MouseDown += delegate (System.Object sender, MouseEventArgs evt)
            {
                common_MouseDown(sender, evt);
            };
            control.MouseUp += delegate (System.Object sender, MouseEventArgs evt)
            {
                common_MouseUp(sender, evt);
            };
            control.MouseMove += delegate (System.Object sender, MouseEventArgs evt)
            {
                common_MouseMove(sender, evt);
            };
            control.Paint += delegate (System.Object sender, PaintEventArgs evt)
            {
                common_Paint(sender, evt);
            };

        }
        /// <summary>
        /// A new stroke clears redo, because earlier undone strokes no longer follow the current
        /// state. A second button press during a stroke is ignored.
        /// </summary>
        private void common_MouseDown(object sender, MouseEventArgs e)
        {
            redoDrawing.Clear();
            this.setRedoEnabled(false);
            if (activePanel == null)
            {
                activePanel = (Panel)sender;
                ((HandwritingEntry)activePanel.Tag).addPoint(e.Location);
            }

        }

        /// <summary>
        /// Finishes the stroke and records its panel for undo.
        /// </summary>
        private void common_MouseUp(object sender, MouseEventArgs e)
        {
            if (activePanel != null)
            {
                ((HandwritingEntry)activePanel.Tag).stopDrawing(e.Location);
                undoDrawing.Push(activePanel);
                this.setUndoEnabled(true);
                activePanel = null;
            }
        }
        private void common_MouseMove(object sender, MouseEventArgs e)
        {
            // Points are added only while the pointer reports to the panel where the stroke
            // started, compared by Name.
            if (activePanel != null && ((Panel)sender).Name == activePanel.Name)
            {
                ((HandwritingEntry)activePanel.Tag).addPoint(e.Location);
                activePanel.Invalidate();
                activePanel.Update();
            }
        }

        /// <summary>
        /// Paints the entry's display bitmap at the origin. Once a panel has strokes, its border,
        /// shown for required empty panels, is removed.
        /// </summary>
        private void common_Paint(object sender, PaintEventArgs e)
        {
            Panel panel = (Panel)sender;
            if (panel.Tag != null && typeof(HandwritingEntry).Equals(panel.Tag.GetType()))
            {
                HandwritingEntry handWritingEntry = (HandwritingEntry)panel.Tag;
                if (handWritingEntry.getStrokes().Count > 0)
                {
                    panel.BorderStyle = BorderStyle.None;
                }
                Bitmap drawable = handWritingEntry.getDisplay();
                e.Graphics.DrawImageUnscaled(drawable, 0, 0);
            }
        }
        /// <summary>
        /// Takes the most recent stroke off its panel and keeps it with the panel for redo. Strokes
        /// are undone in the order they were finished, across panels, so each panel's last stroke
        /// matches the top of the stack.
        /// </summary>
        private void drawingUndo()
        {
            if (undoDrawing.Count > 0)
            {
                RedoDrawingInfo item = new RedoDrawingInfo();
                item.Panel = undoDrawing.Pop();
                HandwritingEntry handwritingEntry = (HandwritingEntry)item.Panel.Tag;
                item.Stroke = handwritingEntry.pop();
                redoDrawing.Push(item);
                this.setUndoEnabled(undoDrawing.Count > 0);
                this.setRedoEnabled(redoDrawing.Count > 0);
                item.Panel.Invalidate();
                item.Panel.Update();
            }
        }

        /// <summary>
        /// Puts the last undone stroke back on its panel and returns the panel to the undo stack.
        /// </summary>
        private void drawingRedo()
        {
            if (redoDrawing.Count > 0)
            {
                RedoDrawingInfo item = redoDrawing.Pop();
                HandwritingEntry handwritingEntry = (HandwritingEntry)item.Panel.Tag;
                handwritingEntry.push(item.Stroke);
                undoDrawing.Push(item.Panel);
                this.setUndoEnabled(undoDrawing.Count > 0);
                this.setRedoEnabled(redoDrawing.Count > 0);
                item.Panel.Invalidate();
                item.Panel.Update();
            }
        }

        /// <summary>
        /// Disabling also resets the icon and text colour of the button.
        /// </summary>
        private void setUndoEnabled(Boolean enabled)
        {
            toolStripButton_undo.Enabled = enabled;
            if (!enabled)
            {
                this.toolStripButton_undo.Image = DataManager.Properties.Resources.icon_undo;
                this.toolStripButton_undo.ForeColor = System.Drawing.SystemColors.ControlText;
            }
        }
        private void setRedoEnabled(Boolean enabled)
        {
            toolStripButton_redo.Enabled = enabled;
            if (!enabled)
            {
                this.toolStripButton_redo.Image = DataManager.Properties.Resources.icon_redo;
                this.toolStripButton_redo.ForeColor = System.Drawing.SystemColors.ControlText;
            }
        }
        /// <summary>
        /// Searches panel1 and all nested controls for the name. It returns null when there is no
        /// match or when more than one control matches, so duplicate names make a control
        /// unreachable.
        /// </summary>
        public Control findControl(String controlname)
        {
            Control[] controls = this.panel1.Controls.Find(controlname, true);
            if (controls == null || controls.Length == 0)
            {

                return null;
            }
            if (controls.Length > 1)
            {

                return null;
            }
            return controls[0];
        }
    
        /// <summary>
        /// Serialises num_child rows. Row element childIndex is read from the live controls of row
        /// foundIndex, which skips deletedIndex. With 3 rows and deletedIndex 1, elements 0, 1 and
        /// 2 read rows 0, 2 and 3; row 3 has no controls, so its element is empty. Passing -1
        /// copies every row as is.
        /// </summary>
        private XElement CustomserialisePages(int deletedIndex)
        {
            XElement repeat = new XElement(Constants.repeat_parent, new XAttribute("index", repeatGroup.getIndex()), new XAttribute("children_instance", num_child));
            int foundIndex = 0;
            for (int childIndex = 0; childIndex < num_child; childIndex++)
            {
                XElement repeat_child = new XElement(Constants.repeat_child, new XAttribute("index", childIndex));
                if (childIndex >= deletedIndex && deletedIndex != -1)
                {
                    foundIndex = childIndex + 1;
                }
                else
                {
                    foundIndex = childIndex;
                }
                foreach (RepeatChild repeatChild in repeatGroup.getRepeatChildren())
                {
                    string childName = repeatChild.getUserArea();
                    UserArea childUserArea = null;
                    try
                    {
                        childUserArea = dictionary[childName];
                    }
                    catch (Exception e)
                    {
                        continue;
                    }
                    // Builds the same name that createControl gave the control, because there
                    // PageName is already getRepeatName(child, row).
                    string localName = repeatGroup.getRepeatLocalName(getRepeatName(childUserArea, foundIndex), foundIndex);
                    Control control = findControl(localName);
                    if (control != null)
                    {
                        // Dispatch is on the exact runtime type name. A control type not listed
                        // writes nothing.
                        switch (control.GetType().FullName)
                        {
                            case "DataManager.DrawPanel":
                                // The value is written under childIndex's name, so rows after a
                                // deleted one move up by one.
                                serialisePanel((Panel)control, repeat_child, childUserArea, childIndex);
                                break;
                            case "System.Windows.Forms.Panel":
                                serialisePanel((Panel)control, repeat_child, childUserArea, childIndex);
                                break;
                            case "System.Windows.Forms.CheckBox":
                                serialiseCheckBox((CheckBox)control, repeat_child, childUserArea, childIndex);
                                break;

                            case "System.Windows.Forms.TextBox":
                                serialiseTextBox((CustomTextBox)control, repeat_child, childUserArea, childIndex);
                                break;
                            case "DataManager.CustomTextBox":
                                serialiseTextBox((CustomTextBox)control, repeat_child, childUserArea, childIndex);
                                break;
                            case "DataManager.CustomGalleryBox":
                                serialiseGalleryBox((CustomGalleryBox)control, repeat_child, childUserArea, childIndex);
                                break;
                            case "DataManager.TransparentPanel":
                                serialiseRadioButtonGroup((Panel)control, repeat_child, childUserArea, childIndex);
                                break;

                        }


                    }
                }
                repeat.Add(repeat_child);
            }
            return repeat;

        }

        /// <summary>
        /// Writes a drawing panel's strokes in the same layout as serialisePanelNew, but under the
        /// row name for index i.
        /// </summary>
        private void serialisePanel(Panel panel, XElement xpage, UserArea userArea, int i)
        {
            HandwritingEntry handWritingEntry = (HandwritingEntry)panel.Tag;
            if (handWritingEntry != null)
            {
                XElement xuserArea = new XElement(Constants.xuserarea, new XAttribute(Constants.attrName, getRepeatName(userArea, i)));
                xpage.Add(xuserArea);
                XElement xstrokes = new XElement(Constants.xstrokes);
                xuserArea.Add(xstrokes);
                foreach (HandwritingStroke stroke in handWritingEntry.getStrokes())
                {
                    String firstStroke = String.Format("{0:yyyyMMddHHmmssfff}", stroke.getFirstStroke());
                    xstrokes.Add(new XElement(Constants.xstroke, new XAttribute(Constants.attrFirstStroke, firstStroke), stroke.ToString()));
                }
            }
        }
        /// <summary>
        /// LINQ to XML writes the bool as "true" or "false", which is what populateCheckBox
        /// compares against.
        /// </summary>
        private void serialiseCheckBox(CheckBox checkbox, XElement xpage, UserArea userArea, int i)
        {
            xpage.Add(new XElement(Constants.xuserarea, new XAttribute(Constants.attrName, getRepeatName(userArea, i)), checkbox.Checked));
        }

        private void serialiseTextBox(CustomTextBox textbox, XElement xpage, UserArea userArea, int i)
        {
            // Line breaks become this literal text; populateTextBox turns it back into line breaks
            // only for multi-line boxes.
            String value = textbox.Text.Replace("\r\n", "&#xD;&#xA;");
            xpage.Add(new XElement(Constants.xuserarea, new XAttribute(Constants.attrName, getRepeatName(userArea, i)), value));
        }
        /// <summary>
        /// Writes the attachment file names stored for pageIndex as child elements. If the area has
        /// no list for that key, the lookup throws and the images element stays empty.
        /// </summary>
        private void serialiseGalleryBox(CustomGalleryBox textbox, XElement xpage, UserArea userArea, int i)
        {
            UserArea mainUserArea = ((ControlTag)textbox.Tag).UserArea;
            XElement ximg = new XElement(Constants.ximages);
            if (mainUserArea.addedImagesDict != null)
            {
                try
                {
                    foreach (string imgAdded in mainUserArea.addedImagesDict[pageIndex])
                    {
                        ximg.Add(new XElement(Constants.ximage, imgAdded));
                    }
                }
                catch { }
            }
            xpage.Add(new XElement(Constants.xuserarea, new XAttribute(Constants.attrName, getRepeatName(userArea, i)), ximg));
        }

        /// <summary>
        /// Writes one element per radio button in the group panel whose name starts with the
        /// panel's name. Every element uses the same row name for userArea.
        /// </summary>
        private void serialiseRadioButtonGroup(Panel parent, XElement xpage, UserArea userArea, int i)
        {
            foreach (Control control in parent.Controls)
            {
                if (typeof(RadioButton).Equals(control.GetType()))
                {
                    if (control.Name.StartsWith(parent.Name))
                    {
                        RadioButton button = (RadioButton)control;
                        ControlTag controlTag = (ControlTag)control.Tag;

                        if (controlTag.UserArea != null)
                        {
                            xpage.Add(new XElement(Constants.xuserarea, new XAttribute(Constants.attrName, getRepeatName(userArea, i)), button.Checked));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills controls from parentElement. Rows are numbered by the order of the repeat_child
        /// elements, not by their index attribute. Names with no matching control are skipped.
        /// </summary>
        private void populateControlsAndLoadAttachedImages()
        {
            if (parentElement == null)
            {
                return;
            }
            int i = -1;
            foreach (XElement xrepeatChild in parentElement.Elements(Constants.repeat_child))
            {
                i = i + 1;

                foreach (XElement xuserArea in xrepeatChild.Elements(Constants.xuserarea))
                {
                    // The stored name is the row name written by serialisation. getRepeatLocalName
                    // turns it into the control's Name.
                    string name = xuserArea.Attribute(Constants.attrName).Value;

                    String localName = repeatGroup.getRepeatLocalName(name, i);
                    Control control = findControl(localName);
                    if (control != null)
                    {
                        switch (control.GetType().FullName)
                        {
                            case "DataManager.DrawPanel":
                                populateDrawingPanel((Panel)control, xuserArea);
                                break;
                            case "System.Windows.Forms.Panel":
                                populateDrawingPanel((Panel)control, xuserArea);
                                break;
                            case "System.Windows.Forms.CheckBox":
                                populateCheckBox((CheckBox)control, xuserArea);
                                break;

                            case "System.Windows.Forms.TextBox":
                                populateTextBox((CustomTextBox)control, xuserArea);
                                break;
                            case "DataManager.CustomTextBox":
                                populateTextBox((CustomTextBox)control, xuserArea);
                                break;
                            case "DataManager.CustomGalleryBox":
                                populateGalleryBox((CustomGalleryBox)control, xuserArea);
                                break;
                            case "System.Windows.Forms.RadioButton":
                                populateRadioButton((RadioButton)control, xuserArea);
                                break;
                        }

                    }
                }
            }
        }

        private void populateCheckBox(CheckBox control, XElement xuserArea)
        {
            string value = xuserArea.Value;
            // Only the exact text "true" checks the box; any other value unchecks it.
            control.Checked = "true".Equals(value);
        }

        /// <summary>
        /// Sets the box text and, for required areas, records the value so that the required colour
        /// logic treats the box as filled once.
        /// </summary>
        private void populateTextBox(CustomTextBox control, XElement xuserArea)
        {
            string value = xuserArea.Value;
            if (control.Multiline && !string.Empty.Equals(value))
            {
                value = value.Replace("&#xD;&#xA;", "\r\n");
            }
            control.Text = value;
            UserArea userArea = ((ControlTag)control.Tag).UserArea;
            if (userArea != null && userArea.getMRequired())
            {
                // Marks required boxes that loaded a value; loading the same name again overwrites
                // the entry.
                textBoxValues[control.Name] = value;
            }
        }

        /// <summary>
        /// Loads the attachment list of one box and stores it under pageIndex. The count button
        /// shows the loaded count and the tooltips show the stored list's count.
        /// </summary>
        private void populateGalleryBox(CustomGalleryBox control, XElement xuserArea)
        {
            UserArea mainUserArea = ((ControlTag)control.Tag).UserArea;
            XElement ximages = xuserArea.Element(Constants.ximages);

            // parse the element to get the list of values.
            // add it to the dictionary
            // set the number of images at the button
            if (mainUserArea.addedImagesDict == null)
            {
                mainUserArea.addedImagesDict = new Dictionary<int, List<string>>();
            }
            List<string> imageValue = new List<string>();
            foreach (XElement imgElements in ximages.Elements(Constants.ximage))
            {
                imageValue.Add(imgElements.Value);
            }
            // The list is created just above, so this branch always runs, even when the list is
            // empty.
            if (imageValue != null)
            {
                control.btn.Text = imageValue.Count.ToString() + "-attachments";
            }
            else
            {
                control.btn.Text = "0-attachments";
            }
            try
            {
                // If pageIndex already has a list, Add throws, the existing list stays and the
                // tooltips show its count.
                mainUserArea.addedImagesDict.Add(pageIndex, imageValue);
            }
            catch
            {
            }
            this.toolTipGallery.SetToolTip(control.img, mainUserArea.addedImagesDict[pageIndex].Count.ToString() + " attachments");
            this.toolTipGallery.SetToolTip(control.btn, mainUserArea.addedImagesDict[pageIndex].Count.ToString() + " attachments");
            control.Invalidate();
        }

        private void populateRadioButton(RadioButton control, XElement xuserArea)
        {
            string value = xuserArea.Value;
            control.Checked = "true".Equals(value);
        }

        /// <summary>
        /// Replaces the panel's HandwritingEntry with one rebuilt from the stored strokes at the
        /// panel's current size. The control tag and the required flag are kept. A required panel
        /// with no strokes gets a border.
        /// </summary>
        private void populateDrawingPanel(Panel panel, XElement xuserArea)
        {
            int width = panel.Width;
            int height = panel.Height;
            List<XElement> xstrokes = new List<XElement>();
            if (xuserArea.Element(Constants.xstrokes) != null)
            {
                foreach (XElement xstroke in xuserArea.Element(Constants.xstrokes).Elements())
                {
                    xstrokes.Add(xstroke);
                }
            }
            Size scaledSize = new Size(width, height);
            HandwritingEntry handWritingEntry = (HandwritingEntry)panel.Tag;
            HandwritingEntry newHandwritingEntry = new HandwritingEntry(handWritingEntry.getControlTag(), panel.Name, scaledSize, xstrokes, handWritingEntry.getRequired());
            panel.Tag = newHandwritingEntry;
            if (newHandwritingEntry.getRequired() && newHandwritingEntry.getStrokes().Count == 0)
            {
                panel.BorderStyle = BorderStyle.FixedSingle;
            }
            panel.Invalidate();
            panel.Update();
        }
        private void panel1_Paint(object sender, PaintEventArgs e)
        {

        }

        private void pictureBox1_Click(object sender, EventArgs e)
        {

        }


        /// <summary>
        /// Appends one row at the next slot. It adds the picture, the controls and a delete button,
        /// then increments num_child and disables the add button once the maximum is reached.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            if (num_child >= repeatGroup.getMaxOccurs() && repeatGroup.getMaxOccurs() != 0)
               return;

            image = new PictureBox();
            image.Size = new Size(panel1.Width - 50, panel1.Width * repeatHeight / repeatWidth);
            int scroll = this.panel1.VerticalScroll.Value;
            // Same slot formula as refresh, minus the current scroll so that the new row lines up
            // while the panel is scrolled.
            image.Location = new Point(0, ((panel1.Width) * repeatHeight / repeatWidth + repeatGroup.getVerticalPadding()) * num_child + headerHeight - scroll);
            image.BackgroundImageLayout = ImageLayout.Stretch;
            image.BackgroundImage = croppedBitmap;
            panel1.Controls.Add(image);
            // Called before the increment, so the new row's index equals the old count.
            createControlsForPageInstance(repeatGroup, num_child);
            createDeleteButton(num_child);
            num_child++;
            if ((num_child >= repeatGroup.getMaxOccurs() && repeatGroup.getMaxOccurs() != 0))
                button1.Enabled = false;
        }

        /// <summary>
        /// Reloads saved values into the controls that already exist.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            populateControlsAndLoadAttachedImages();
        }

        /// <summary>
        /// Serialises every row into Tag, puts back the dictionary entries this form replaced, and
        /// closes with OK.
        /// </summary>
        private void save_Click(object sender, EventArgs e)
        {
            if ((num_child > repeatGroup.getMaxOccurs() && repeatGroup.getMaxOccurs() != 0))
            {
                MessageBox.Show("Cannot save data as maximum repeat sections is " + repeatGroup.getMaxOccurs().ToString(), "Error Saving", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Passing -1 skips no row.
            this.parentElement = CustomserialisePages(-1);
            Tag = this.parentElement;
            DialogResult = DialogResult.OK;
            RetrieveBackUp();
            Close();
        }
        /// <summary>
        /// Returns "N-name" for row index i, where N is i + 1. A non-empty repeat name removes the
        /// two characters of PageName at the position of '#' in that repeat name. Otherwise every
        /// "1-" is removed from PageName, so "1-qty" in row index 2 becomes "3-qty".
        /// </summary>
        public string getRepeatName(UserArea userArea, int i)
        {
            string pageName = userArea.PageName;
            if (userArea.getMRepeatName() != null && !userArea.getMRepeatName().Equals(""))
            {
                int m = userArea.getMRepeatName().IndexOf('#');
                pageName = pageName.Substring(0, m) + pageName.Substring(m + 2);
            }
            else if (userArea.PageName.Substring(0, 2).Equals("1-"))
            {
                pageName = pageName.Replace("1-", "");
            }
            return (i + 1).ToString() + "-" + pageName;
        }

        /// <summary>
        /// Writes each saved entry back under its name, replacing the row copy. Failures for single
        /// names are ignored and the loop continues.
        /// </summary>
        private void RetrieveBackUp()
        {
            foreach (string KeyUa in backUpDict.Keys)
            {
                try
                {
                    dictionary.Remove(KeyUa);
                    dictionary.Add(KeyUa, backUpDict[KeyUa]);
                }
                catch (Exception e)
                {

                }

            }
        }

        /// <summary>
        /// InitializeComponent never assigns this container, so it stays null and Dispose skips it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button save;
        private System.Windows.Forms.DateTimePicker dateTimePicker2;
        private System.Windows.Forms.Panel panelDate;
        private System.Windows.Forms.Button clear_date;
        private System.Windows.Forms.Button today;
        private System.Windows.Forms.Button btn_time_clear;
        private System.Windows.Forms.Button btnDateDone;
        private System.Windows.Forms.Button btnDateCancel;
        private System.Windows.Forms.DateTimePicker dateTimePicker1;
        private System.Windows.Forms.Button btnTimeOk;
        private System.Windows.Forms.Panel panelTimer;
        private System.Windows.Forms.Button btnCancelTime;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the fixed layout: a 724-wide auto-scrolling panel1 holding the hidden date and
        /// time popups, and the save and add buttons below it. The time picker uses up/down arrows,
        /// and its ValueChanged handler applies the minute step.
        /// </summary>
        private void InitializeComponent()
        {
            panel1 = new System.Windows.Forms.Panel();
            panelDate = new System.Windows.Forms.Panel();
            today = new System.Windows.Forms.Button();
            clear_date = new System.Windows.Forms.Button();
            btnDateDone = new System.Windows.Forms.Button();
            btnDateCancel = new System.Windows.Forms.Button();
            dateTimePicker2 = new System.Windows.Forms.DateTimePicker();
            panelTimer = new System.Windows.Forms.Panel();
            btn_time_clear = new System.Windows.Forms.Button();
            btnCancelTime = new System.Windows.Forms.Button();
            btnTimeOk = new System.Windows.Forms.Button();
            dateTimePicker1 = new System.Windows.Forms.DateTimePicker();
            save = new System.Windows.Forms.Button();
            button1 = new System.Windows.Forms.Button();
            panel1.SuspendLayout();
            panelDate.SuspendLayout();
            panelTimer.SuspendLayout();
            this.SuspendLayout();
            // panel1
            panel1.AutoScroll = true;
            panel1.BackColor = System.Drawing.Color.White;
            panel1.Controls.Add(panelDate);
            panel1.Controls.Add(panelTimer);
            panel1.Location = new System.Drawing.Point(0, 1);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(724, 368);
            panel1.TabIndex = 0;
            panel1.Paint += new System.Windows.Forms.PaintEventHandler(panel1_Paint);
            // panelDate
            panelDate.Controls.Add(today);
            panelDate.Controls.Add(clear_date);
            panelDate.Controls.Add(btnDateDone);
            panelDate.Controls.Add(btnDateCancel);
            panelDate.Controls.Add(dateTimePicker2);
            panelDate.Location = new System.Drawing.Point(78, 74);
            panelDate.Name = "panelDate";
            panelDate.Size = new System.Drawing.Size(228, 113);
            panelDate.TabIndex = 3;
            panelDate.Visible = false;
            // today
            today.BackColor = System.Drawing.SystemColors.MenuHighlight;
            today.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            today.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            today.Location = new System.Drawing.Point(52, 61);
            today.Name = "today";
            today.Size = new System.Drawing.Size(56, 23);
            today.TabIndex = 6;
            today.Text = "Today";
            today.UseVisualStyleBackColor = false;
            today.Click += new System.EventHandler(this.today_Click);
            // clear_date
            clear_date.BackColor = System.Drawing.SystemColors.MenuHighlight;
            clear_date.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            clear_date.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            clear_date.Location = new System.Drawing.Point(172, 61);
            clear_date.Name = "clear_date";
            clear_date.Size = new System.Drawing.Size(56, 23);
            clear_date.TabIndex = 5;
            clear_date.Text = "Clear";
            clear_date.UseVisualStyleBackColor = false;
            clear_date.Click += new System.EventHandler(this.clear_date_Click);
            // btnDateDone
            btnDateDone.BackColor = System.Drawing.SystemColors.MenuHighlight;
            btnDateDone.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            btnDateDone.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            btnDateDone.Location = new System.Drawing.Point(3, 61);
            btnDateDone.Name = "btnDateDone";
            btnDateDone.Size = new System.Drawing.Size(52, 23);
            btnDateDone.TabIndex = 2;
            btnDateDone.Text = "Done";
            btnDateDone.UseVisualStyleBackColor = false;
            btnDateDone.Click += new System.EventHandler(this.btnDateDone_Click);
            // btnDateCancel
            btnDateCancel.BackColor = System.Drawing.SystemColors.MenuHighlight;
            btnDateCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            btnDateCancel.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            btnDateCancel.Location = new System.Drawing.Point(114, 61);
            btnDateCancel.Name = "btnDateCancel";
            btnDateCancel.Size = new System.Drawing.Size(56, 23);
            btnDateCancel.TabIndex = 1;
            btnDateCancel.Text = "Cancel";
            btnDateCancel.UseVisualStyleBackColor = false;
            btnDateCancel.Click += new System.EventHandler(this.btnDateCancel_Click);
            // dateTimePicker2
            dateTimePicker2.CalendarFont = new System.Drawing.Font("Verdana", 14.25F, System.Drawing.FontStyle.Bold);
            dateTimePicker2.Font = new System.Drawing.Font("Verdana", 14.25F, System.Drawing.FontStyle.Bold);
            dateTimePicker2.Location = new System.Drawing.Point(13, 20);
            dateTimePicker2.Name = "dateTimePicker2";
            dateTimePicker2.Size = new System.Drawing.Size(174, 31);
            dateTimePicker2.TabIndex = 0;
            // panelTimer
            panelTimer.BackColor = System.Drawing.SystemColors.InactiveCaptionText;
            panelTimer.BackgroundImageLayout = ImageLayout.Center;
            panelTimer.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            panelTimer.Controls.Add(btn_time_clear);
            panelTimer.Controls.Add(btnCancelTime);
            panelTimer.Controls.Add(btnTimeOk);
            panelTimer.Controls.Add(dateTimePicker1);
            panelTimer.Location = new System.Drawing.Point(436, 74);
            panelTimer.Name = "panelTimer";
            panelTimer.Size = new System.Drawing.Size(200, 100);
            panelTimer.TabIndex = 3;
            panelTimer.Visible = false;
            // btn_time_clear
            btn_time_clear.BackColor = System.Drawing.SystemColors.MenuHighlight;
            btn_time_clear.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            btn_time_clear.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            btn_time_clear.Location = new System.Drawing.Point(66, 60);
            btn_time_clear.Name = "btn_time_clear";
            btn_time_clear.Size = new System.Drawing.Size(67, 23);
            btn_time_clear.TabIndex = 3;
            btn_time_clear.Text = "Clear";
            btn_time_clear.UseVisualStyleBackColor = false;
            btn_time_clear.Click += new System.EventHandler(this.btn_time_clear_Click);
            // btnCancelTime
            btnCancelTime.BackColor = System.Drawing.SystemColors.MenuHighlight;
            btnCancelTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            btnCancelTime.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            btnCancelTime.Location = new System.Drawing.Point(128, 60);
            btnCancelTime.Name = "btnCancelTime";
            btnCancelTime.Size = new System.Drawing.Size(67, 23);
            btnCancelTime.TabIndex = 2;
            btnCancelTime.Text = "Cancel";
            btnCancelTime.UseVisualStyleBackColor = false;
            btnCancelTime.Click += new System.EventHandler(this.btnCancelTime_Click);
            // btnTimeOk
            btnTimeOk.BackColor = System.Drawing.SystemColors.MenuHighlight;
            btnTimeOk.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            btnTimeOk.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            btnTimeOk.Location = new System.Drawing.Point(3, 60);
            btnTimeOk.Name = "btnTimeOk";
            btnTimeOk.Size = new System.Drawing.Size(67, 23);
            btnTimeOk.TabIndex = 1;
            btnTimeOk.Text = "Done";
            btnTimeOk.UseVisualStyleBackColor = false;
            btnTimeOk.Click += new System.EventHandler(this.btnTimeOk_Click);
            // dateTimePicker1
            dateTimePicker1.CustomFormat = "HH:mm:ss";
            dateTimePicker1.Font = new System.Drawing.Font("Verdana", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            dateTimePicker1.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            dateTimePicker1.Location = new System.Drawing.Point(30, 11);
            dateTimePicker1.Name = "dateTimePicker1";
            dateTimePicker1.ShowUpDown = true;
            dateTimePicker1.Size = new System.Drawing.Size(140, 31);
            dateTimePicker1.TabIndex = 0;
            dateTimePicker1.ValueChanged += new System.EventHandler(this.dateTimePicker1_ValueChanged);
            // save
            save.BackColor = System.Drawing.Color.FromArgb(51, 153, 51);
            save.FlatAppearance.BorderSize = 0;
            save.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            save.Location = new System.Drawing.Point(509, 372);
            save.Name = "save";
            save.Size = new System.Drawing.Size(146, 37);
            save.TabIndex = 3;
            save.Text = "save";
            save.UseVisualStyleBackColor = false;
            save.Click += new System.EventHandler(this.save_Click);
            // button1
            button1.Image = DataManager.Properties.Resources.plus_4_32;
            button1.Location = new System.Drawing.Point(676, 370);
            button1.Name = "button1";
            button1.Size = new System.Drawing.Size(39, 39);
            button1.TabIndex = 1;
            button1.UseVisualStyleBackColor = true;
            button1.Click += new System.EventHandler(this.button1_Click);
            // RepeatArea
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            ClientSize = new System.Drawing.Size(724, 411);
            this.Controls.Add(save);
            this.Controls.Add(button1);
            this.Controls.Add(panel1);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            this.Name = "RepeatArea";
            SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "RepeatArea";
            Load += new System.EventHandler(this.RepeatArea_Load);
            panel1.ResumeLayout(false);
            panelDate.ResumeLayout(false);
            panelTimer.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
