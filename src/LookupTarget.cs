/*
 * Pairs a user-area name with a lookup group; PadReader builds one per target element of a lookup.
 */
namespace DataManager
{
	public class LookupTarget
	{
		
		private string userArea;
		private LookupGroup group;

		public void setGroup(LookupGroup gr)
		{ 
			this.group = gr;
		}
		public LookupGroup getGroup()
		{ 
			return group;
		}
		public void setUAName(string uaName)
		{ 
			this.userArea = uaName;
		}
		public string getUAName()
		{ 
			return userArea;
		}
	}
}
