/*
 * Single-method contract through which implementers receive GlinkEvent objects.
 */
namespace no.gallavo.glink.api
{
	public interface GlinkEventListener
	{
		void onGlinkEvent(GlinkEvent _event);
	}
}
