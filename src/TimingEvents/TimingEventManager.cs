/*
 * Routes timing values of type T to listeners. A listener either receives every broadcast or only
 * those whose timing equals one it registered for. Registration fills two collections, a catch-all
 * list and a per-timing dictionary of lists, and Broadcast reads both. A listener registered both
 * ways is therefore notified twice for a matching timing.
 */
using UnityEngine;
using System.Collections.Generic;

using System.Linq;

namespace TimingEvents
{
    public class TimingEventManager<T>
    {
        /// <summary>
        /// Static fields are separate per closed generic type, so each T gets its own manager and
        /// its own listener lists, created on first access to Instance.
        /// </summary>
        private static TimingEventManager<T> _instance;
        public static TimingEventManager<T> Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TimingEventManager<T>();
                }

                return _instance;
            }
        }

        List<ITimingEventListener<T>> allEventListener = new List<ITimingEventListener<T>>();
        /// <summary>
        /// Keyed by timing value using T's default equality; a timing's list stays in the
        /// dictionary even after its last listener is removed.
        /// </summary>
        Dictionary<T, List<ITimingEventListener<T>>> spezializedEventListener = new Dictionary<T, List<ITimingEventListener<T>>>();

        public void RegisterToAll(ITimingEventListener<T> listener)
        {
            // The Contains check keeps a listener in this list at most once, so repeated
            // registration does not cause repeated notification.
            if(!allEventListener.Contains(listener))
            {
                allEventListener.Add(listener);
            }
        }

        public void RegisterTo(ITimingEventListener<T> listener,T timing)
        {
            if(!spezializedEventListener.ContainsKey(timing))
            {
                spezializedEventListener.Add(timing,new List<ITimingEventListener<T>>());
            }

            if(!spezializedEventListener[timing].Contains(listener))
            {
                spezializedEventListener[timing].Add(listener);
            }
        }

        public void UnregisterFromAll(ITimingEventListener<T> listener)
        {
            if (allEventListener.Contains(listener))
            {
                allEventListener.Remove(listener);
            }
            // Also removes the listener from every per-timing list; emptied lists and their keys
            // remain in the dictionary.
            foreach (var item in spezializedEventListener)
            {
                if (item.Value.Contains(listener))
                {
                    item.Value.Remove(listener);
                }
            }
        }

        public void UnregisterFrom(ITimingEventListener<T> listener, T timing)
        {
            if (spezializedEventListener.ContainsKey(timing) && spezializedEventListener[timing].Contains(listener))
            {
                spezializedEventListener[timing].Remove(listener);
            }
        }

        /// <summary>
        /// Catch-all listeners are notified first in registration order, then those registered for
        /// this exact timing; a timing that nobody registered for reaches only the catch-all list.
        /// </summary>
        public void Broadcast(T timing)
        {
            //any
            foreach (var item in allEventListener)
                item.Notify(timing);

            //specific subscribed to this timing
            if (spezializedEventListener.ContainsKey(timing))
                foreach (var item in spezializedEventListener[timing])
                    item.Notify(timing);
        }
    }
}
