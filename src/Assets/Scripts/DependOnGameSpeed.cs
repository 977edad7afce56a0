/// <summary>
/// Three ways a value can relate to game speed.
/// </summary>
public enum DependOnGameSpeed {
	Depend = 0,
	None = 1,
	Reverse = 2
}
