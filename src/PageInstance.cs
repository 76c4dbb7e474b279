/*
 * Holds one placement of a Page in a save file: the page, its address, a numeric namespace and the
 * page's removable and repeatable flags. getLocalName prefixes a page-level name with the
 * namespace to form the control name used on the form.
 */
using System.Linq;
using System.Text;

namespace DataManager
{
    public class PageInstance
    {
        private readonly bool removable;
        private readonly bool repeatable;
        private readonly Page page;
        private readonly string address;
        private readonly int ns;

	/// <summary>
	/// The removable and repeatable flags are taken from the page.
	/// </summary>
	public PageInstance(Page page, string address, int ns)
        {
	    this.address = address;
	    this.ns = ns;
	    this.page = page;
	    // The flags are copied once here and are not read from the page again.
	    this.removable = page.getRemovable();
	    this.repeatable = page.getRepeatable();
        }

        public string getLocalName(string pagename)
        {
            // For namespace 2 and "client" this returns "2.client".
            return new StringBuilder().Append(ns).Append('.').Append(pagename).ToString();
        }

        public string getAddress()
        {
           return address;
        }

        public int getNS()
        {
           return ns;
        }

        public Page getPage()
        {
	   return page;
        }

        public bool getremovable()
        {
            return removable;
        }

       public bool getrepeatable()
       {
           return repeatable;
       }

       /// <summary>
       /// Not set by the constructor, so it starts at 0.
       /// </summary>
       public int UnscaledOffsetY { get; set; }
    }
}
