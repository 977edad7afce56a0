/// <summary>
/// NoDotSelected is 0, so an unset field of this type holds it.
/// </summary>
public enum SelectionState
{
    NoDotSelected = 0,
    LeftDotSelected = 1,
    RightDotSelected = 2
}
