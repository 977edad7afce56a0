// The value is the Unity layer index (see Layer.Get).
public enum Layers
{
    Obstacle = 8,
    Portal = 9
}
