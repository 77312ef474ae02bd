/*
 * Listener base class whose constructors and propertyChange method do nothing.
 */
namespace no.gallavo.glink.config 
{
	public class PropertyChangeListener 
	{
		public PropertyChangeListener() 
		{
		}

		public PropertyChangeListener(object o) 
		{
		}
		public void propertyChange(object o) 
		{
		}
	}
}
