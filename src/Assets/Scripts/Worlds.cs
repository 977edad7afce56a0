// The value is the build index of the world's scene.
public enum Worlds
{
    TimeLabyrinth = 1,
    Wastelands = 2
}
