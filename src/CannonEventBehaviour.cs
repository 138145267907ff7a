/*
 * Closes the generic TimingEventBehaviour over CannonTimingEvent as a concrete type.
 */
using TimingEvents;

public class CannonEventBehaviour : TimingEventBehaviour<CannonTimingEvent>
{
}
