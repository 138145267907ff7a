/*
 * Extension methods let a listener register or unregister itself by forwarding each call to the
 * shared TimingEventManager for the same type T. The caller never has to fetch the manager
 * instance itself.
 */
using UnityEngine;


namespace TimingEvents
{
    public static class TimingEventExtensions
    {
        public static void RegisterToAll<T>(this ITimingEventListener<T> listener)
        {
            TimingEventManager<T>.Instance.RegisterToAll(listener);
        }

        public static void RegisterTo<T>(this ITimingEventListener<T> listener, T timing)
        {
            TimingEventManager<T>.Instance.RegisterTo(listener, timing);
        }

        public static void UnregisterFromAll<T>(this ITimingEventListener<T> listener)
        {
            TimingEventManager<T>.Instance.UnregisterFromAll(listener);
        }

        public static void UnregisterFrom<T>(this ITimingEventListener<T> listener, T timing)
        {
            TimingEventManager<T>.Instance.UnregisterFrom(listener, timing);
        }
    }
}
