/*
 * Holds the autocomplete settings for one user area: an optional lookup group, a constrained flag,
 * the raw text values and the target areas it feeds, all set by PadReader while reading a lookup
 * element.
 */
using System.Collections.Generic;

namespace DataManager
{
	public class LookupData
	{
		string userArea;
		bool constrained;
		/// <summary>
		/// Stays null when the lookup names no group, or names a group that was not loaded.
		/// </summary>
		LookupGroup group;
		List<string> Values = new List<string>();
		List<LookupTarget> targets = new List<LookupTarget>();

		public LookupData(string userArea)
		{
			this.userArea = userArea;
		}

		public void setGroup(LookupGroup gr)
		{ 
			this.group = gr;
		}
		public LookupGroup getGroup()
		{ 
			return group;
		}
		public void setConstrained(bool constrained)
		{ 
			this.constrained = constrained;
		}
		public bool getConstrained()
		{ 
			return constrained;
		}
		
		public string getUserArea()
		{ 
			return userArea;
		}

		/// <summary>
		/// Adds the raw text content of the lookup element to Values.
		/// </summary>
		public void addValue(string value)
		{ 
			Values.Add(value);
		}

		public void addTarget(LookupTarget target)
		{ 
			targets.Add(target);
		}
		public List<LookupTarget> getTargets()
		{ 
			return targets;
		}
		public List<string> getValues()
		{ 
			return Values;
		}
	}
}
