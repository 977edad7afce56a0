// Stand-in for the Immersion TouchSense haptics SDK (TouchSense): nothing vibrates; the effects played
// are recorded.
using System.Collections.Generic;

public class TouchSense
{
    static TouchSense current;

    // Made on first use; the host may set a fresh one.
    public static TouchSense instance
    {
        get { return current ?? (current = new TouchSense()); }
        set { current = value; }
    }

    // Ids of the built-in effects played, in order.
    public readonly List<int> PlayedEffects = new List<int>();

    public bool IsPlaying { get; private set; }

    public void playBuiltinEffect(int effectId)
    {
        PlayedEffects.Add(effectId);
        IsPlaying = true;
    }

    public void stopPlayingBuiltinEffect()
    {
        IsPlaying = false;
    }
}
