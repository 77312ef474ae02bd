// Stands in for Google Cloud Print (no.gallavo.gscloud.printing, Google.CloudPrint): no print service here, so no job is accepted.
namespace no.gallavo.gscloud.printing
{
	public static class CloudPrint
	{
		// Submits a print job; returns whether the service accepted it (it never does).
		public static bool print(string title, string text)
		{
			return false;
		}
	}
}

namespace Google.CloudPrint.Resource
{
	public static class String
	{
		public static int library_name;
	}
}
