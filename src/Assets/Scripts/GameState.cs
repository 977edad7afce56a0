/// <summary>
/// The player's state in a level: alive, dying or winning.
/// </summary>
public enum GameState
{
    Alive = 0,
    Dying = 1,
    Winning = 2
}
