/// <summary>
/// Two modes: recording or playback.
/// </summary>
public enum RecordState
{
    Recording = 0,
    Playback = 1
}
