/*
 * The only soundboard timing event, ToggleInstrument, has value zero.
 */
namespace TimingEvents
{
    public enum SoundboardTimingEvent
    {
        ToggleInstrument
    }
}
