/*
 * Plays through the guided first two worlds and the gimmick popups. Both go through the save
 * file's tutorial flags and the TutorialManager singleton. The steps check the red highlights,
 * which buttons are interactable and what happens when the game is opened again after the flags
 * are set.
 */
using UnityEngine;
using Xunit;

public class TutorialTests
{
    const string Panels = "Hud/Footer/PartsPanelSelect/";

    [Fact]
    public void Worlds1And2LeadStepByStepOnce()
    {
        var host = Play.Start();
        const string ToWorld1 = "click StageSelect/scroll_area/scroll/content/page0/world1";
        // ToWorld1 with ButtonL opens world 1 from stage select; it is reused later to enter the
        // world again.
        host.Do("click Title/Start", "wait 2", ToWorld1, "click StageSelect/Confirm/Box/ButtonL", "wait 2");

        // A fall does not end the tutorial: it runs again on the next entry.
        host.Do("click " + Panels + "Block", "cell 2 5", "click Hud/Footer/PartsPanelOperate/Decide", "click Hud/Footer/Reset",
            "click Hud/Footer/Start", "wait 3", "click Hud/Header/Return", "wait 2");
        // After a failed run and a return, IsTutorial1 stays false, so the tutorial runs again on
        // the next entry.
        Assert.False(Play.SaveFile().Config.IsTutorial1);
        host.Do(ToWorld1, "click StageSelect/Confirm/Box/ButtonL", "wait 2");
        var tutorial = Singleton<TutorialManager>.Instance;
        Assert.True(tutorial.IsTutorial);
        Assert.True(Scene.Active("TutorialManager/RedPartsPanel"));
        // In world 1 the red panel highlight sits at x = 270; in world 2 it moves to 450.
        Assert.Equal(270f, tutorial.RedPartsPanel.GetComponent<RectTransform>().anchoredPosition.x);

        // Block ends up selected after HalfBlock, yet tapping cell 1,5 keeps the operate panel
        // hidden.
        host.Do("click " + Panels + "HalfBlock", "click " + Panels + "Block", "cell 1 5");
        Assert.Equal(Define.Parts.Block, Game.Manager.SelectParts);
        Assert.False(Scene.Active("Hud/Footer/PartsPanelOperate"));
        // Cancel before Decide still leaves a block placed at cell 2,5, layer 0.
        host.Do("cell 2 5", "click Hud/Footer/PartsPanelOperate/Cancel", "click Hud/Footer/PartsPanelOperate/Decide");
        Assert.True(Game.Manager.IsSetObject(2, 5, 0));
        host.Do("click Hud/Footer/Start", "wait 2");
        Assert.True(Scene.Active("Clear"));
        Assert.True(Scene.Interactable("Clear/SelectPanel/Next"));
        // On the tutorial clear only Next can be pressed, and no interstitial ad is shown.
        Assert.False(Scene.Interactable("Clear/SelectPanel/Close") || Scene.Interactable("Clear/SelectPanel/StageSelect"));
        Assert.True(Scene.Active("TutorialManager/RedNextWorld"));
        Assert.False(Play.Logged("MoPub: interstitial YOUR_MOPUB_INTERSTITIAL_ID shown"));

        host.Do("click Clear/SelectPanel/Next", "wait 2");
        Assert.Equal(2, Game.Manager.StageNo);
        Assert.Equal(450f, Singleton<TutorialManager>.Instance.RedPartsPanel.GetComponent<RectTransform>().anchoredPosition.x);
        host.Do("click " + Panels + "HalfBlock", "cell 2 5", "click Hud/Footer/PartsPanelOperate/Decide", "click Hud/Footer/Start", "wait 2");
        Assert.True(Scene.Interactable("Clear/SelectPanel/StageSelect"));
        // Clearing world 2 sets both tutorial flags, after which opening world 1 starts no
        // tutorial.
        Assert.True(Singleton<SaveManager>.Instance.Config.IsTutorial1 && Singleton<SaveManager>.Instance.Config.IsTutorial2);

        Game.Open(1);
        Assert.False(Singleton<TutorialManager>.Instance.IsTutorial);
    }

    [Fact]
    public void AGimmickPopupOpensOnItsFirstWorldOnceAndTheGameWaits()
    {
        var host = Play.Start();
        Scene.ToWorld(host, 3);
        Assert.Equal(Define.GIMMICK_TUTORIAL_DESC[0], Scene.Text("TutorialGimmick/Desc"));
        var image = Scene.Find("TutorialGimmick/Image").GetComponent<UnityEngine.UI.RawImage>();
        var frame = image.texture.name;
        host.Do("wait 0.5");
        // The popup image is animated: its texture name changes within half a second.
        Assert.NotEqual(frame, image.texture.name);
        host.Do("click Hud/Footer/Start", "wait 0.5");
        // While the popup is open, pressing Start leaves the ball at FLOOR_X.
        Assert.Equal(Define.FLOOR_X, Object.FindObjectOfType<Ball>().X);

        host.Do("click TutorialGimmick/Close");
        Assert.False(Scene.Active("TutorialGimmick"));
        Game.Open(3);
        Assert.False(Scene.Active("TutorialGimmick"));
        // A restart with the kept save still shows no popup in world 3, but world 36 opens the
        // popup with the third description.
        host = Play.Start(keepSave: true);
        Scene.ToWorld(host, 3);
        Assert.False(Scene.Active("TutorialGimmick"));
        Game.Open(36);
        Assert.Equal(Define.GIMMICK_TUTORIAL_DESC[2], Scene.Text("TutorialGimmick/Desc"));
    }
}
