/*
 * Maps each event name to one UnityEvent, created by the first StartListening call for that name,
 * so every listener for a name hangs off that one shared object. StopListening and TriggerEvent do
 * nothing for a name nobody has listened to yet, so a trigger sent before any listener registers
 * is simply lost.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Rainbow
{
    /// <summary>
    /// Named events without arguments: the sign-in chain triggers them and LoadManager and
    /// MenuBarManager listen.
    /// </summary>
    public class EventManager : Singleton<EventManager>
    {
        private Dictionary<string, UnityEvent> mEvents = new Dictionary<string, UnityEvent>();

        protected EventManager()
        {
        }

        public void StartListening(string eventName, UnityAction listener)
        {
            UnityEvent thisEvent;
            if (!mEvents.TryGetValue(eventName, out thisEvent))
            {
                thisEvent = new UnityEvent();
                // Reached only when the name is missing, so Add never meets a duplicate key.
                mEvents.Add(eventName, thisEvent);
            }
            thisEvent.AddListener(listener);
        }

        public void StopListening(string eventName, UnityAction listener)
        {
            UnityEvent thisEvent;
            if (mEvents.TryGetValue(eventName, out thisEvent))
            {
                thisEvent.RemoveListener(listener);
            }
        }

        public void TriggerEvent(string eventName)
        {
            UnityEvent thisEvent;
            if (mEvents.TryGetValue(eventName, out thisEvent))
            {
                thisEvent.Invoke();
            }
        }
    }
}
