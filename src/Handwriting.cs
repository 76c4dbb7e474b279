/*
 * Captures freehand strokes for one form field and keeps a bitmap that shows them.
 * HandwritingEntry holds a stack of HandwritingStroke objects plus the display bitmap. Mouse input
 * goes through addPoint and stopDrawing, which draw each new segment straight onto the bitmap
 * while the stroke converts and stores the point in the user area's unscaled units. Full redraws
 * in updateDisplay scale the stored points back to the current bitmap width, so resize, undo
 * through pop and reload from saved XML all rebuild the picture from stroke data. A required field
 * with no strokes shows a filled background, which is swapped for a blank bitmap once drawing
 * starts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace DataManager
{
    internal class HandwritingEntry
    {
        private readonly string name;

        /// <summary>
        /// The stroke being drawn. It is null between strokes, so the next addPoint begins a new
        /// one.
        /// </summary>
        private HandwritingStroke current;

        /// <summary>
        /// Previous point in display coordinates, used as the start of the next incrementally drawn
        /// segment.
        /// </summary>
        private Point lastPoint = Point.Empty;

        private Bitmap display;

        private Size size;

        private readonly ControlTag tag;

        private readonly UserArea userArea;

        private readonly bool required;

        private readonly Stack<HandwritingStroke> strokes = new Stack<HandwritingStroke>();

        public HandwritingEntry(ControlTag tag, string name, Size size, bool required)
        {
            this.tag = tag;
            userArea = tag.UserArea;
            this.name = name;
            this.size = size;

            InitDrawingArea(required, false);

            this.required = required;
        }

        /// <summary>
        /// Rebuilds an entry from saved stroke elements. Each element's text is the point list, and
        /// its first-stroke attribute is a timestamp in yyyyMMddHHmmssfff form; the current time is
        /// used when that timestamp does not parse.
        /// </summary>
        public HandwritingEntry(ControlTag tag, string name, Size size, List<XElement> strokeXml, bool required)
        {
            this.tag = tag;
            userArea = tag.UserArea;
            this.name = name;
            this.size = size;

            InitDrawingArea(required, strokeXml.Count != 0);

            this.required = required;

            foreach (var stroke in strokeXml)
            {
                var dateString = stroke.Attribute(Constants.attrFirstStroke).Value;
                var points = stroke.Value;

                DateTime parsedDate;
                if (!DateTime.TryParseExact(dateString, "yyyyMMddHHmmssfff", null, System.Globalization.DateTimeStyles.None, out parsedDate))
                {
                    parsedDate = DateTime.Now;
                }

                strokes.Push(new HandwritingStroke(this, parsedDate, points));
            }

            updateDisplay();
        }

        /// <summary>
        /// Replaces the display bitmap: a filled required background when the field is required and
        /// empty, otherwise a blank one. Callers that drop strokes must run this before
        /// updateDisplay, because updateDisplay only draws over the existing bitmap and never
        /// erases.
        /// </summary>
        private void InitDrawingArea(bool required, bool hasData)
        {
            if (required && !hasData)
            {
                createRequiredTextBox();
            }
            else
            {
                createBlankTextBox();
            }
        }

        public UserArea getUserArea()
        {
            return userArea;
        }

        public ControlTag getControlTag()
        {
            return tag;
        }

        public Size getCurrentSize()
        {
            return size;
        }

        public string getName()
        {
            return name;
        }

        public Bitmap getDisplay()
        {
            return display;
        }

        public bool getRequired()
        {
            return required;
        }

        public List<HandwritingStroke> getStrokes()
        {
            var temp = new List<HandwritingStroke>();
            temp.AddRange(strokes);
            // Oldest first, the order the constructor pushes saved strokes back in.
            temp.Reverse();
            return temp;
        }

        /// <summary>
        /// Undo of the newest stroke. Stack.Pop throws InvalidOperationException when no strokes
        /// remain. The bitmap is rebuilt so the removed stroke disappears, returning to the
        /// required background if the stack is now empty.
        /// </summary>
        public HandwritingStroke pop()
        {
            var popped = strokes.Pop();

            InitDrawingArea(required, strokes.Count > 0);

            updateDisplay();

            return popped;
        }

        /// <summary>
        /// Nothing is erased here, so the redraw paints all strokes again over the ones already
        /// shown.
        /// </summary>
        public void push(HandwritingStroke stroke)
        {
            strokes.Push(stroke);

            current = null;

            updateDisplay();
        }

        public void addPoint(Point newPoint)
        {
            var newStroke = false;

            if (current == null)
            {
                current = new HandwritingStroke(this);
                strokes.Push(current);

                newStroke = true;
            }

            // The first stroke of a required field swaps the filled background for a blank bitmap.
            // Its opening point draws nothing, because a segment needs two points.
            if (newStroke && required && strokes.Count == 1)
            {
                createBlankTextBox();
            }

            if (!newStroke)
            {
                using (var graphics = Graphics.FromImage(display))
                {
                    using (var pen = new Pen(Color.Black, 1f))
                    {
                        // Only the new segment is drawn, in raw display coordinates, instead of
                        // redrawing every stroke.
                        graphics.DrawLine(pen, lastPoint.X, lastPoint.Y, newPoint.X, newPoint.Y);
                    }
                }
            }

            lastPoint = newPoint;
            current.addPoint(newPoint);
        }

        /// <summary>
        /// Stores the final point and clears current, so the next addPoint starts a new stroke.
        /// </summary>
        public void stopDrawing(Point finalPoint)
        {
            current.addPoint(finalPoint);
            current = null;
        }

        public void clear()
        {
            strokes.Clear();
            InitDrawingArea(required, false);
            updateDisplay();
        }

        /// <summary>
        /// Disposes the old bitmap and builds one at the new size, with pink made transparent.
        /// updateDisplay then scales the stored strokes to the new width.
        /// </summary>
        public void resize(Size newSize)
        {
            size.Width = newSize.Width;
            size.Height = newSize.Height;

            if (display != null)
            {
                display.Dispose();
            }
            display = new Bitmap(newSize.Width, newSize.Height);
            display.MakeTransparent(Color.Pink);

            updateDisplay();
        }

        private void createRequiredTextBox()
        {
            if (display != null)
            {
                display.Dispose();
            }

            display = new Bitmap(size.Width, size.Height);
            using (var graphics = Graphics.FromImage(display))
            {
                using (var brush = new SolidBrush(Constants.REQUIRED_BACKGROUND))
                {
                    graphics.FillRectangle(brush, 0, 0, size.Width, size.Height);
                }
            }
        }

        private void createBlankTextBox()
        {
            if (display != null)
            {
                display.Dispose();
            }

            display = new Bitmap(size.Width, size.Height);
        }

        private void updateDisplay()
        {
            using (var graphics = Graphics.FromImage(display))
            {
                using (var pen = new Pen(Color.Black, 1f))
                {
                    foreach (var stroke in strokes)
                    {
                        var start = true;
                        var prior = Point.Empty;
                        foreach (var point in stroke.getPoints())
                        {
                            // Stored points are in unscaled user-area units, and both axes are
                            // scaled by the width ratio so shapes keep their proportions. With an
                            // unscaled width of 400 and a display width of 200, the stored point
                            // (200,100) is drawn at (100,50).
                            var scaledX = (int)((float)point.X * size.Width / userArea.getWidthUnscaled());
                            var scaledY = (int)((float)point.Y * size.Width / userArea.getWidthUnscaled());

                            if (start)
                            {
                                start = false;
                            }
                            else
                            {
                                graphics.DrawLine(pen, prior.X, prior.Y, scaledX, scaledY);
                            }

                            prior = new Point(scaledX, scaledY);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// One continuous stroke. Its points are kept in unscaled units, and its first-stroke time
    /// defaults to the moment the object is created.
    /// </summary>
    internal class HandwritingStroke
    {
        private readonly List<Point> points = new List<Point>();

        private readonly HandwritingEntry parent;

        private readonly DateTime firstStroke = DateTime.Now;

        /// <summary>
        /// Matches each "x,y" digit pair, which is the form ToString writes, so a saved stroke
        /// parses back to the same points. Separators between pairs are ignored.
        /// </summary>
        private const string pattern = @"(\d+)\,(\d+)";

        public HandwritingStroke(HandwritingEntry parent)
        {
            this.parent = parent;
        }

        public HandwritingStroke(HandwritingEntry parent, DateTime firstStroke, string input)
        {
            this.parent = parent;
            this.firstStroke = firstStroke;

            var regex = new Regex(pattern);
            for (var match = regex.Match(input); match.Success; match = match.NextMatch())
            {
                var px = Convert.ToInt32(match.Groups[1].Value);
                var py = Convert.ToInt32(match.Groups[2].Value);

                points.Add(new Point(px, py));
            }
        }

        public void addPoint(Point newPoint)
        {
            // scale points to writing image scale
            var adjustedX = (int)((float)newPoint.X * parent.getUserArea().getWidthUnscaled() / parent.getCurrentSize().Width);
            // This is the inverse of updateDisplay's scaling and also uses the width ratio for
            // both axes. With an unscaled width of 400 and a display width of 200, mouse point
            // (100,50) becomes (200,100); the int cast truncates any fraction.
            var adjustedY = (int)((float)newPoint.Y * parent.getUserArea().getWidthUnscaled() / parent.getCurrentSize().Width);

            newPoint.X = adjustedX;
            newPoint.Y = adjustedY;

            checkAndAddPoint(newPoint);
        }

        public List<Point> getPoints()
        {
            return points;
        }

        public DateTime getFirstStroke()
        {
            return firstStroke;
        }

        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            foreach (var point in points)
            {
                sb.Append(point.X);
                sb.Append(",");
                sb.Append(point.Y);
                sb.Append(":");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Once at least three points are stored, drops the previous point when it adds nothing to
        /// the line. That covers straight vertical or horizontal runs, a one-pixel step corner, and
        /// a repeated point. For example, with (5,1),(5,2) stored, adding (5,3) removes (5,2), so a
        /// run keeps only its end points.
        /// </summary>
        private void checkAndAddPoint(Point point3)
        {
            if (points.Count > 2)
            {
                var point2 = points[points.Count - 1];
                var point1 = points[points.Count - 2];

                if (point1.X == point2.X && point2.X == point3.X)
                {
                    points.RemoveAt(points.Count - 1);
                }
                else if (point1.Y == point2.Y && point2.Y == point3.Y)
                {
                    points.RemoveAt(points.Count - 1);
                }
                else if (point1.Y == point2.Y && point2.X == point3.X && Math.Abs(point3.X - point1.X) == 1
                    && Math.Abs(point3.Y - point1.Y) == 1)
                {
                    // Step corner: a horizontal move then a vertical move, with a net change of
                    // one in each axis. (3,3),(4,3),(4,4) drops (4,3), leaving a single diagonal
                    // step.
                    points.RemoveAt(points.Count - 1);
                }
                else if (point1.Equals(point2) || point2.Equals(point3))
                {
                    points.RemoveAt(points.Count - 1);
                }
            }

            points.Add(point3);
        }
    }
}
