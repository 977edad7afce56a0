using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void LaunchReachesLevelOneAlive()
    {
        Launch.Game();
        Assert.Equal(GameState.Alive, MainScript.instance.GameState);
        Assert.Equal(1, MainScript.instance.CurrentLevelId);
    }
}
