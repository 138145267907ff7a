/// <summary>
/// The kind of animator parameter an interaction sets.
/// </summary>
public enum AnimationParameter
{
    Trigger,
    Float,
    Integer,
    Boolean
}
