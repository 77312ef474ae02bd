/*
 * Binds a Java interface with a readable and writable text value, plus a length that is read
 * through its own separate Java getter.
 */
using System;
using Android.Runtime;
using Android.Views;

namespace ElriZo.ScanAPI
{
	[Register ("com/elrizo/scanapi/ISktScanString", "", "ElriZo.ScanAPI.ISktScanStringInvoker")]
	public interface ISktScanString : IJavaObject
	{
		int Length {
			[Register ("getLength", "()I", "GetGetLengthHandler:ElriZo.ScanAPI.ISktScanStringInvoker, ScanAPI")] get;
		}

		string Value {
			[Register ("getValue", "()Ljava/lang/String;", "GetGetValueHandler:ElriZo.ScanAPI.ISktScanStringInvoker, ScanAPI")] get;
			// Assigning Value calls the Java setValue method, which takes a java.lang.String and
			// returns void.
			[Register ("setValue", "(Ljava/lang/String;)V", "GetSetValue_Ljava_lang_String_Handler:ElriZo.ScanAPI.ISktScanStringInvoker, ScanAPI")] set;
		}
	}
}
