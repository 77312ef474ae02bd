/*
 * Callback signature that takes a long result and an ISktScanObject and returns nothing.
 */
using System.Runtime.CompilerServices;
using ElriZo.ScanAPI;

namespace GlinkI
{
	public delegate void ICommandContextCallback(long result, ISktScanObject scanObj);
}
