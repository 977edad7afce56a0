// On which devices a SpawnBehaviour may appear.
public enum ScreenDependency
{
    None = 0,
    Phone = 1,
    Tablet = 2,
    TVOS = 3
}
