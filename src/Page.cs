/*
 * Describes one pad page: its address, background image, unscaled size and drawing-area offset,
 * scaled on request to the width the page is shown at. It also holds the page's user areas,
 * grouped into UserAreaGroups by name or, for underscore-named checkboxes, into radio groups by
 * name prefix.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace DataManager
{
	public class Page
	{
		/// <summary>
		/// Matches names such as size_small, capturing the part before the underscore, size, as the
		/// radio group key.
		/// </summary>
		private static readonly Regex REGEX = new Regex("([0-9a-zA-Z-]+)_[0-9a-zA-Z-]+");
		private readonly  bool removable;
		private readonly bool repeatable;
		readonly int scaleHeight;
		readonly int scaleWidth;
		readonly int  offsetX;
		readonly int  offsetY;
		readonly string address;
		readonly string imageFilename;
		readonly Dictionary<string, UserAreaGroup> userAreaGroup = new Dictionary<string, UserAreaGroup>();
		readonly List<UserArea> userAreas = new List<UserArea>();
		readonly List<LookupGroup> groupName = new List<LookupGroup>();
	
		public Page(string address, string imageFilename, int scaleWidth, int scaleHeight, int offsetX, int offsetY, bool removable, bool repeatable)
		{
			this.address = address;
			this.imageFilename = imageFilename;
			this.scaleWidth = scaleWidth;
			this.scaleHeight = scaleHeight;
			this.offsetX = offsetX;
			this.offsetY = offsetY;
			this.removable = removable;
			this.repeatable = repeatable;
		}




		/*
		 * checks if the page is removable or not
		 */
		public bool getRemovable()
		{
			return this.removable;
		}

		public bool getRepeatable()
		{
			return this.repeatable;
		}

		public string getAddress()
		{
			return address;
		}

		public string getImageFileName()
		{
			return imageFilename;
		}

		public int getScaleWidth()
		{
			return scaleWidth;
		}

		public int getScaleHeight()
		{
			return scaleHeight;
		}

		public int getHeight(int currentPageWidth)
		{
			// Scaled values multiply by currentPageWidth / scaleWidth and truncate. For example,
			// scaleWidth 1000 shown at 500 gives 0.5, so scaleHeight 1400 returns 700 and offsetX
			// 35 returns 17.
			return (int)(getScale(currentPageWidth)*scaleHeight);
		}

		public int getOffsetX(int currentPageWidth)
		{
			return (int)(getScale(currentPageWidth)*offsetX);
		}

		public int getOffsetY(int currentPageWidth)
		{
			return (int)(getScale(currentPageWidth)*offsetY);
		}

		public int getOffsetXUnscaled()
		{
			return offsetX;
		}

		public int getOffsetYUnscaled()
		{
			return offsetY;
		}

		public void addUserArea(UserArea userArea)
		{ 
			var matches = REGEX.Matches(userArea.PageName);
			// A matching checkbox becomes a radiobutton keyed by its name prefix and joins that
			// prefix's group, which is created on first use. If the prefix already names a
			// non-radio group, the area is left out of this page's list.
			if("checkbox".Equals(userArea.MField) && matches != null && matches.Count > 0)
			{
				userArea.MField = "radiobutton";
				string name = matches[0].Groups[1].Value;
				userArea.Key = name;
				if(userAreaGroup.ContainsKey(name))
				{ 
					UserAreaGroup group =  userAreaGroup[name];
					if(!group.isRadioGroup())
						return;
					group.includeControl(userArea);
				}
				else
				{ 
					userAreaGroup.Add(name,new UserAreaGroup(name,userArea));
				}
			}
			else
			{
				// Any other area gets a group under its own name; when that name is already taken,
				// the area is left out of userAreas.
				if(userAreaGroup.ContainsKey(userArea.PageName))
					return;
				userAreaGroup.Add(userArea.PageName,new UserAreaGroup(userArea.PageName, userArea));
			}
			userAreas.Add(userArea);
		}

		public List<UserArea> getUserAreas()
		{ 
			return userAreas;
		}

		public Dictionary<string,UserAreaGroup> getUserAreaGroups()
		{ 
			return userAreaGroup;
		}

		private float getScale(int currentPageWidth)
		{ 
			return  (float)(currentPageWidth)/(float)(scaleWidth);
		}
	}
}
