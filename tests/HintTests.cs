/*
 * Checks the hint flow and the stage's answer around it. The answer part is present when the game
 * scene first starts, is captured into Hint.AnswerTex, and is taken away during the fade. The hint
 * dialog then moves from Step1 through a logged video to Step3 with the answer image, and that
 * state is remembered for the world after a restart. A hint opened over the failed dialog hides
 * its icon ad, and a bonus stage opens no hint.
 */
using UnityEngine;
using Xunit;

public class HintTests
{
    [Fact]
    public void TheAnswerIsCapturedAtTheStartAndShownAfterTheVideo()
    {
        var host = Play.Start();
        host.Do("click Title/Debug/DebugSaveAllOpen", "click Title/Start", "wait 2", "click StageSelect/scroll_area/scroll/content/page0/world3",
            "click StageSelect/Confirm/Box/ButtonL");
        while (Engine.SceneName != "game") Host.Frames(1);
        Host.Frames(1);
        // At that moment world 3's answer Arrow is still set at (4,4,0), and the fade is FadeOut.
        Assert.Equal(Define.Parts.Arrow, Game.Manager.GetParts(4, 4, 0).Parts);
        Assert.Equal(FadeManager.Fade.FadeOut, FadeManager.Instance.GetFade());
        // After a second the arrow is gone, its stock reads "1", the fade is FadeIn, and the
        // captured AnswerTex remains.
        host.Do("wait 1");
        Assert.False(Game.Manager.IsSetObject(4, 4, 0));
        Assert.Equal("1", Scene.Text("Hud/Footer/PartsPanelSelect/Arrow/num"));
        Assert.Equal(FadeManager.Fade.FadeIn, FadeManager.Instance.GetFade());
        Assert.NotNull(Game.Manager.Hint.AnswerTex);

        host.Do("click TutorialGimmick/Close", "click Hud/Header/Hint");
        // The first hint opens at Step1 with its background shown and sets IsGUI.
        Assert.True(Scene.Active("Hint/Step1") && Game.Manager.Hint.Bg.activeInHierarchy);
        Assert.True(Game.Manager.IsGUI);
        // Watch logs a video and goes straight to Step3.
        host.Do("click Hint/Step1/Watch");
        Assert.True(Play.Logged("Video: "));
        Assert.True(Scene.Active("Hint/Step3"));
        var image = Scene.Find("Hint/Step3/Image").GetComponent<UnityEngine.UI.Image>();
        // The answer image is sized to the screen width and to the captured texture's height.
        Assert.Equal((Screen.width, Game.Manager.Hint.AnswerTex.height), ((int)image.rectTransform.sizeDelta.x, (int)image.rectTransform.sizeDelta.y));
        // Exactly one analytics line for world 3's hint is logged.
        Assert.Equal(1, Play.Count("Analytics: event Hint/hint/World3/0"));
        host.Do("click Hint/Step3/Close");
        Assert.False(Scene.Active("Hint/Step3"));
        Assert.False(Game.Manager.IsGUI);

        // Remembered for the world, also after a restart.
        host = Play.Start(keepSave: true);
        Scene.ToWorld(host, 3);
        host.Do("click TutorialGimmick/Close", "click Hud/Header/Hint");
        Assert.True(Scene.Active("Hint/Step3"));
        Assert.False(Scene.Active("Hint/Step1"));
    }

    [Fact]
    public void HintOverTheFailedDialogHidesItsIconAdAndBonusStagesHaveNone()
    {
        var host = Play.Start();
        Game.Open(7);
        // Start, then a 3-second wait until the failed dialog is up, then its Hint button.
        host.Do("click Hud/Footer/Start", "wait 3", "click Failed/Hint");
        // Both must be false: the icon ad is hidden and the hint background is not active.
        Assert.False(Scene.Active("Failed/IconAd") || Game.Manager.Hint.Bg.activeInHierarchy);
        host.Do("click Hint/Step1/Close");
        Assert.True(Scene.Active("Failed/IconAd"));

        Game.Open(Define.BONUS_STAGE_INDEX + 3);
        // A bonus stage's parts_fixed is expected to hold exactly one child.
        Assert.Equal(0, Scene.Find("parts_fixed").transform.childCount - 1);
        // On a bonus stage the Hint button opens no step and leaves IsGUI false.
        host.Do("click Hud/Header/Hint");
        Assert.False(Scene.Active("Hint/Step1"));
        Assert.False(Game.Manager.IsGUI);
    }
}
