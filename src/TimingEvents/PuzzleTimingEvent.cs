/*
 * Puzzle timing events for ITimingEventListener<PuzzleTimingEvent>, numbered from zero as listed.
 */
namespace TimingEvents
{
    public enum PuzzleTimingEvent
    {
        ShipCrash,
        RightPuzzlePiece,
        WrongPuzzlePiece,
        Victory,
        ExitGame
    }
}
