/*
 * Binds a Java interface for .NET: each getter's Register attribute maps it to a Java method,
 * reached through the named invoker type, and returns a message or property object.
 */
using Android.Runtime;
using Android.Views;

namespace ElriZo.ScanAPI
{
	[Register ("com/elrizo/scanapi/ISktScanObject", "", "ElriZo.ScanAPI.ISktScanObjectInvoker")]
	public interface ISktScanObject : IJavaObject
	{
		ISktScanMsg Message {
			[Register ("getMessage", "()Lcom/elrizo/scanapi/ISktScanMsg;", "GetGetMessageHandler:ElriZo.ScanAPI.ISktScanObjectInvoker, ScanAPI")] get;
		}

		ISktScanProperty Property {
			[Register ("getProperty", "()Lcom/elrizo/scanapi/ISktScanProperty;", "GetGetPropertyHandler:ElriZo.ScanAPI.ISktScanObjectInvoker, ScanAPI")] get;
		}
	}
}
