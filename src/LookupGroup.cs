/*
 * Holds a named list of autocomplete entries read from one group element, in file order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DataManager
{
	public class LookupGroup
	{
		readonly string name;

		private string defaultValue;


		readonly List<AutoCompleteValue> Values = new List<AutoCompleteValue>();

		public LookupGroup(string name)
		{
			this.name = name;
		}
		public void addValue(AutoCompleteValue value)
		{
			Values.Add(value);
		}

		public List<AutoCompleteValue> getValue()
		{
			return this.Values;
		}

		public string getName()
		{
			return name;
		}

		public string getDefaultValue()
		{
			return defaultValue;
		}

		public void setDefaultValue(string defaultValue)
		{
			this.defaultValue = defaultValue;
		}

		/// <summary>
		/// Compares by ordinal string equality against each entry's display text, so source entries
		/// match the current text of their control; a null checkValue never matches.
		/// </summary>
		public bool hasValue(string checkValue, IDictionary<string,UserArea> userAreas)
		{
			foreach (AutoCompleteValue value in Values)
			{
				if (value.getStringToDisplay(userAreas).Equals(checkValue))
					return true;
			}
			return false;
		}
	}
}
