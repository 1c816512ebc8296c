/*
 * Checks the title screen: it starts the looping music, shows the banner and reports the Title
 * screen once. A double press of Start plays one start sound and one fade, and the stage-select
 * screen comes after a two-second wait.
 */
using UnityEngine;
using Xunit;

public class TitleTests
{
    [Fact]
    public void StartFadesOutToStageSelectOnce()
    {
        var host = Play.Start();
        Assert.Equal(1, Play.Count("Audio: play sound/bgm (loop)"));
        Assert.Contains(Engine.Log, l => l.StartsWith("MoPub: banner YOUR_MOPUB_BANNER_ID") && l.EndsWith("shown"));
        Assert.Equal(1, Play.Count("Analytics: screen Title"));

        // The second click comes during the fade, so it adds no second start sound and no second
        // transition.
        host.Do("click Title/Start", "click Title/Start");
        Assert.Equal(1, Play.Count("Audio: play sound/se_start"));
        Assert.Equal(FadeManager.Fade.FadeOut, FadeManager.Instance.GetFade());
        Assert.Equal("title", Engine.SceneName);

        // The scene changes only after the fade-out ends, and the music is stopped once at that
        // point.
        host.Do("wait 2");
        Assert.Equal("stage_select", Engine.SceneName);
        Assert.Equal(1, Play.Count("Audio: stop sound/bgm"));

        // A fade started by a finished fade's callback keeps its own callback.
        var chained = 0;
        FadeManager.Instance.BlackOut(0.1f, () => FadeManager.Instance.BlackIn(0.1f, () => chained++));
        host.Do("wait 0.5");
        Assert.Equal(1, chained);
    }
}
