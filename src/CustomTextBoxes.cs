/*
 * Declares two TCTextBox subclasses whose constructors only call the base constructor.
 */
namespace DataManager
{
	public class CustomTextBox2: TCTextBox
	{
		public CustomTextBox2(): base()
		{
		}
	}
	public class CustomTextBox1: TCTextBox
	{
		private System.Drawing.Image backgroundImage;
		public CustomTextBox1(): base()
		{
		}
	}
}
