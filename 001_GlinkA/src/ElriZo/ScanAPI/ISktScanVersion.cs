using Android.Runtime;
using Android.Views;

namespace ElriZo.ScanAPI
{
	/// <summary>
	/// The invoker type named here wraps any Java object handed back as this interface, so that
	/// these getters can be called on it from .NET.
	/// </summary>
	[Register ("com/elrizo/scanapi/ISktScanVersion", "", "ElriZo.ScanAPI.ISktScanVersionInvoker")]
	public interface ISktScanVersion : IJavaObject
	{
		int Build {
			[Register ("getBuild", "()I", "GetGetBuildHandler:ElriZo.ScanAPI.ISktScanVersionInvoker, ScanAPI")] get;
		}

		int Day {
			[Register ("getDay", "()I", "GetGetDayHandler:ElriZo.ScanAPI.ISktScanVersionInvoker, ScanAPI")] get;
		}

		int Hour {
			[Register ("getHour", "()I", "GetGetHourHandler:ElriZo.ScanAPI.ISktScanVersionInvoker, ScanAPI")] get;
		}

		int Major {
			[Register ("getMajor", "()I", "GetGetMajorHandler:ElriZo.ScanAPI.ISktScanVersionInvoker, ScanAPI")] get;
		}

		int Middle {
			[Register ("getMiddle", "()I", "GetGetMiddleHandler:ElriZo.ScanAPI.ISktScanVersionInvoker, ScanAPI")] get;
		}

		int Minor {
			[Register ("getMinor", "()I", "GetGetMinorHandler:ElriZo.ScanAPI.ISktScanVersionInvoker, ScanAPI")] get;
		}

		int Minute {
			[Register ("getMinute", "()I", "GetGetMinuteHandler:ElriZo.ScanAPI.ISktScanVersionInvoker, ScanAPI")] get;
		}

		int Month {
			[Register ("getMonth", "()I", "GetGetMonthHandler:ElriZo.ScanAPI.ISktScanVersionInvoker, ScanAPI")] get;
		}

		int Year {
			[Register ("getYear", "()I", "GetGetYearHandler:ElriZo.ScanAPI.ISktScanVersionInvoker, ScanAPI")] get;
		}
	}
}
