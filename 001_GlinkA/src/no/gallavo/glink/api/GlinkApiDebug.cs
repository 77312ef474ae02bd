/*
 * Subclass of GlinkApi whose two constructors only call the matching base constructors.
 */
using Android.Util;

namespace no.gallavo.glink.api
{
	public class GlinkApiDebug : GlinkApi
	{
		public GlinkApiDebug():base()
		{}
		
		public GlinkApiDebug(GlinkApi anotherApi):base(anotherApi)
		{}
	}
}
