/*
 * Hands each GlinkApi event to a new thread. Dispatch stores the code, value and text in fields
 * and starts CommThread. CommThread first wakes threads waiting on the API's eventLock or
 * dataLock, then calls the registered listeners with a fresh GlinkEvent.
 */
using System.Threading;
using no.gallavo.glink.api;

namespace Glink.Internal
{
	class EventDispatcher
	{
		GlinkApi _api;
		int _intCode;
		int _value;
		string _valueText;
		Thread _thread;
		
		internal EventDispatcher(GlinkApi api)
		{
			_api = api;
		}
		
		public void Dispatch(int eventCode, int value, string valueText)
		{
			_intCode = eventCode;
			_value = value;
			_valueText = valueText;
			ThreadStart job = new ThreadStart(CommThread);
			_thread = new Thread(job);
			_thread.Start();
		}
		
		void CommThread()
		{
			// KEYBOARD_UNLOCKED has the same value 7, so it also wakes eventLock waiters.
			if (_intCode == GlinkEvent.TURN_RECEIVED)
			{
				lock (_api.eventLock)
				{
					Monitor.PulseAll(_api.eventLock);
				}
			}
			if (_api.messageModeOn2)
			{
				if (_intCode == GlinkEvent.MESSAGE_MODE_DATA || _intCode == GlinkEvent.DISCONNECTED)
				{
					lock (_api.dataLock)
					{
						Monitor.PulseAll(_api.dataLock);
					}
				}
				else if (_intCode == GlinkEvent.CONNECTED)
				{
					_api.UnlockLine();
					_api.messageCount = 0;
				}
			}
			// With exactly one listener, singleEventListener is called directly instead of looping
			// over glinkEventListeners.
			if (_api.eventListenerCount == 1)
			{
				_api.singleEventListener.onGlinkEvent(new GlinkEvent(_intCode, _api, _value, _valueText));
				return;
			}
			else
				for (int e = 0; e < _api.eventListenerCount; e++)
				{
					((GlinkEventListener) _api.glinkEventListeners[e]).onGlinkEvent(new GlinkEvent(_intCode, _api, _value, _valueText));
				}
			return;
		}
	}
}
