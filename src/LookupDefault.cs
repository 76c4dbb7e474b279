/*
 * Holds a named default value; PadReader creates one per child of a defaults entry, and FormData
 * keys it by name.
 */
namespace DataManager
{
	public class LookupDefault
	{
		private readonly string name;

		private readonly string value;


		public LookupDefault(string name, string value)
		{
			this.name = name;
			this.value = value;
		}

		public string getName()
		{
			return name;
		}
			
		public string getValue()
		{
			return value;
		}
	}
}
