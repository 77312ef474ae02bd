using Android.Runtime;

namespace ElriZo.ScanAPI
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.elrizo.scanapi']/interface[@name='ISktScanMsg']"
	[Register ("com/elrizo/scanapi/ISktScanMsg", "", "ElriZo.ScanAPI.ISktScanMsgInvoker")]
	public interface ISktScanMsg : global::Android.Runtime.IJavaObject {

		// Metadata.xml XPath property reference: path="/api/package[@name='com.elrizo.scanapi']/interface[@name='ISktScanMsg']/method[@name='getDeviceGuid' and count(parameter)=0]"
		string DeviceGuid {
			[Register ("getDeviceGuid", "()Ljava/lang/String;", "GetGetDeviceGuidHandler:ElriZo.ScanAPI.ISktScanMsgInvoker, ScanAPI")]
			get;
		}

		// Metadata.xml XPath property reference: path="/api/package[@name='com.elrizo.scanapi']/interface[@name='ISktScanMsg']/method[@name='getDeviceInterface' and count(parameter)=0]"
		global::ElriZo.ScanAPI.ISktScanDevice DeviceInterface {
			[Register ("getDeviceInterface", "()Lcom/elrizo/scanapi/ISktScanDevice;", "GetGetDeviceInterfaceHandler:ElriZo.ScanAPI.ISktScanMsgInvoker, ScanAPI")]
			get;
		}

		// Metadata.xml XPath property reference: path="/api/package[@name='com.elrizo.scanapi']/interface[@name='ISktScanMsg']/method[@name='getDeviceName' and count(parameter)=0]"
		string DeviceName {
			[Register ("getDeviceName", "()Ljava/lang/String;", "GetGetDeviceNameHandler:ElriZo.ScanAPI.ISktScanMsgInvoker, ScanAPI")]
			get;
		}

		// Metadata.xml XPath property reference: path="/api/package[@name='com.elrizo.scanapi']/interface[@name='ISktScanMsg']/method[@name='getDeviceType' and count(parameter)=0]"
		long DeviceType {
			[Register ("getDeviceType", "()J", "GetGetDeviceTypeHandler:ElriZo.ScanAPI.ISktScanMsgInvoker, ScanAPI")]
			get;
		}

		// Metadata.xml XPath property reference: path="/api/package[@name='com.elrizo.scanapi']/interface[@name='ISktScanMsg']/method[@name='getEvent' and count(parameter)=0]"
		global::ElriZo.ScanAPI.ISktScanEvent Event {
			[Register ("getEvent", "()Lcom/elrizo/scanapi/ISktScanEvent;", "GetGetEventHandler:ElriZo.ScanAPI.ISktScanMsgInvoker, ScanAPI")]
			get;
		}

		// Metadata.xml XPath property reference: path="/api/package[@name='com.elrizo.scanapi']/interface[@name='ISktScanMsg']/method[@name='getID' and count(parameter)=0]"
		int ID {
			[Register ("getID", "()I", "GetGetIDHandler:ElriZo.ScanAPI.ISktScanMsgInvoker, ScanAPI")]
			get;
		}

		// Metadata.xml XPath property reference: path="/api/package[@name='com.elrizo.scanapi']/interface[@name='ISktScanMsg']/method[@name='getResult' and count(parameter)=0]"
		long Result {
			[Register ("getResult", "()J", "GetGetResultHandler:ElriZo.ScanAPI.ISktScanMsgInvoker, ScanAPI")]
			get;
		}

	}
}
