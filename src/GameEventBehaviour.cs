/*
 * Closes the generic TimingEventBehaviour over GameTimingEvent as a concrete type.
 */
using TimingEvents;

public class GameEventBehaviour : TimingEventBehaviour<GameTimingEvent>
{
}
