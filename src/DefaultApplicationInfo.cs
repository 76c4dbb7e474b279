/*
 * Reads the page-level application_info entries of a page element into page-wide starting values,
 * which readUserArea gives each user area before that area's own entries override them.
 */
using System.Xml;


namespace DataManager
{
	sealed class DefaultApplicationInfo
	{
		public readonly string groupName=string.Empty;
		public readonly string mFormula=string.Empty;
		public readonly string time=string.Empty;
		public readonly string mDefault=string.Empty;
		public readonly string mEditable=string.Empty;
		public readonly string mfield=string.Empty;
		public readonly string mmode=string.Empty;
		public readonly string mhwr=string.Empty;
		public readonly string mrequired=string.Empty;
		public readonly string mRepeatName = string.Empty;

		public DefaultApplicationInfo(System.Xml.Linq.XElement xpage)
		{
			string field = string.Empty;
			string mode = string.Empty;
			string hwr = string.Empty;
			string required = string.Empty;

            foreach (var xApplicationInfo in xpage.Elements(Constants.xapplication_info))
            {
				// Each entry needs a name attribute, and a matched one also needs a value
				// attribute; Attribute returns null when one is absent, so .Value then throws. If
				// a name repeats, the last entry's value is kept.
				if("mmode".Equals(xApplicationInfo.Attribute(Constants.attrName).Value))
				{
					mode = xApplicationInfo.Attribute(Constants.attrValue).Value;
				}
				else if("mfield".Equals(xApplicationInfo.Attribute(Constants.attrName).Value))
				{
					field = xApplicationInfo.Attribute(Constants.attrValue).Value;
				}
				else if("mhwr".Equals(xApplicationInfo.Attribute(Constants.attrName).Value))
				{
					hwr = xApplicationInfo.Attribute(Constants.attrValue).Value;
				}
					//required.
				else if("mrequired".Equals(xApplicationInfo.Attribute(Constants.attrName).Value))
				{
					required = xApplicationInfo.Attribute(Constants.attrValue).Value;
				}
			}

			// A field stays the empty string when the page has no matching entry.
			this.mfield = field;
			this.mmode = mode;
			this.mhwr = hwr;
		}
	}
}
