/*
 * Static address check that reports every input address, null included, as allowed.
 */
namespace no.gallavo.glink.com
{
	public class AddressAllowed
	{
		public AddressAllowed() { }
		public static bool addressAllowed(string checkAddress)
		{
			return true;
		}
	}
}
