/*
 * Builds a FormData from two XML files in the PAD folder under the application directory. read
 * first loads the optional autocomplete file into defaults, groups and lookups. It then loads the
 * pad file's pages and their user areas, and finally links each area named in a formula to the
 * area that holds the formula. readUserArea turns one user-area element into a UserArea, starting
 * from page-wide values and applying the element's own entries. Lookups must already be in
 * FormData when user areas are read, because each area picks up its LookupData by name at that
 * point.
 */
using System;
using System.Xml.Linq;
using System.IO;
using System.Text.RegularExpressions;

namespace DataManager
{
	class PadReader
	{
		private readonly string padFilename;
		private System.IO.DirectoryInfo paddir;
		private string autocompleteFile;

		public PadReader(FormProperties formProperties,System.IO.DirectoryInfo appdir)
		{
			autocompleteFile = formProperties.getAutoFileName();

			var padfiles = formProperties.getPadfiles();
			// Only the first name in the pad file list is read; an empty list makes the
			// constructor throw.
			padFilename = padfiles[0];

			// Both files are resolved inside the PAD subfolder of appdir, joined with the platform
			// separator.
			paddir = new System.IO.DirectoryInfo(appdir.FullName+ System.IO.Path.DirectorySeparatorChar+"PAD");
		}


