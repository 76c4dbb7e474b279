/*
 * Tracks the bounding box, in unscaled page units, of one user area or of all checkboxes sharing a
 * radio prefix, and scales it the same way Page does. Page creates it with the first area and
 * calls includeControl for each later member.
 */
using System;
using System.Linq;

namespace DataManager
{
	public class UserAreaGroup
	{
		public string GroupName { get; private set; }
		
		int left;	
		int top;
		int width;
		int height;
		readonly int scaleWidth;
		private bool radioGroup;
		private bool required = false; // for the whole radio button group
		/// <summary>
		/// Only the first area is kept; later members change just the box, and they can set
		/// radioGroup or required but never clear them.
		/// </summary>
		private UserArea userArea;

		public UserAreaGroup(string GroupName, UserArea userArea)
		{
			this.GroupName = GroupName;
			this.radioGroup |= ("radiobutton".Equals(userArea.MField));
			this.top = userArea.getTopUnscaled();
			this.left = userArea.getLeftUnscaled();
			this.height = userArea.getHeightUnscaled();
			this.width = userArea.getWidthUnscaled();
			this.scaleWidth = userArea.getScaleWidth();
			required= userArea.getMRequired();
			this.userArea = userArea;
		}
		public void  includeControl(UserArea userArea)
		{ 
			this.radioGroup |= ("radiobutton".Equals(userArea.MField));
			// The box grows to the union. For example, left 10, top 20, width 30, height 10 plus
			// an area at 50, 15 sized 10 by 10 gives left 10, top 15, width 50, height 15. Right
			// and bottom are taken before top and left move, since width and height are measured
			// from the new corner.
			int right = left +width;
			int otherRight = userArea.getLeftUnscaled() + userArea.getWidthUnscaled();
			int maxRight  = Math.Max(right,otherRight);
			int bottom = top+height;
			int otherBottom = userArea.getTopUnscaled()  + userArea.getHeightUnscaled();
			int maxBottom = Math.Max(bottom,otherBottom);
			top = Math.Min(userArea.getTopUnscaled(),top);
			left = Math.Min(userArea.getLeftUnscaled(),left);
			width = maxRight-left;
			height = maxBottom-top;
			if (userArea.getMRequired())
			{
				required = true;
			}
		}
		public bool isRadioGroup()
		{ 
			return radioGroup;
		}

		public int getTop(int currentPageWidth)
		{ 
			return  (int)(getScale(currentPageWidth)*top);
		}
		public int getLeft(int currentPageWidth)
		{ 
			return  (int)(getScale(currentPageWidth)*left);
		}
		public int getWidth(int currentPageWidth)
		{ return  (int)(getScale(currentPageWidth)*width);
		}
		public int getHeight(int currentPageWidth)
		{ 
			return  (int)(getScale(currentPageWidth)*height);
		}
		public bool getRequired()
		{
			return required;
		}

		public UserArea getUserArea()
		{
			return userArea;
		}

		private float getScale(int currentPageWidth)
		{ 
			return  (float)(currentPageWidth)/(float)(scaleWidth);
		}
	}
}
