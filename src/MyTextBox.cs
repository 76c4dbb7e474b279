/*
 * Lookup text box that paints itself. On erase, and on paint with a device context, it draws the
 * part of the parent ScrollingPanel's background that lies under its user area, then its text on
 * top. The background clip is cut once from the panel's bitmap and reused for later paints. With a
 * debugger attached, the text is drawn in another color and the clip is marked with two crossing
 * lines.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace DataManager
{
	/// <summary>
	/// This is lookup control
	/// </summary>
	internal class MyTextBox : TextBox
	{
		private const int WM_GETTEXT = 0x000D;
		private const int WM_GETTEXTLENGTH = 0x000E;
		private const int WM_PAINT = 0x000F;
		private const int WM_NCPAINT = 0x0085;
		private const int WM_ERASEBKGND = 0x0014;

		private Image myBitmap;

		private const string baseName = "unknown";
		private string controlName = "unknown";

		public MyTextBox()
		{
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			this.SetStyle(ControlStyles.UserPaint, true);
			this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
		}

		protected override void WndProc(ref Message m)
		{
			// The control name is looked up on each message until a tagged user area supplies its
			// page name.
			if (baseName == controlName)
			{
				getControlName();
			}
			switch (m.Msg)
			{
				// Erase is answered here by drawing the clip and the text, and the method returns
				// without calling the base handler.
				case WM_ERASEBKGND:


					{
						Color foreColor = Color.Black;
						if (Debugger.IsAttached)
						{
							foreColor = Color.Green;
						}
						paintBackground(m.WParam, foreColor);
						return;
					}
				// These messages go straight to the base handler, the same as the default branch.
				case 0x0007:
				case 0x0008:
				case WM_GETTEXT:
				case WM_GETTEXTLENGTH:
				case 0x0020:
				case 61:
				case 0x0084:
				case WM_NCPAINT:
				case 0x0200:
				case 0x0282:
				case 0x02a3:
				case 0x2111:
					base.WndProc(ref m);
					break;
				// Paint is only drawn here when wParam carries a device context; otherwise the
				// base handles the message, so the window is validated.
				case WM_PAINT:
					if (m.WParam.ToInt32() != 0) // already painted
						// We paint text on top of the image. Otherwise we need a clipping with GetTextMetrics etc. (see http://www.codeproject.com/KB/vb/dotnetlabeltransparent.aspx)
					{
						Color foreColor = Color.Black;
						if (Debugger.IsAttached)
						{
							foreColor = Color.Bisque;
						}
						paintBackground(m.WParam, foreColor);
					}
					else
						base.WndProc(ref m);
					break;
				default:
					base.WndProc(ref m);
					break;
			}
		}

		/// <summary>
		/// Does nothing unless the parent is a ScrollingPanel with a background and no clip exists
		/// yet. The rectangle is the user area scaled to the background's width, with left and top
		/// each moved back by 32 units before scaling.
		/// </summary>
		private void clipBackground()
		{
			ScrollingPanel parent = Parent as ScrollingPanel;
			if (myBitmap == null && parent != null && parent.background != null)
			{
				ControlTag myTag = this.Tag as ControlTag;
				if (myTag != null)
				{
					UserArea ua = myTag.UserArea;
					Bitmap bg = parent.background;
					if (ua != null && bg != null)
					{
						Rectangle rect = new Rectangle(ua.getLeftMinusOffset(bg.Width), ua.getTopMinusOffset(bg.Width), ua.getWidth(bg.Width), ua.getHeight(bg.Width));
						myBitmap = bg.Clone(rect, bg.PixelFormat);
						if (Debugger.IsAttached)
						{
							using (Graphics debugGraphics = Graphics.FromImage(myBitmap))
								using (Pen redPen = new Pen(Color.Red, 4))
								{
									Point topLeft = new Point(0, 0);
									Point bottomRight = new Point(myBitmap.Width, myBitmap.Height);
									debugGraphics.DrawLine(redPen, topLeft, bottomRight);
								}
							using (Graphics debugGraphics = Graphics.FromImage(myBitmap))
								using (Pen bluePen = new Pen(Color.Blue, 2))
								{
									Point bottomLeft = new Point(0, myBitmap.Height);
									Point topRight = new Point(myBitmap.Width, 0);
									debugGraphics.DrawLine(bluePen, bottomLeft, topRight);
								}
						}
					}
				}
			}
		}

		/// <summary>
		/// The clip is stretched to the control's size; empty text stops after the background is
		/// drawn.
		/// </summary>
		private void paintBackground(IntPtr hdc, Color foreColor)
		{
			if (myBitmap == null)
			{
				clipBackground();
			}
			using (Graphics graph = Graphics.FromHdc(hdc))
			{
				if (myBitmap != null)
				{
					graph.DrawImage(myBitmap, 0, 0, Width, Height);
				}

				if (String.IsNullOrEmpty(Text))
				{
					return;
				}

				using (SolidBrush brush = new SolidBrush(foreColor))
				using (StringFormat format = new StringFormat())
					graph.DrawString(Text, Font, brush, 0, 0, format);
			}
		}

		private void getControlName()
		{
			if (Tag != null)
			{
				UserArea ua = ((ControlTag)this.Tag).UserArea;
				if (ua != null)
				{
					this.controlName = ua.PageName;
				}
			}
		}
	}
}
