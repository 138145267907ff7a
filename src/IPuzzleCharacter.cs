/// <summary>
/// A character of the ship puzzle that reacts to its events.
/// </summary>
public interface IPuzzleCharacter
{
    void Crash();
    void Right();
    void Wrong();
    void Victory();
}
