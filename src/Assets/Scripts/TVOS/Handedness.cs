/// <summary>
/// Unassigned is 0, so an unset field of this type holds it.
/// </summary>
public enum Handedness
{
    Unassigned = 0,
    LeftHanded = 1,
    RightHanded = 2
}
