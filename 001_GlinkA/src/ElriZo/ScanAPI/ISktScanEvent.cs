/*
 * Binds the Java interface com/elrizo/scanapi/ISktScanEvent for .NET. The Register attribute names
 * the Java type and the invoker class that forwards calls to Java objects implementing it.
 */
using Android.Runtime;

namespace ElriZo.ScanAPI
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.elrizo.scanapi']/interface[@name='ISktScanEvent']"
	[Register ("com/elrizo/scanapi/ISktScanEvent", "", "ElriZo.ScanAPI.ISktScanEventInvoker")]
	public interface ISktScanEvent : global::Android.Runtime.IJavaObject {

		// Metadata.xml XPath property reference: path="/api/package[@name='com.elrizo.scanapi']/interface[@name='ISktScanEvent']/method[@name='getDataDecoded' and count(parameter)=0]"
		global::ElriZo.ScanAPI.ISktScanDecodedData DataDecoded {
			// The getter maps to Java's no-argument getDataDecoded, which returns an
			// ISktScanDecodedData. The handler string names the invoker method that dispatches the
			// call.
			[Register ("getDataDecoded", "()Lcom/elrizo/scanapi/ISktScanDecodedData;", "GetGetDataDecodedHandler:ElriZo.ScanAPI.ISktScanEventInvoker, ScanAPI")]
			get;
		}

	}
}
