/// <summary>
/// Progress of a level icon: locked, unlocked or finished.
/// </summary>
public enum IconState
{
    Locked = 0,
    Unlocked = 1,
    Finished = 2
}
