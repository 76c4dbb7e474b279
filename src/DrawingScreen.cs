using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace DataManager
{
    /// <summary>
    /// Modal dialog for drawing a handwriting area at a larger size. The area's part of the page
    /// image is shown enlarged behind the strokes. On OK, Tag holds the new HandwritingEntry; its
    /// points are kept in unscaled area units, so the caller can rebuild the small panel from them.
    /// </summary>
    public class DrawingScreen : Form
    {
        /// <summary>
        /// Width of the drawing surface in pixels; the height follows the area's aspect ratio.
        /// </summary>
        private const int DRAW_WIDTH = 800;

        /// <summary>
        /// Tall areas are limited to this height, and the width shrinks to keep the ratio.
        /// </summary>
        private const int MAX_DRAW_HEIGHT = 600;

        private readonly HandwritingEntry handwritingEntry;

        private readonly Stack<HandwritingStroke> redoStrokes = new Stack<HandwritingStroke>();

        private Bitmap background;

        private bool drawing;

        private DrawPanel drawPanel;

        private Button button_undo;

        private Button button_redo;

        private Button button_clear;

        private Button button_ok;

        private Button button_cancel;

        private FlowLayoutPanel buttonPanel;

        /// <summary>
        /// draw holds the area's strokes as written by serialisePanelNew; it may have no
        /// user_area element when the panel had no entry. image is the page image file under
        /// appdir/PAD; when it or the area's page is missing the surface has no background.
        /// </summary>
        public DrawingScreen(XElement draw, ControlTag controlTag, string image, string appdir, string name)
        {
            UserArea userArea = controlTag.UserArea;
            Size drawSize = getDrawSize(userArea);
            background = loadBackground(userArea, image, appdir);

            List<XElement> strokes = new List<XElement>();
            XElement xuserArea = draw == null ? null : draw.Element(Constants.xuserarea);
            if (xuserArea != null && xuserArea.Element(Constants.xstrokes) != null)
            {
                strokes = xuserArea.Element(Constants.xstrokes).Elements(Constants.xstroke).ToList();
            }
            handwritingEntry = new HandwritingEntry(controlTag, name, drawSize, strokes, userArea.getMRequired());

            InitializeComponent(drawSize);
            this.Text = "Drawing - " + name;
            updateButtons();
        }

        /// <summary>
        /// Example: an area 200 by 50 units gives 800 by 200 pixels; one 100 by 300 units gives
        /// 200 by 600.
        /// </summary>
        private static Size getDrawSize(UserArea userArea)
        {
            int width = Math.Max(1, userArea.getWidthUnscaled());
            int height = Math.Max(1, userArea.getHeightUnscaled());
            int drawWidth = DRAW_WIDTH;
            int drawHeight = DRAW_WIDTH * height / width;
            if (drawHeight > MAX_DRAW_HEIGHT)
            {
                drawHeight = MAX_DRAW_HEIGHT;
                drawWidth = MAX_DRAW_HEIGHT * width / height;
            }
            return new Size(Math.Max(1, drawWidth), Math.Max(1, drawHeight));
        }

        /// <summary>
        /// Crops the area from the page image, mapping layout units to image pixels through the
        /// page offset and scale as RepeatArea does. The file is read into memory so it is not
        /// left locked. Returns null when the page, the file or the crop is missing.
        /// </summary>
        private static Bitmap loadBackground(UserArea userArea, string image, string appdir)
        {
            Page page = userArea.Page;
            if (page == null || string.IsNullOrEmpty(image) || page.getScaleWidth() <= 0 || page.getScaleHeight() <= 0)
            {
                return null;
            }
            try
            {
                FileInfo file = new FileInfo(appdir + Path.DirectorySeparatorChar + "PAD" + Path.DirectorySeparatorChar + image);
                if (!file.Exists)
                {
                    return null;
                }
                using (MemoryStream stream = new MemoryStream(File.ReadAllBytes(file.FullName)))
                using (Bitmap pageBitmap = new Bitmap(stream))
                {
                    int left = (userArea.getLeftUnscaled() - page.getOffsetXUnscaled()) * pageBitmap.Width / page.getScaleWidth();
                    int top = (userArea.getTopUnscaled() - page.getOffsetYUnscaled()) * pageBitmap.Height / page.getScaleHeight();
                    int width = userArea.getWidthUnscaled() * pageBitmap.Width / page.getScaleWidth();
                    int height = userArea.getHeightUnscaled() * pageBitmap.Height / page.getScaleHeight();
                    // An area reaching past the image edge is cut to the part inside it.
                    Rectangle crop = Rectangle.Intersect(new Rectangle(left, top, width, height),
                        new Rectangle(0, 0, pageBitmap.Width, pageBitmap.Height));
                    if (crop.Width <= 0 || crop.Height <= 0)
                    {
                        return null;
                    }
                    return pageBitmap.Clone(crop, pageBitmap.PixelFormat);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void drawPanel_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            // A new stroke makes the undone strokes unreachable, as in RepeatArea.
            redoStrokes.Clear();
            drawing = true;
            handwritingEntry.addPoint(e.Location);
        }

        private void drawPanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (drawing)
            {
                handwritingEntry.addPoint(e.Location);
                drawPanel.Invalidate();
                drawPanel.Update();
            }
        }

        private void drawPanel_MouseUp(object sender, MouseEventArgs e)
        {
            if (drawing)
            {
                drawing = false;
                handwritingEntry.stopDrawing(e.Location);
                drawPanel.Invalidate();
                updateButtons();
            }
        }

        private void drawPanel_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.DrawImageUnscaled(handwritingEntry.getDisplay(), 0, 0);
        }

        /// <summary>
        /// Undo reaches the strokes the dialog was opened with as well as new ones.
        /// </summary>
        private void button_undo_Click(object sender, EventArgs e)
        {
            if (handwritingEntry.getStrokes().Count > 0)
            {
                redoStrokes.Push(handwritingEntry.pop());
                drawPanel.Invalidate();
                updateButtons();
            }
        }

        private void button_redo_Click(object sender, EventArgs e)
        {
            if (redoStrokes.Count > 0)
            {
                handwritingEntry.push(redoStrokes.Pop());
                drawPanel.Invalidate();
                updateButtons();
            }
        }

        /// <summary>
        /// Clear cannot be undone; Cancel still leaves the caller's strokes as they were.
        /// </summary>
        private void button_clear_Click(object sender, EventArgs e)
        {
            handwritingEntry.clear();
            redoStrokes.Clear();
            drawPanel.Invalidate();
            updateButtons();
        }

        private void button_ok_Click(object sender, EventArgs e)
        {
            this.Tag = handwritingEntry;
            this.DialogResult = DialogResult.OK;
            Close();
        }

        private void button_cancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            Close();
        }

        private void updateButtons()
        {
            button_undo.Enabled = handwritingEntry.getStrokes().Count > 0;
            button_redo.Enabled = redoStrokes.Count > 0;
            button_clear.Enabled = handwritingEntry.getStrokes().Count > 0;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && background != null)
            {
                background.Dispose();
                background = null;
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent(Size drawSize)
        {
            this.drawPanel = new DrawPanel();
            this.buttonPanel = new FlowLayoutPanel();
            this.button_undo = new Button();
            this.button_redo = new Button();
            this.button_clear = new Button();
            this.button_ok = new Button();
            this.button_cancel = new Button();
            base.SuspendLayout();
            this.drawPanel.Location = new Point(12, 12);
            this.drawPanel.Size = drawSize;
            this.drawPanel.Name = "drawPanel";
            this.drawPanel.BorderStyle = BorderStyle.FixedSingle;
            this.drawPanel.BackColor = Color.White;
            this.drawPanel.BackgroundImage = background;
            this.drawPanel.BackgroundImageLayout = ImageLayout.Stretch;
            this.drawPanel.Cursor = Cursors.Cross;
            this.drawPanel.MouseDown += new MouseEventHandler(this.drawPanel_MouseDown);
            this.drawPanel.MouseMove += new MouseEventHandler(this.drawPanel_MouseMove);
            this.drawPanel.MouseUp += new MouseEventHandler(this.drawPanel_MouseUp);
            this.drawPanel.Paint += new PaintEventHandler(this.drawPanel_Paint);
            initButton(this.button_undo, "button_undo", "Undo", 0, new EventHandler(this.button_undo_Click));
            this.button_undo.Image = DataManager.Properties.Resources.icon_undo;
            this.button_undo.TextImageRelation = TextImageRelation.ImageBeforeText;
            initButton(this.button_redo, "button_redo", "Redo", 1, new EventHandler(this.button_redo_Click));
            this.button_redo.Image = DataManager.Properties.Resources.icon_redo;
            this.button_redo.TextImageRelation = TextImageRelation.ImageBeforeText;
            initButton(this.button_clear, "button_clear", "Clear", 2, new EventHandler(this.button_clear_Click));
            initButton(this.button_ok, "button_ok", "OK", 3, new EventHandler(this.button_ok_Click));
            initButton(this.button_cancel, "button_cancel", "Cancel", 4, new EventHandler(this.button_cancel_Click));
            // Right to left puts OK and Cancel at the right edge, Undo, Redo and Clear after them.
            this.buttonPanel.FlowDirection = FlowDirection.RightToLeft;
            this.buttonPanel.Location = new Point(12, drawSize.Height + 20);
            this.buttonPanel.Size = new Size(Math.Max(drawSize.Width, 460), 36);
            this.buttonPanel.Name = "buttonPanel";
            this.buttonPanel.Controls.Add(this.button_cancel);
            this.buttonPanel.Controls.Add(this.button_ok);
            this.buttonPanel.Controls.Add(this.button_clear);
            this.buttonPanel.Controls.Add(this.button_redo);
            this.buttonPanel.Controls.Add(this.button_undo);
            base.ClientSize = new Size(Math.Max(drawSize.Width, 460) + 24, drawSize.Height + 64);
            base.Controls.Add(this.drawPanel);
            base.Controls.Add(this.buttonPanel);
            base.CancelButton = this.button_cancel;
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "DrawingScreen";
            base.ShowIcon = false;
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.CenterParent;
            base.ResumeLayout(false);
        }

        private static void initButton(Button button, string name, string text, int tabIndex, EventHandler click)
        {
            button.Name = name;
            button.Text = text;
            button.Size = new Size(84, 28);
            button.TabIndex = tabIndex;
            button.UseVisualStyleBackColor = true;
            button.Click += click;
        }
    }
}
