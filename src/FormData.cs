/*
 * Collects everything PadReader loads: pages in file order, plus maps of lookup groups, lookup
 * data, lookup defaults and user areas, each keyed by name and queried by name once loading ends.
 */
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;


namespace DataManager
{
	public class FormData
	{
		readonly Dictionary<string,Page> pagesByAddress = new Dictionary<string, Page>();
		readonly List<Page> pages = new List<Page>();
		readonly IDictionary<string, LookupGroup> lookupGroups = new Dictionary<string, LookupGroup>();
		readonly IDictionary<string,LookupData> lookupDatas = new Dictionary<string, LookupData>();
		readonly IDictionary<string, LookupDefault> lookupDefaults = new Dictionary<string, LookupDefault>();
		readonly IDictionary<string, UserArea> userAreas = new Dictionary<string, UserArea>();


		/// <summary>
		/// The list takes the page before the map, so a repeated address throws ArgumentException
		/// from Dictionary.Add with the page already in the list.
		/// </summary>
		public void addPage(Page page)
		{
			pages.Add(page);
			pagesByAddress.Add(page.getAddress(),page);
		}

		public List<Page> getPages()
		{
			return pages;
		}
		
		public Page getPageByAddress(string address)
		{
			if (pagesByAddress.ContainsKey(address))
			{ 
				return pagesByAddress[address];
			}
			else
				return null;
		}


		public void addLookupGroup(LookupGroup group)
		{
			lookupGroups.Add(group.getName(),group); 
		}

		public LookupGroup getLookupGroup(string name)
		{
			if (lookupGroups.ContainsKey(name))
			{
				return lookupGroups[name];
			}
			return null;
		}

		public bool hasLookupGroup(string name)
		{
			return lookupGroups.ContainsKey(name); 
		}

		public void addLookupData(string uaName, LookupData data)
		{
			lookupDatas.Add(uaName,data);
		}

		/// <summary>
		/// Throws KeyNotFoundException for an unknown name, so callers check hasLookupData first;
		/// getUserArea and getLookupDefault behave the same way.
		/// </summary>
		public LookupData getLookupData(string uaName)
		{ 
			return lookupDatas[uaName]; 
		}

		public bool hasLookupData(string uaName)
		{ 
			return lookupDatas.ContainsKey(uaName); 
		}

		public void addUserArea(UserArea ua)
		{ 
			// Keyed by PageName, so two areas with the same name, even on different pages, throw
			// ArgumentException on the second add.
			userAreas.Add(ua.PageName, ua);
		}

		public UserArea getUserArea(string uaName)
		{ 
			return userAreas[uaName];
		}

		public bool hasUserArea(string uaName)
		{ 
			return userAreas.ContainsKey(uaName);
		}

		public IDictionary<string,UserArea> getUserAreas()
		{ 
			// Returns the live map, which LookupGroup and AutoCompleteValue receive to resolve
			// source entries.
			return userAreas;
		}

		public void addLookupDefault(LookupDefault def)
		{ 
			lookupDefaults.Add(def.getName(),def);
		}

		public LookupDefault getLookupDefault(string uaName)
		{ 
			return lookupDefaults[uaName];
		}
		
		public bool hasLookupDefault(string uaName)
		{ 
			return lookupDefaults.ContainsKey(uaName);
		}
	}
}
