/*
 * Holds one autocomplete entry. Its text comes from its own value and display strings or, for the
 * Source type, from the live text of the control of the user area its value names. That user area
 * is looked up in the map of user areas passed on each call.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DataManager
{
	public class AutoCompleteValue:AutoCompleteSearchItem
	{
		public enum Type
		{
			Value,
			Default,
			Source
		}
		private readonly string value;
		private readonly string display;
		private readonly Type type;

		public AutoCompleteValue(string value, string display, Type type)
		{
			this.value = value;
			this.display = display;
			this.type = type;
		}

		public string getValue()
		{
			return value;
		}
		public string getDisplay()
		{
			return display;
		}

		public string getStringToDisplay(IDictionary<string, UserArea> userAreas)
		{
			if (type == Type.Source)
			{
				return getFromSource(userAreas);
			}

			if (display != null)
				return display;
			return value;
		}

		/// <summary>
		/// Unlike getStringToDisplay, this ignores the display text and lists the raw value for
		/// non-source entries.
		/// </summary>
		public string getStringForList(IDictionary<string, UserArea> userAreas )
		{
			if (type == Type.Source)
			{
				return getFromSource(userAreas);
			}

			return value;
		}

		private string getFromSource(IDictionary<string, UserArea> userAreas)
		{
			// A name missing from the map, a null area or an area with no control yields the empty
			// string instead of an exception.
			if (userAreas.ContainsKey(value))
			{
				var ua = userAreas[value];
				if (ua == null)
					return "";

				var control = ua.getControl();
				if (control == null)
					return "";
				return control.Text;
			}

			return ""; // doesn't exist.
		}
	}
}