		public FormData read()
		{
			FormData formdata = new FormData();
			XElement xLookupdata;
			// first read autocomplete file. 
			try
			{ 
				// An empty autocomplete name skips this block. Any exception inside it is
				// swallowed by the catch, such as a missing file, malformed XML, an absent
				// attribute or a repeated name; entries added before the failure stay in FormData
				// and the rest of the file is skipped.
				if(autocompleteFile != "")
				{
					xLookupdata =  System.Xml.Linq.XDocument.Load(paddir.FullName+ System.IO.Path.DirectorySeparatorChar+autocompleteFile).Element(Constants.xLookup_data);

					if(xLookupdata.Element(Constants.xDefaults) != null)
					{
						foreach (var xDefault in xLookupdata.Element(Constants.xDefaults).Elements(Constants.xdefault))
						{
							string name = xDefault.Attribute(Constants.attrName).Value;
							// Every child of a default element becomes a LookupDefault under that
							// element's name, so two children under one name throw on the repeated
							// key.
							foreach (var xDefaultValue in xDefault.Elements())
							{ 
								formdata.addLookupDefault(new LookupDefault(name,xDefaultValue.Value));
							}
						}
					}

					// Groups are loaded before lookups because lookups and targets resolve group
					// names through FormData as they are read.
					if(xLookupdata.Element(Constants.xGroups) != null)
					{
						foreach (var xuserGroup in xLookupdata.Element(Constants.xGroups).Elements(Constants.xGroup))
						{ 
							LookupGroup group = new LookupGroup(xuserGroup.Attribute(Constants.attrName).Value);
							foreach (var xGroupValue in xuserGroup.Elements())
							{ 
								var displayAtt = xGroupValue.Attribute(Constants.xdisplay);
								// The display attribute is optional and stays null when absent, so
								// getStringToDisplay falls back to the value.
								string display = displayAtt == null ? null : displayAtt.Value;
								AutoCompleteValue.Type type;
								// The child's element name picks the entry type; any name other
								// than value, default or source becomes a plain value.
								switch(xGroupValue.Name.ToString())
								{
										case "value":
											type = AutoCompleteValue.Type.Value;
											break;
										case "default":
											type = AutoCompleteValue.Type.Default;
											break;
										case "source":
											type = AutoCompleteValue.Type.Source;
											break;
										default:
											type = AutoCompleteValue.Type.Value;
											break;
								}
								group.addValue(new AutoCompleteValue(xGroupValue.Value,display,type));
							}
							formdata.addLookupGroup(group);
						}
					}

					if(xLookupdata.Element(Constants.xLookups) != null)
					{
						foreach (var xLookup in xLookupdata.Element(Constants.xLookups).Elements(Constants.xLookUp))
						{ 
							// The lookup is keyed by its user-area attribute, which readUserArea
							// later matches against each area's name.
							string uaName = xLookup.Attribute(Constants.xUser_area).Value;
							LookupData data = new LookupData(uaName);
							if(xLookup.Attribute(Constants.xLookUpgroupName) != null)
							{ 
								string groupName = xLookup.Attribute(Constants.xLookUpgroupName).Value;
								if(formdata.hasLookupGroup(groupName))
								{ 
									data.setGroup(formdata.getLookupGroup(groupName));
								}
							}
							bool constrained = false;
							if(xLookup.Attribute(Constants.xConstrained) != null)
							{ 
								// Convert.ToBoolean accepts true or false in any letter case;
								// other text throws FormatException, which ends the autocomplete
								// read.
								constrained = System.Convert.ToBoolean(xLookup.Attribute(Constants.xConstrained).Value);
							}
							data.setConstrained(constrained);
							// XElement.Value joins all descendant text, so text inside target
							// children is part of this value.
							data.addValue(xLookup.Value);
							foreach (var xTarget in xLookup.Elements(Constants.xtarget))
							{ 
								LookupTarget target = new LookupTarget();
								// Each target needs group and user-area attributes; a group name
								// that was not loaded leaves the target's group null, but the
								// target is still added.
								string groupName = xTarget.Attribute(Constants.xLookUpgroupName).Value;
								if(formdata.hasLookupGroup(groupName))
								{ 
									target.setGroup(formdata.getLookupGroup(groupName));
								}
								string uAreaName = xTarget.Attribute(Constants.xUser_area).Value;
								target.setUAName(uAreaName);
								data.addTarget(target);
							}
							formdata.addLookupData(uaName,data);
						}
					}

				}
			}
			catch(Exception)
			{
			}


			// The pad file is read outside the try, so a missing file or a missing pages, layout
			// or drawing-area element propagates to the caller.
			foreach (var xPage in System.Xml.Linq.XDocument.Load(paddir.FullName+ System.IO.Path.DirectorySeparatorChar+padFilename).Element(Constants.xpad).Element(Constants.xpages).Elements(Constants.xpage))
			{
				bool removable = false;
				bool repeatable = false;
				string address = xPage.Attribute(Constants.attrAddress).Value;
				string image = xPage.Element(Constants.xlayout).Attribute(Constants.attrImage).Value;
				// Layout width and height are the page's unscaled size, and the drawing-area left
				// and top become its offsets; each must parse as an integer or Convert.ToInt32
				// throws.
				int scaleWidth = System.Convert.ToInt32(xPage.Element(Constants.xlayout).Attribute(Constants.attrWidth).Value);
				int scaleHeight = System.Convert.ToInt32(xPage.Element(Constants.xlayout).Attribute(Constants.attrHeight).Value);
				int left = System.Convert.ToInt32(xPage.Element(Constants.xdrawingarea).Attribute(Constants.attrLeft).Value);
				int top = System.Convert.ToInt32(xPage.Element(Constants.xdrawingarea).Attribute(Constants.attrTop).Value);
				// Presence alone sets the flag, so removable="false" still makes the page
				// removable.
				if(xPage.Attribute("removable")!= null)
				{ 
					removable = true;
				}
				if(xPage.Attribute("repeatable")!= null)
				{ 
					repeatable = true;
				}
				Page page = new Page(address, image,scaleWidth, scaleHeight, left,top,removable,repeatable);
				formdata.addPage(page);

				// Built once per page and shared by all of that page's user areas as their
				// starting values.
				DefaultApplicationInfo defaultInfo = new DefaultApplicationInfo(xPage);

				foreach (var xUserArea in xPage.Element(Constants.xdrawingarea).Elements(Constants.xuserarea))
				{ 
					// Each area goes into FormData even when Page.addUserArea then declines to
					// list it on the page.
					UserArea userArea = readUserArea(page,formdata,xUserArea,defaultInfo);
					userArea.Page = page;
					formdata.addUserArea(userArea);
					page.addUserArea(userArea); //Do this for easy lookup
				}
			}

			// Each area a formula names in braces gets the formula's area as a dependent, so a
			// change in it recalculates the formula. A time formula names times, whose hour and
			// minute areas are "<name>_hh" and "<name>_mm".
			foreach (UserArea userArea in formdata.getUserAreas().Values)
			{
				// This pass runs after all pages are loaded, so a formula may name areas on any
				// page; for example, "{a}+{b}" yields the sources a and b.
				foreach (Match match in Regex.Matches(userArea.getMFormula(), @"\{([^}]+)\}"))
				{
					string source = match.Groups[1].Value;
					// An area with no time value registers with the named area directly. A time
					// area registers only when both the _hh and _mm areas exist; otherwise the
					// name is skipped.
					if (userArea.getTime() == null && formdata.hasUserArea(source))
					{
						formdata.getUserArea(source).addtoTField(userArea);
					}
					else if (userArea.getTime() != null && formdata.hasUserArea(source + "_hh") && formdata.hasUserArea(source + "_mm"))
					{
						formdata.getUserArea(source + "_hh").addtoFieldTime(userArea);
						formdata.getUserArea(source + "_mm").addtoFieldTime(userArea);
					}
				}
			}
			return formdata;
		}

