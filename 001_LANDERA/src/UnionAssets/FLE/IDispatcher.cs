/*
 * Event dispatch contract in which every event is keyed by either a string name or an integer ID.
 * Listeners come in two forms, one taking no arguments and one taking a CEvent. Implementers
 * register, remove and fire listeners, and clearEvents drops the registrations.
 */
namespace UnionAssets.FLE
{
    public delegate void EventHandlerFunction();
	
	/// <summary>
	/// Listener form that receives a CEvent, for handlers that need the data passed when the event
	/// is dispatched.
	/// </summary>
	public delegate void DataEventHandlerFunction(CEvent e);

    public interface IDispatcher
    {
        void addEventListener(string eventName, EventHandlerFunction handler);
        void addEventListener(int eventID, EventHandlerFunction handler);
        void addEventListener(string eventName, DataEventHandlerFunction handler);
        void addEventListener(int eventID, DataEventHandlerFunction handler);
        void removeEventListener(string eventName, EventHandlerFunction handler);
        void removeEventListener(int eventID, EventHandlerFunction handler);
        void removeEventListener(string eventName, DataEventHandlerFunction handler);
        void removeEventListener(int eventID, DataEventHandlerFunction handler);
        /// <summary>
        /// The interface declares both dispatchEvent and dispatch overloads but sets no difference
        /// between them.
        /// </summary>
        void dispatchEvent(int eventID);
        void dispatchEvent(int eventID, object data);
        void dispatchEvent(string eventName);
        void dispatchEvent(string eventName, object data);
        void dispatch(int eventID);
        void dispatch(int eventID, object data);
        void dispatch(string eventName);
        void dispatch(string eventName, object data);
        void clearEvents();
    }
}
