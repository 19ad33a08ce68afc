/// <summary>
/// A quarter turn of the board (or none), as the rotate controls, hints and tutorials name it.
/// </summary>
public enum RotationType
{
    None,
    Clockwise,
    CounterClockwise
}
