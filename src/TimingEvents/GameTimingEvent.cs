/*
 * Timing events for ITimingEventListener<GameTimingEvent>; members count up from zero as listed.
 */
namespace TimingEvents
{
    public enum GameTimingEvent
    {
        Victory,
        VictoryShowGui,
        VictoryFinished,
        ExitGame
    }
}
