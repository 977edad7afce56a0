/// <summary>
/// Vibration setting: off, low or high.
/// </summary>
public enum VibrationStrength
{
    Off = 0,
    Low = 1,
    High = 2
}
