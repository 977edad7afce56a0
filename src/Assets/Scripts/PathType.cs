/// <summary>
/// Kind of a path step: move, wait or rotate.
/// </summary>
public enum PathType
{
    Move = 0,
    Wait = 1,
    Rotate = 2
}
