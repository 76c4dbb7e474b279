/*
 * Double-buffered panel whose stretched background is the image of one page, chosen by index from
 * the save file's page instances. The background is built in the constructor and rebuilt by
 * addImage. getScaleWidth and getScaleHeight return the image's pixel size. MyTextBox reads the
 * background bitmap to cut out the part that lies behind a field.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace DataManager
{
    internal sealed class ScrollingPanel : Panel
    {
        private readonly IList<PageInstance> pages;
        private readonly string _appdir;
        private int scaleWidth;
        private int scaleHeight;
        private int index;

        /// <summary>
        /// The page list is read before paint_to_Image runs, since that method looks up the page at
        /// index.
        /// </summary>
        public ScrollingPanel(SaveFileProperties saveFileProperties, string appdir, int targetWidth, int index = 0)

        {
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);

            DoubleBuffered = true;
            Location = new Point(0, 28);
            Width = targetWidth;
            pages = saveFileProperties.getPageInstances();
            _appdir = appdir;
            this.index = index;
            paint_to_Image();
        }


        /// <summary>
        /// Rebuilds the background, then repaints at once.
        /// </summary>
        public void addImage()
        {
            paint_to_Image();
            Invalidate();
            Refresh();
        }

        public Bitmap background { get; private set; }

        private void paint_to_Image()
        {
            Dictionary<string, Image> images = new Dictionary<string, Image>();
            int totalWidth = this.Width;
            int totalHeight = 0;


            Graphics backgroundGraphic = null;
            try
            {
                PageInstance pageInstance = pages[index];
                var pageFileName = pageInstance.getPage().getImageFileName();
                // The page image is looked for first under its own file name in the PAD folder,
                // then as the page address with a .png extension. If neither exists, a message is
                // shown and the panel keeps whatever background it had.
                FileInfo fi = new FileInfo(_appdir + Path.DirectorySeparatorChar + "PAD" + Path.DirectorySeparatorChar + pageFileName);
                if (!fi.Exists)
                {
                    fi = new FileInfo(_appdir + Path.DirectorySeparatorChar + "PAD" + Path.DirectorySeparatorChar + pageInstance.getAddress() + ".png");
                    if (!fi.Exists)
                    {
                        MessageBox.Show(String.Format(
                            "Could not find the page image for address {0}{1} defined in the pad file.{1}{1}The background cannot be displayed.",
                            pageInstance.getAddress(), Environment.NewLine));
                        return;    
                    }
                }

                if (!images.ContainsKey(pageFileName))
                {
                    Image img = Image.FromFile(fi.FullName);
                    scaleWidth = img.Width;
                    images.Add(pageFileName, img);      
                }

                totalHeight += images[pageFileName].Height;

                scaleHeight = totalHeight;

                if (scaleHeight == 0)
                {
                    MessageBox.Show(String.Format("Could not find the image for for this form.{0}{0}The background cannot be displayed.", Environment.NewLine));
                    return;
                }
                // The height keeps the image's aspect ratio at the panel's width, so a 1000 by
                // 1400 image on a 500-wide panel gives a height of 700.
                Height = (int)((float)(totalHeight * this.Width) / (float)scaleWidth);
                // The background bitmap keeps the image's own pixel size; stretching does the
                // scaling on screen. A background built before is released first.
                if (background != null) background.Dispose();
                background = new Bitmap(scaleWidth, scaleHeight);
                backgroundGraphic = Graphics.FromImage(background);
                // The single page is drawn at the top of the bitmap at its own size, so
                // totalHeight restarts at zero.
                totalHeight = 0;
                {
                    pageInstance = pages[index];
                    pageFileName = pageInstance.getPage().getImageFileName();

                  
                    Image image = images[pageFileName];

                    backgroundGraphic.DrawImage(image, 0, totalHeight, image.Width, image.Height);

                    totalHeight += images[pageFileName].Height;
                }
               

                // The loaded images are released once drawn, since the background bitmap now holds
                // the drawn pixels.
                foreach (Image i in images.Values)
                    i.Dispose();

                GC.Collect();
              }
            finally
            {
                // The drawing surface is released even when a missing image ends the method early.
                if (backgroundGraphic != null) backgroundGraphic.Dispose();
            }
            BackgroundImage = background;
            BackgroundImageLayout = ImageLayout.Stretch;
        }

        public int getScaleHeight()
        {
            return scaleHeight;
        }

        public int getScaleWidth()
        {
            return scaleWidth;
        }
    }
}
