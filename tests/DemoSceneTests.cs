/*
 * Boots the demo scene, then presses the IMGUI Play button. It checks that this adds a PlayGame
 * component to MainMenu, that PlayGame logs when it wakes, and that no exception was logged.
 */
extern alias Toolkit;
using UnityEngine;
using Xunit;

public class DemoSceneTests
{
    [Fact]
    public void PlayAddsPlayGameByItsNameAndItWakes()
    {
        TestHost.Boot(DemoStart.Register, DemoStart.ScenePath);
        Assert.Contains("This class is referenced in the scene", Host.Output);

        TestHost.Run("gui Play");

        Assert.NotNull(Host.Find("MainMenu").GetComponent<Toolkit::PlayGame>());
        Assert.Contains(Host.Output, line => line.StartsWith("[PlayGame] "));
        Assert.Empty(Host.Exceptions);
    }
}
