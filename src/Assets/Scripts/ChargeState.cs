/// <summary>
/// A two-phase state that is either charging or attacking.
/// </summary>
public enum ChargeState {
	Charging = 0,
	Attacking = 1
}
