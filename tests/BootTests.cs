using UnityEngine;
using Util.Scenes;
using Xunit;

public class BootTests : GameTest
{
    [Fact]
    public void LogoTapOpensTitleWithVersion()
    {
        Boot();
        Find<LogoController>().ChangeScene();
        RunUntil(() => SceneLoaded(Scene._Title) && !SceneLoaded(Scene._Logo));
        Assert.Contains("[TitleController/Version] Ver 1.0.0", Output);
    }
}
