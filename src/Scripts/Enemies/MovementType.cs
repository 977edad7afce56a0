/// <summary>
/// How an enemy's movement is computed: Euler-based or function-based.
/// </summary>
public enum MovementType
{
	EulerBased = 0,
	FunctionBased = 1
}
