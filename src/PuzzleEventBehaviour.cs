/*
 * Closes the generic TimingEventBehaviour over PuzzleTimingEvent as a concrete type.
 */
using TimingEvents;

public class PuzzleEventBehaviour : TimingEventBehaviour<PuzzleTimingEvent>
{
}
