/*
 * Checks saved progress and the dialogs that follow a clear. Clearing worlds and bonus stages
 * writes the save file and opens later worlds, blocks and bonus stages. It also drives the release
 * popup, the review popup, the ads, the screenshot panel and the Next and StageSelect buttons.
 * Progress writes released and cleared flags straight into the SaveManager singleton, and
 * ClearWorld opens a stage, puts its answer and rolls the ball until clear. Many checks read back
 * the written file through Play.SaveFile rather than the in-memory save.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ProgressTests
{
    /// <summary>
    /// The same SaveManager instance the game uses, so flags set here are seen by the next scene
    /// load.
    /// </summary>
    static SaveManager Save => Singleton<SaveManager>.Instance;

    /// <summary>Worlds 1 to released open, with their blocks' bonus stages, and 1 to cleared clear; the config stays.</summary>
    static void Progress(int cleared, int released)
    {
        // Stage ids start at 1. For example Progress(8, 20) releases 1 to 20 and clears 1 to 8.
        for (var id = 1; id <= Define.MAX_STAGE; id++)
        {
            Save.Stage[id].IsReleased = id <= released;
            Save.Stage[id].IsClear = id <= cleared;
        }
        for (var b = 0; b < SaveManager.BLOCK_START.Length; b++)
        {
            // Each block's bonus stages are released when the block's first world is at or below
            // released.
            foreach (var bonus in SaveManager.BLOCK_BONUS[b]) Save.BonusStage[bonus].IsReleased = SaveManager.BLOCK_START[b] <= released;
        }
    }

    /// <summary>Plays a world or bonus stage with its answer until the clear dialog opens.</summary>
    static void ClearWorld(int world)
    {
        Game.Open(world);
        // Bonus answers come from bonus_clear.json, indexed by the stage number minus
        // BONUS_STAGE_INDEX.
        Game.PutAnswer(world > Define.BONUS_STAGE_INDEX ? Game.BonusAnswers.Stage[world - Define.BONUS_STAGE_INDEX] : Game.Manager.ClearData.Stage[world]);
        Assert.True(Game.Roll());
        // Two extra frames let the dialogs that follow the clear open.
        Host.Frames(2);
    }

    [Fact]
    public void ClearingWorld1SavesOpensWorld2AndTheDialogLeadsOn()
    {
        var host = Play.Start();
        // Tutorials are marked done so that no tutorial popup covers the buttons clicked later.
        Scene.SaveTutorialsDone();
        Scene.ToWorld(host, 1);
        // An expired ad gives way to a new one, which the clear shows.
        MoPub.ExpireInterstitialAd(Define.MOPUB_ID_INTERSTITIAL);
        // One Block at (2,5) clears world 1.
        host.Do("click Hud/Footer/PartsPanelSelect/Block", "cell 2 5", "click Hud/Footer/PartsPanelOperate/Decide", "click Hud/Footer/Start", "wait 2");
        Assert.True(Play.SaveFile().Stage[1].IsClear);
        Assert.True(Play.SaveFile().Stage[2].IsReleased);
        Assert.True(Play.Logged("MoPub: interstitial YOUR_MOPUB_INTERSTITIAL_ID shown"));
        Assert.Equal(Define.TEXT_POPUP_STAGE_RELEASE, Scene.Text("ReleaseStagePopup/Box/Comment"));
        host.Do("click ReleaseStagePopup/Box/ButtonL");
        Assert.False(Scene.Active("ReleaseStagePopup"));

        // Close hides the clear dialog and returns the ball to row FLOOR_Y, ready for another
        // start.
        host.Do("click Clear/SelectPanel/Close");
        Assert.False(Scene.Active("Clear"));
        Assert.Equal(Define.FLOOR_Y, Object.FindObjectOfType<Ball>().Y);
        host.Do("click Hud/Footer/Start", "wait 2");
        // After the second clear, exactly one such analytics line is in the log.
        Assert.Equal(1, Play.Count("Analytics: event Clear/clear/World1/0"));

        host.Do("click Clear/SelectPanel/Next", "wait 2.5");
        // Next starts the wait panel: after 2.5 seconds the gauge is near 0.5, Play is disabled
        // and a banner is logged.
        Assert.Equal(0.5f, Scene.Find("Clear/WaitPanel/Gauge").GetComponent<UnityEngine.UI.Slider>().value, 1);
        Assert.False(Scene.Interactable("Clear/WaitPanel/Play"));
        Assert.True(Play.Logged("MoPub: banner YOUR_MOPUB_RECTANGLE_ID"));
        // After 2.6 more seconds it reads "100 %" and shows the complete text, and Play then opens
        // stage 2.
        host.Do("wait 2.6");
        Assert.Equal("100 %", Scene.Text("Clear/WaitPanel/Percent"));
        Assert.True(Scene.Active("Clear/WaitPanel/TextComplate"));
        host.Do("click Clear/WaitPanel/Play", "wait 1");
        Assert.Equal(2, Game.Manager.StageNo);
    }

    [Fact]
    public void ScreenShotIsSavedAndSharedAndStageSelectLeaves()
    {
        var host = Play.Start();
        Scene.SaveTutorialsDone();
        ClearWorld(1);
        host.Do("click Clear/SelectPanel/ScreenShot");
        // The screenshot is written into the test's save folder.
        Assert.True(System.IO.File.Exists(Path.Combine(Play.SaveDir, Define.PATH_NAME_SCREENSHOT)));
        host.Do("click ScreenShot/Twitter");
        Assert.True(Play.Logged("Plugins: share \"" + Define.SHARE_TWITTER_COMMENT));
        host.Do("click ScreenShot/Close");
        Assert.False(Scene.Active("ScreenShot"));

        host.Do("click Hud/Footer/Start", "wait 2", "click Clear/SelectPanel/StageSelect", "wait 1");
        Assert.Equal("stage_select", Engine.SceneName);
    }

    [Fact]
    public void ClearingTheNewestBlockOpensTheNextWithItsBonus()
    {
        Play.Start();
        var opened = new System.Collections.Generic.List<string>();
        for (var no = 1; no <= Define.MAX_STAGE; no++)
        {
            // Every world is cleared in order, and each clear that opens something records its
            // start and end.
            Save.ClearStage(no, out var start, out var end);
            if (start >= 0) opened.Add(no + ":" + start + "-" + end);
            // After world 1, of the first three bonus entries only index 1 is released.
            if (no == 1) Assert.Equal(new[] { false, true, false }, Save.BonusStage.Take(3).Select(b => b.IsReleased));
        }
        // World 1 opens 2, world 2 opens 3 to 20, and from then on each tenth world opens the next
        // ten, ending with 90 opening 91 to 100.
        Assert.Equal("1:2-2 2:3-20 20:21-30 30:31-40 40:41-50 50:51-60 60:61-70 70:71-80 80:81-90 90:91-100", string.Join(" ", opened));
        Assert.All(Save.BonusStage.Skip(1), b => Assert.True(b.IsReleased));

        // Only the newest open block counts; a bonus alone reports end -1.
        Save.InitData();
        // After InitData, clearing unreleased world 5 reports start -1.
        Save.ClearStage(5, out var s1, out _);
        Assert.Equal(-1, s1);
        for (var id = 3; id <= 20; id++) Save.Stage[id].IsReleased = true;
        Save.ClearStage(1, out _, out _);
        // With 3 to 20 released by hand, clearing 2 reports start 2 and end -1.
        Save.ClearStage(2, out var s2, out var e2);
        Assert.Equal((2, -1), (s2, e2));
        Save.ClearStage(Define.BONUS_STAGE_INDEX + 1, out _, out _);
        // A bonus clear is written to the save file.
        Assert.True(Play.SaveFile().BonusStage[1].IsClear);
    }

    [Fact]
    public void ReviewPopupComesAtItsMilestonesUntilAccepted()
    {
        var host = Play.Start();
        Progress(8, 20);
        // Worlds 1 and 2 are made uncleared again while 3 to 8 stay cleared.
        Save.Stage[1].IsClear = Save.Stage[2].IsClear = false;
        ClearWorld(9);
        // Clearing 9 shows the first review text. ButtonR declines, leaving IsReview false and
        // opening no store page.
        Assert.Equal(Define.TEXT_REVIEW[0, 0], Scene.Text("Review/Box/Comment"));
        host.Do("click Review/Box/ButtonR");
        Assert.False(Save.Config.IsReview);
        Assert.False(Play.Logged("Plugins: open store page"));

        ClearWorld(Define.BONUS_STAGE_INDEX + 4);
        // A bonus clear shows review text row 2.
        Assert.Equal(Define.TEXT_REVIEW[2, 0], Scene.Text("Review/Box/Comment"));
        host.Do("click Review/Box/ButtonR");

        Progress(29, 30);
        ClearWorld(30);
        Assert.Equal(Define.TEXT_REVIEW[1, 0], Scene.Text("Review/Box/Comment"));
        // Clearing 30 shows review row 1 and holds the release popup until the review closes.
        Assert.False(Scene.Active("ReleaseStagePopup"));
        // ButtonL opens the store page, saves IsReview and then lets the release popup appear.
        host.Do("click Review/Box/ButtonL", "wait 0.1");
        Assert.True(Play.Logged("Plugins: open store page"));
        Assert.True(Play.SaveFile().Config.IsReview);
        Assert.True(Scene.Active("ReleaseStagePopup"));

        Progress(6, 20);
        ClearWorld(7);
        // Once IsReview is set, no review popup opens.
        Assert.False(Scene.Active("Review"));
    }

    [Fact]
    public void UnlockPopupSaysWhatOpenedAndNextNeedsAnOpenNextWorld()
    {
        var host = Play.Start();
        Progress(79, 80);
        ClearWorld(80);
        // Clearing 80 with it newly released gives the stage-only text and leaves Next usable.
        Assert.Equal(Define.TEXT_POPUP_STAGE_ONLY_RELEASE, Scene.Text("ReleaseStagePopup/Box/Comment"));
        Assert.True(Scene.Interactable("Clear/SelectPanel/Next"));

        Progress(1, 20);
        // With bonus stages 1 and 2 locked, clearing world 2 gives the bonus text.
        Save.BonusStage[1].IsReleased = Save.BonusStage[2].IsReleased = false;
        ClearWorld(2);
        Assert.Equal(Define.TEXT_POPUP_BONUS_RELEASE, Scene.Text("ReleaseStagePopup/Box/Comment"));

        // Next is disabled after 45, whose next world stays locked under Progress(1, 20), after
        // 100 and after a bonus stage.
        ClearWorld(45);
        Assert.False(Scene.Interactable("Clear/SelectPanel/Next"));
        ClearWorld(100);
        Assert.False(Scene.Interactable("Clear/SelectPanel/Next"));
        ClearWorld(Define.BONUS_STAGE_INDEX + 1);
        Assert.False(Scene.Interactable("Clear/SelectPanel/Next"));
    }

    [Fact]
    public void ProgressLastsAfterARestart()
    {
        Play.Start();
        ClearWorld(1);
        var host = Play.Start(keepSave: true);
        host.Do("click Title/Start", "wait 2");
        // After the restart, world 2 shows no release marker and world 1 shows its clear marker.
        Assert.False(Scene.Active("StageSelect/scroll_area/scroll/content/page0/world2/release"));
        Assert.True(Scene.Active("StageSelect/scroll_area/scroll/content/page0/world1/clear"));
    }

    [Fact]
    public void EachTitleDebugButtonWritesItsSave()
    {
        var host = Play.Start();
        host.Do("click Title/Debug/DebugSaveAllClear");
        // AllClear clears every stage and bonus stage and sets every stage's IsHint.
        Assert.True(Play.SaveFile().Stage.Skip(1).All(s => s.IsClear && s.IsHint) && Play.SaveFile().BonusStage.Skip(1).All(s => s.IsClear));
        host.Do("click Title/Debug/DebugSaveAllOpen");
        // AllOpen releases every stage uncleared and sets the second tutorial flag.
        Assert.True(Play.SaveFile().Stage.Skip(1).All(s => s.IsReleased && !s.IsClear) && Play.SaveFile().Config.IsTutorial2);
        host.Do("click Title/Debug/DebugSaveUnder75");
        Assert.Equal(75, Play.SaveFile().Stage.Count(s => s.IsReleased));
        host.Do("click Title/Debug/DebugSaveTutorialClear");
        // TutorialClear leaves 20 released, 2 cleared and 2 bonus stages released.
        Assert.Equal((20, 2, 2), (Play.SaveFile().Stage.Count(s => s.IsReleased), Play.SaveFile().Stage.Count(s => s.IsClear), Play.SaveFile().BonusStage.Count(s => s.IsReleased)));
        host.Do("click Title/Debug/DebugSaveInit");
        Assert.Equal((1, false), (Play.SaveFile().Stage.Count(s => s.IsReleased), Play.SaveFile().Config.IsTutorial1));
    }
}
