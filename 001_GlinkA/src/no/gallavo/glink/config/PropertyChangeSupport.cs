/*
 * Change support whose registration and firing methods have empty bodies, so calling them has no
 * effect.
 */
namespace no.gallavo.glink.config 
{
	public class PropertyChangeSupport 
	{
		public PropertyChangeSupport(object o) 
		{
		}

		public void addPropertyChangeListener(object o) 
		{
		}

		public void removePropertyChangeListener(object o) 
		{
		}
		public void firePropertyChange(object o1, object o2, object o3) 
		{
		}
	}
}
