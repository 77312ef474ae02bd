using Android.Runtime;

namespace ElriZo.ScanAPI
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.elrizo.scanapi']/interface[@name='ISktScanDevice']"
	[Register ("com/elrizo/scanapi/ISktScanDevice", "", "ElriZo.ScanAPI.ISktScanDeviceInvoker")]
	public interface ISktScanDevice : global::Android.Runtime.IJavaObject {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.elrizo.scanapi']/interface[@name='ISktScanDevice']/method[@name='Close' and count(parameter)=0]"
		[Register ("Close", "()J", "GetCloseHandler:ElriZo.ScanAPI.ISktScanDeviceInvoker, ScanAPI")]
		long Close ();

		// Metadata.xml XPath method reference: path="/api/package[@name='com.elrizo.scanapi']/interface[@name='ISktScanDevice']/method[@name='GetProperty' and count(parameter)=1 and parameter[1][@type='com.elrizo.scanapi.ISktScanObject']]"
		[Register ("GetProperty", "(Lcom/elrizo/scanapi/ISktScanObject;)J", "GetGetProperty_Lcom_elrizo_scanapi_ISktScanObject_Handler:ElriZo.ScanAPI.ISktScanDeviceInvoker, ScanAPI")]
		long GetProperty (global::ElriZo.ScanAPI.ISktScanObject p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.elrizo.scanapi']/interface[@name='ISktScanDevice']/method[@name='Open' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("Open", "(Ljava/lang/String;)J", "GetOpen_Ljava_lang_String_Handler:ElriZo.ScanAPI.ISktScanDeviceInvoker, ScanAPI")]
		long Open (string p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.elrizo.scanapi']/interface[@name='ISktScanDevice']/method[@name='SetProperty' and count(parameter)=1 and parameter[1][@type='com.elrizo.scanapi.ISktScanObject']]"
		[Register ("SetProperty", "(Lcom/elrizo/scanapi/ISktScanObject;)J", "GetSetProperty_Lcom_elrizo_scanapi_ISktScanObject_Handler:ElriZo.ScanAPI.ISktScanDeviceInvoker, ScanAPI")]
		long SetProperty (global::ElriZo.ScanAPI.ISktScanObject p0);

	}
}
