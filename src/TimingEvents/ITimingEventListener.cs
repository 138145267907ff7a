namespace TimingEvents
{
    /// <summary>
    /// Receives the timing events of type T that a TimingEventManager broadcasts.
    /// </summary>
    public interface ITimingEventListener<T>
    {
        void Notify(T timing);
    }
}