		private UserArea readUserArea(Page page, FormData formData, XElement xuserArea, DefaultApplicationInfo defaultInfo)
		{
			// Name, top, left, width and height are required, and the four numbers must parse as
			// integers or the read throws.
			string name = xuserArea.Attribute(Constants.attrName).Value;
			int top = System.Convert.ToInt32(xuserArea.Attribute(Constants.attrTop).Value);
			int left = System.Convert.ToInt32(xuserArea.Attribute(Constants.attrLeft).Value);
			int width = System.Convert.ToInt32(xuserArea.Attribute(Constants.attrWidth).Value);
			int height = System.Convert.ToInt32(xuserArea.Attribute(Constants.attrHeight).Value);

			bool isdefaultValue = false;
			bool editable = true;
			string formula = defaultInfo.mFormula;
			string formulaType = null;
			string mdefault = defaultInfo.mDefault;
			string drivenDefault = null;
			string meditable = defaultInfo.mEditable;
			string mfield = defaultInfo.mfield;
			string mmode = defaultInfo.mmode;
			string mhwr = defaultInfo.mhwr;
			string mrequired = defaultInfo.mrequired;
			string mRepeatName = defaultInfo.mRepeatName;
			bool mdialog = false;
			bool mbackground = false;
			// hwr starts true and is cleared only when mhwr is exactly "false".
			bool hwr = true;
			bool mSequence = false;
			string toolTip = null;
			bool omit = false;
			string mSource = null;
			// 99999 is the tab order for areas without a parsable mtaborder entry, including on
			// overflow.
			int taborder = 99999;
			int increment = 1;

			LookupData lookupData = null;

			// check LookupData 
			if(formData.hasLookupData(name))
			{
				// An area whose name matches a loaded lookup gets that LookupData; otherwise
				// lookupData stays null.
				lookupData = formData.getLookupData(name);
			}

			foreach (var xApplicationInfo in xuserArea.Elements(Constants.xapplication_info))
			{ 
				if("mdefault".Equals(xApplicationInfo.Attribute(Constants.attrName).Value))
				{
					mdefault = xApplicationInfo.Attribute(Constants.attrValue).Value;
					// A value of exactly "true" marks the area as defaulted and leaves
					// drivenDefault null; any other text becomes the driven default.
					if(!"true".Equals(mdefault))
						drivenDefault = mdefault;
					if(xApplicationInfo.Attribute(Constants.attrSource) != null)
					{
						string defaultSource = xApplicationInfo.Attribute(Constants.attrSource).Value;
						// A source naming a known LookupDefault overrides both. For example, value
						// x with source d, whose value is y, gives drivenDefault y and
						// isdefaultValue false.
						if(defaultSource != "" && formData.hasLookupDefault(defaultSource))
						{
							LookupDefault def = formData.getLookupDefault(defaultSource);
							mdefault = def.getValue();
							drivenDefault = def.getValue();
						}
					}
					isdefaultValue = "true".Equals(mdefault);
				}
				if("meditable".Equals(xApplicationInfo.Attribute(Constants.attrName).Value))
				{
					meditable = xApplicationInfo.Attribute(Constants.attrValue).Value;
					// Any meditable value other than exactly "true", including an empty one, makes
					// the area read-only; without such an entry it stays editable.
					editable = "true".Equals(meditable);
				}
				// retrieve formula if it exists.
				if("mformula".Equals(xApplicationInfo.Attribute(Constants.formulaName).Value))
				{
					// The formula entry is matched on the formulaName attribute and read from
					// formulaValue; formulatype is optional and stays null when absent.
					formula = xApplicationInfo.Attribute(Constants.formulaValue).Value;
					if(xApplicationInfo.Attribute(Constants.formulatype) != null)
					{
						formulaType = xApplicationInfo.Attribute(Constants.formulatype).Value;
					}
				}
				if("mmode".Equals(xApplicationInfo.Attribute(Constants.attrName).Value))
				{
					mmode = xApplicationInfo.Attribute(Constants.attrValue).Value;
				}

				if("mrepeatname".Equals(xApplicationInfo.Attribute(Constants.attrName).Value))
				{
					mRepeatName = xApplicationInfo.Attribute(Constants.attrValue).Value;
				}
				else if("mfield".Equals(xApplicationInfo.Attribute(Constants.attrName).Value))
				{
					mfield = xApplicationInfo.Attribute(Constants.attrValue).Value;
				}
				else if("msequence".Equals(xApplicationInfo.Attribute(Constants.attrName).Value))
				{
					// Only the exact text "true" sets msequence, mdialog or mbackground; any other
					// value leaves them false.
					if(xApplicationInfo.Attribute(Constants.attrValue).Value.Equals("true"))
					{
						mSequence = true;
					}
				}
				else if("mtaborder".Equals(xApplicationInfo.Attribute(Constants.attrName).Value))
				{
					try
					{ 
						taborder = System.Convert.ToInt32(xApplicationInfo.Attribute(Constants.attrValue).Value);
					}
					catch
					{ 
						taborder = 99999;
					}
				}
				else if("mincrement".Equals(xApplicationInfo.Attribute(Constants.attrName).Value))
				{
					try
					{ 
						increment = System.Convert.ToInt32(xApplicationInfo.Attribute(Constants.attrValue).Value);
					}
					catch
					{ 
						// An unparsable increment keeps the starting value 1.
						increment = 1;
					}
				}
				//handwriting; default true
				if("mhwr".Equals(xApplicationInfo.Attribute(Constants.attrName).Value))
				{
					mhwr = xApplicationInfo.Attribute(Constants.attrValue).Value;
				}
					//dialog/floater.
				else if("mdialog".Equals(xApplicationInfo.Attribute(Constants.attrName).Value))
				{
					if(xApplicationInfo.Attribute(Constants.attrValue).Value.Equals("true"))
					{
						mdialog = true;
					}
				}
					//background/floater
				else if("mbackground".Equals(xApplicationInfo.Attribute(Constants.attrName).Value))
				{
					if(xApplicationInfo.Attribute(Constants.attrValue).Value.Equals("true"))
					{
						mbackground = true;
					}
				}
					//required.
				else if("mrequired".Equals(xApplicationInfo.Attribute(Constants.attrName).Value))
				{
					mrequired = xApplicationInfo.Attribute(Constants.attrValue).Value;
				}
					//tooltip
				else if("tooltip".Equals(xApplicationInfo.Attribute(Constants.attrName).Value))
				{
					toolTip = xApplicationInfo.Attribute(Constants.attrValue).Value;
				}
					//omit
				else if("omit".Equals(xApplicationInfo.Attribute(Constants.attrName).Value))
				{
					omit = "true".Equals(xApplicationInfo.Attribute(Constants.attrValue).Value);
				}
					// source
				else if("msource".Equals(xApplicationInfo.Attribute(Constants.attrName).Value))
				{
					mSource = xApplicationInfo.Attribute(Constants.attrValue).Value;
				}
			}

			// required is true only for the exact text "true"; any other or empty value leaves it
			// false.
			bool required = "true".Equals(mrequired);
			if("false".Equals(mhwr))
			{
				hwr = false;
			}
			// MField is also set through the property initializer after construction;
			// Page.addUserArea reads that property and may rewrite it to radiobutton.
			return new UserArea(page.getScaleWidth(), left, top, width , height, name, mmode, hwr, required, toolTip, omit,isdefaultValue, editable,lookupData,formula,mfield, mSource, formulaType,taborder,increment,mRepeatName,mdialog,mbackground, mSequence,drivenDefault){MField = mfield} ;
		}
	}
}
