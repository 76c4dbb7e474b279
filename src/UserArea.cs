/*
 * One field region of a page: its rectangle in the unscaled coordinates of a page scaleWidth units
 * wide, plus the options it was built with. Scaled getters multiply by currentPageWidth /
 * scaleWidth, or by a scale the caller already has, and truncate to int. An area can also carry
 * its on-screen control, its lookup data, its page and lists of other areas linked to it. All of
 * these can change after construction, while the rectangle and most options cannot.
 */
using DataManager.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DataManager
{

    public class UserArea
    {
        private readonly int scaleWidth;
        private readonly int left;
        private readonly int top;
        private readonly int width;
        private readonly int height;
        private readonly string mMode;
        private readonly bool mHWR;
        private readonly bool mDialog;
        private readonly bool mBackground;
        private readonly bool mRequired;
        private readonly bool mSequence;
        private readonly String mFormula;
        private readonly int mTabOrder;
        private readonly int mIncrement;
        private LookupData LookupData;
        private readonly string tooltip;
        private readonly bool omit;
        private readonly string msource;
        private Control control;

        /// <summary>
        /// The constructor only copies its arguments into fields and properties; no value is
        /// checked or scaled.
        /// </summary>
        public UserArea(int scaleWidth, int left, int top, int width, int height, String PageName, String mMode,
            bool mHWR, bool mRequired, string tooltip,
            bool omit, bool mDefault, bool mEditable, LookupData LookupData, String mFormula, String mField,
            String msource, String time, int mTabOrder, int mIncrement, string mrepeatName, bool mDialog,
            bool mBackground, bool mSequence, string mDefaultValue)
        {
            this.scaleWidth = scaleWidth;
            this.left = left;
            this.top = top;
            this.width = width;
            this.height = height;
            this.PageName = PageName;
            this.mMode = mMode;
            this.mHWR = mHWR;
            this.mRequired = mRequired;
            this.tooltip = tooltip;
            this.omit = omit;
            this.MDefault = mDefault;
            this.mEditable = mEditable;
            this.MField = mField;
            this.mFormula = mFormula;
            this.time = time;
            this.LookupData = LookupData;
            this.msource = msource;
            this.mTabOrder = mTabOrder;
            this.mIncrement = mIncrement;
            this.mRepeatName = mrepeatName;
            this.mDialog = mDialog;
            this.mBackground = mBackground;
            this.mSequence = mSequence;
            this.MDefaultValue = mDefaultValue;

        }

        /// <summary>
        /// The left edge is moved back by 32 units before scaling, so left 100 at twice the scale
        /// gives 136; areas closer to the edge than 32 give negative values.
        /// </summary>
        public int getLeftMinusOffset(int currentPageWidth)
        {
            return (int)(getScale(currentPageWidth) * (left - 32));
        }

        /// <summary>
        /// Unlike getLeftMinusOffset, no offset is applied; this matches the x that getTopLeft
        /// gives when both offsets are zero.
        /// </summary>
        public int getLeft(int currentPageWidth)
        {
            return (int)(getScale(currentPageWidth) * left);
        }

        /// <summary>
        /// Takes a scale computed by the caller instead of a page width, so no division by
        /// scaleWidth happens here.
        /// </summary>
        public int getLeft(float pageScale)
        {
            return (int)(pageScale * left);
        }

        public int getLeftUnscaled()
        {
            return left;
        }

        public int getTopMinusOffset(int currentPageWidth)
        {
            return (int)(getScale(currentPageWidth) * (top - 32));
        }

        /// <summary>
        /// The offsets are subtracted after scaling, so they are in screen pixels; the ref
        /// parameters are only read.
        /// </summary>
        public Point getTopLeft(ref int currentPageWidth, ref int topOffset, ref int leftOffset)
        {
            var scale = getScale(currentPageWidth);
            return new Point(
                                (int)(scale * left - leftOffset),
                                (int)(scale * top - topOffset)
                            );
        }
        public int getTop(float currentScale)
        {
            return (int)(currentScale * top);
        }

        public int getTop(int currentPageWidth)
        {
            return (int)(getScale(currentPageWidth) * top);
        }

        public int getTopUnscaled()
        {
            return top;
        }

        /// <summary>
        /// Width and height are each scaled and truncated on their own, so width 33 at scale 0.5
        /// gives 16.
        /// </summary>
        public Size getScaledSize(ref int currentPageWidth)
        {
            return new Size(getWidth(currentPageWidth), getHeight(currentPageWidth));
        }

        public int getWidth(int currentPageWidth)
        {
            // A width of 200 on a page designed 1000 wide and shown 600 wide gives 120.
            return (int)(getScale(currentPageWidth) * width);
        }

        public int getWidth(float pageScale)
        {
            return (int)(pageScale * width);
        }

        public int getWidthUnscaled()
        {
            return width;
        }

        public int getHeight(int currentPageWidth)
        {
            return (int)(getScale(currentPageWidth) * height);
        }

        public int getHeight(float pageScale)
        {
            return (int)(pageScale * height);
        }

        public int getHeightUnscaled()
        {
            return height;
        }

        /// <summary>
        /// This could be a normal data page name, such as "General", or the _ContinuePageName member
        /// of thefirst instance
        /// page's meta data (e.g. "General:" + "00003")
        /// </summary>
        public string PageName { get; private set; }

        public String getMMode()
        {
            return mMode;
        }

        public bool getMHWR()
        {
            return mHWR;
        }

        public bool getMDialog()
        {
            return mDialog;
        }

        public bool getMBackground()
        {
            return mBackground;
        }

        public Boolean getMRequired()
        {
            return mRequired;
        }

        public String getMFormula()
        {
            return mFormula;
        }

        public Boolean MDefault { get; private set; }

        public bool mEditable { get; private set; }

        public int getScaleWidth()
        {
            return scaleWidth;
        }

        public string time { get; private set; }

        public string getTime()
        {
            return time;
        }

        public string mRepeatName { get; private set; }

        public int getMTabOrder()
        {
            return mTabOrder;
        }

        public int getMIncrement()
        {
            return mIncrement;
        }

        public string Key { get; set; }

        public string MField { get; set; }

        public string MDefaultValue { get; private set; }

        public string getTooltip()
        {
            return tooltip;
        }

        public Boolean getOmit()
        {
            return omit;
        }

        public String getMSource()
        {
            return msource;
        }

        public Page Page { get; set; }

        public String getMRepeatName()
        {
            return mRepeatName;
        }

        /// <summary>
        /// Outside this class, the repeat name can change only through this method.
        /// </summary>
        public void setMRepeatName(string repeatName)
        {
            this.mRepeatName = repeatName;
        }

        /// <summary>
        /// Holds the areas added through addtoTField; Add keeps duplicates.
        /// </summary>
        private readonly List<UserArea> tField = new List<UserArea>();

        public void addtoTField(UserArea ua)
        {
            tField.Add(ua);
        }

        /// <summary>
        /// Returns the live list, so changes made by a caller show up in this area.
        /// </summary>
        public List<UserArea> gettField()
        {
            return tField;
        }

        /// <summary>
        /// Filled by both addtoFieldTime and addtoFieldTimemm, which do the same thing;
        /// getFieldTime returns the live list.
        /// </summary>
        private readonly List<UserArea> FieldTime = new List<UserArea>();

        public void addtoFieldTimemm(UserArea ua1)
        {
            FieldTime.Add(ua1);
        }

        public void addtoFieldTime(UserArea ua1)
        {
            FieldTime.Add(ua1);
        }

        public List<UserArea> getFieldTime()
        {
            return FieldTime;
        }

        /// <summary>
        /// Has no initializer, so it stays null until a caller assigns it.
        /// </summary>
        public Dictionary<int, List<string>> addedImagesDict;

        private readonly List<string> tFormulaField = new List<string>();

        public void addtoFormulaField(String ua)
        {
            tFormulaField.Add(ua);
        }

        public Boolean getSequence()
        {
            return mSequence;
        }

        /// <summary>
        /// Both operands are floats, so a scaleWidth of zero gives infinity or NaN instead of a
        /// divide-by-zero exception. A page width of 500 over a scaleWidth of 1000 gives 0.5.
        /// </summary>
        private float getScale(int currentPageWidth)
        {
            return (float)currentPageWidth / (float)scaleWidth;
        }

        public Control getControl()
        {
            return control;
        }

        public void setControl(Control control)
        {
            this.control = control;
        }

        public void setLookupData(LookupData ld)
        {
            LookupData = ld;
        }

        /// <summary>
        /// Returns whatever the constructor or setLookupData stored last, which can be null.
        /// </summary>
        public LookupData getLookupData()
        {
            return LookupData;
        }

        /// <summary>
        /// Shows the unscaled rectangle and a few options; no page width is involved.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                                "[UserArea MField: {0}, MMode: {1}, left: {2}, top: {3}, width: {4}, height: {5}, PageName: {6}, Tooltip: {7}, omit: {8} ]",
                                MField, mMode, left, top, width, height, PageName, tooltip, omit);
        }
    }
}
