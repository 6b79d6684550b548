using Xunit;

public class SmokeTests : GameTest
{
    [Fact]
    public void HostCreatesWorldAndPlayer()
    {
        Host();
        Assert.NotNull(game.world);
        Assert.NotNull(game.player);
    }
}
