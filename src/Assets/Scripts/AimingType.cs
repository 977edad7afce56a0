/// <summary>
/// Three ways an aiming choice can be set, with fixed numeric values.
/// </summary>
public enum AimingType {
	Aim = 0,
	Random = 1,
	DoNotAim = 2
}
