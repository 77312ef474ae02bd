using Android.Runtime;

namespace ElriZo.ScanAPI
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.elrizo.scanapi']/interface[@name='ISktScanApi']"
	[Register ("com/elrizo/scanapi/ISktScanApi", "", "ElriZo.ScanAPI.ISktScanApiInvoker")]
	public interface ISktScanApi : global::ElriZo.ScanAPI.ISktScanDevice, global::Android.Runtime.IJavaObject {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.elrizo.scanapi']/interface[@name='ISktScanApi']/method[@name='ReleaseScanObject' and count(parameter)=1 and parameter[1][@type='com.elrizo.scanapi.ISktScanObject']]"
		[Register ("ReleaseScanObject", "(Lcom/elrizo/scanapi/ISktScanObject;)J", "GetReleaseScanObject_Lcom_elrizo_scanapi_ISktScanObject_Handler:ElriZo.ScanAPI.ISktScanApiInvoker, ScanAPI")]
		long ReleaseScanObject (global::ElriZo.ScanAPI.ISktScanObject p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.elrizo.scanapi']/interface[@name='ISktScanApi']/method[@name='WaitForScanObject' and count(parameter)=2 and parameter[1][@type='com.elrizo.scanapi.ISktScanObject[]'] and parameter[2][@type='long']]"
		[Register ("WaitForScanObject", "([Lcom/elrizo/scanapi/ISktScanObject;J)J", "GetWaitForScanObject_arrayLcom_elrizo_scanapi_ISktScanObject_JHandler:ElriZo.ScanAPI.ISktScanApiInvoker, ScanAPI")]
		long WaitForScanObject (global::ElriZo.ScanAPI.ISktScanObject[] p0, long p1);

	}
}
