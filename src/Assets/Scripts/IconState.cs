// Compared as ints: a level icon only moves up (Locked < Unlocked < Finished).
public enum IconState
{
    Locked = 0,
    Unlocked = 1,
    Finished = 2
}
