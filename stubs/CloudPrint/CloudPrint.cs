// Stands in for Google Cloud Print (no.gallavo.gscloud.printing, Google.CloudPrint): no print service here, so no job is accepted.
namespace no.gallavo.gscloud.printing
{
	// The app only names this namespace (Sessions.cs); it submits no job, and none would be accepted.
	public static class CloudPrint
	{
	}
}

namespace Google.CloudPrint.Resource
{
	public static class String
	{
		public static int library_name;
	}
}
