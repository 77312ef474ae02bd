using Android.Runtime;

namespace ElriZo.ScanAPI
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.elrizo.scanapi']/interface[@name='ISktScanDecodedData']"
	[Register ("com/elrizo/scanapi/ISktScanDecodedData", "", "ElriZo.ScanAPI.ISktScanDecodedDataInvoker")]
	public interface ISktScanDecodedData : global::Android.Runtime.IJavaObject {

		// Metadata.xml XPath property reference: path="/api/package[@name='com.elrizo.scanapi']/interface[@name='ISktScanDecodedData']/method[@name='getDataSize' and count(parameter)=0]"
		int DataSize {
			[Register ("getDataSize", "()I", "GetGetDataSizeHandler:ElriZo.ScanAPI.ISktScanDecodedDataInvoker, ScanAPI")]
			get;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.elrizo.scanapi']/interface[@name='ISktScanDecodedData']/method[@name='getData' and count(parameter)=0]"
		[Register ("getData", "()[C", "GetGetDataHandler:ElriZo.ScanAPI.ISktScanDecodedDataInvoker, ScanAPI")]
		char[] GetData ();

		// Metadata.xml XPath property reference: path="/api/package[@name='com.elrizo.scanapi']/interface[@name='ISktScanDecodedData']/method[@name='getSymbologyID' and count(parameter)=0]"
		int SymbologyID {
			[Register ("getSymbologyID", "()I", "GetGetSymbologyIDHandler:ElriZo.ScanAPI.ISktScanDecodedDataInvoker, ScanAPI")]
			get;
		}

		// Metadata.xml XPath property reference: path="/api/package[@name='com.elrizo.scanapi']/interface[@name='ISktScanDecodedData']/method[@name='getSymbologyName' and count(parameter)=0]"
		string SymbologyName {
			[Register ("getSymbologyName", "()Ljava/lang/String;", "GetGetSymbologyNameHandler:ElriZo.ScanAPI.ISktScanDecodedDataInvoker, ScanAPI")]
			get;
		}

	}
}
