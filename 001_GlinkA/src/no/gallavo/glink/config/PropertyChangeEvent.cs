/*
 * Event object for property changes whose constructor keeps none of its arguments.
 */
namespace no.gallavo.glink.config 
{
	public class PropertyChangeEvent 
	{
		public PropertyChangeEvent(object o, string name, object oldValue, object newValue) 
		{
		}
	}
}
