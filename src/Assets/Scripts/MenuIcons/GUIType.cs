// Where an icon is shown.
public enum GUIType
{
    Game = 0,
    LevelSelection = 1,
    Both = 2
}
