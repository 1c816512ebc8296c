/*
 * Drives the stage-select screen through a scripted host. Each test starts play, can unlock
 * everything with the title's debug button, presses Start and waits for the new screen. It then
 * sends drag and click commands by scene path and checks which objects are active, what the
 * confirm and release dialogs say, and which stage the game manager opens. Every page and world
 * path is built from the Scroll and Content constants, so they all sit under the scroll content.
 */
using UnityEngine;
using Xunit;

public class StageSelectTests
{
    const string Scroll = "StageSelect/scroll_area/scroll";
    /// <summary>
    /// The trailing slash lets a page name such as "page0/world1" be appended directly.
    /// </summary>
    const string Content = Scroll + "/content/";

    /// <summary>
    /// Starts play and moves to the stage-select screen; with allOpen the debug unlock is clicked
    /// first, while the title is still showing, and the wait 2 gives the screen change time to
    /// finish.
    /// </summary>
    static Host Open(bool allOpen = false)
    {
        var host = Play.Start();
        if (allOpen) host.Do("click Title/Debug/DebugSaveAllOpen");
        host.Do("click Title/Start", "wait 2");
        return host;
    }

    [Fact]
    public void ASwipeTurnsThePageAndATapOnAWorldConfirmsAndStartsIt()
    {
        var host = Open();
        Assert.False(Scene.Active(Content + "page0/world1/release"));
        Assert.True(Scene.Active(Content + "page0/world2/release"));
        Assert.False(Scene.Active(Content + "page1"));

        // A horizontal drag of -300 turns to the next page and opens no dialog, even though it
        // starts on world1; a drag of +300 turns back.
        host.Do("drag " + Scroll + " " + Content + "page0/world1/open/num -300 0");
        Assert.True(Scene.Active(Content + "page1/world11"));
        Assert.False(Scene.Active("StageSelect/Confirm"));
        host.Do("drag " + Scroll + " " + Content + "page1/world11/open/num 300 0");
        Assert.True(Scene.Active(Content + "page0"));

        // A drag of only 10,5 counts as a tap on world1, so the confirm dialog shows stage 1;
        // ButtonR closes it and ButtonL starts the game.
        host.Do("drag " + Scroll + " " + Content + "page0/world1/open/num 10 5");
        Assert.Equal(string.Format(Define.STAGE_SELECT_TEXT_CONFIRM, 1), Scene.Text("StageSelect/Confirm/Box/Comment"));
        host.Do("click StageSelect/Confirm/Box/ButtonR");
        Assert.False(Scene.Active("StageSelect/Confirm"));
        host.Do("click " + Content + "page0/world1", "click StageSelect/Confirm/Box/ButtonL", "wait 1");
        Assert.Equal("game", Engine.SceneName);
        Assert.Equal(1, Game.Manager.StageNo);
    }

    [Fact]
    public void ALockedWorldOrBonusSaysWhichWorldsOpenIt()
    {
        var host = Open();
        // A zero-length drag on world2's lock overlay acts as a tap and shows the release text for
        // it.
        host.Do("drag " + Scroll + " " + Content + "page0/world2/release 0 0");
        Assert.Equal(string.Format(Define.TEXT_BONUS_RELEASE, 1, 1, 1), Scene.Text("StageSelect/Release/Box/Comment"));
        host.Do("click StageSelect/Release/Box/ButtonL");
        Assert.False(Scene.Active("StageSelect/Release"));

        host.Do("click " + Content + "page0/world5/release");
        Assert.Equal(string.Format(Define.TEXT_BONUS_RELEASE, 2, 2, 1), Scene.Text("StageSelect/Release/Box/Comment"));
        // Ten long left swipes, one from each page, step through pages 0 to 9 to reach page10,
        // where the bonus panels are.
        for (var page = 0; page < 10; page++) host.Do("drag " + Scroll + " " + Content + "page" + page + " -500 0");
        host.Do("click " + Content + "page10/bonus1/release");
        Assert.Equal(string.Format(Define.TEXT_BONUS_RELEASE, 1, 1, 1), Scene.Text("StageSelect/Release/Box/Comment"));
        Assert.Equal(Define.TEXT_BONUS_TITLE + " 1", Scene.Text(Content + "page10/bonus1/bonus/title"));
    }

    [Fact]
    public void AfterAllOpenABonusPanelStartsItsBonusStage()
    {
        var host = Open(allOpen: true);
        Assert.False(Scene.Active(Content + "page0/world9/release"));
        for (var page = 0; page < 10; page++) host.Do("drag " + Scroll + " " + Content + "page" + page + " -500 0");
        Assert.False(Scene.Active(Content + "page10/bonus8/release"));
        // A drag of 3,0 on bonus2 counts as a tap; confirming it starts stage BONUS_STAGE_INDEX +
        // 2.
        host.Do("drag " + Scroll + " " + Content + "page10/bonus2/bonus 3 0");
        Assert.Equal(Define.BONUS_SELECT_TEXT_CONFIRM, Scene.Text("StageSelect/Confirm/Box/Comment"));
        host.Do("click StageSelect/Confirm/Box/ButtonL", "wait 1");
        Assert.Equal(Define.BONUS_STAGE_INDEX + 2, Game.Manager.StageNo);
    }

    [Fact]
    public void OnScrollTurnsOnlyOnALongSwipeAndStopsAtTheEnds()
    {
        Open();
        var select = Object.FindObjectOfType<StageSelect>();
        // A move of (-80, 90) returns false and leaves page0 showing, while (+100, 0) returns true
        // but page0 stays because it is the first page.
        Assert.False(select.OnScroll(new Vector2(500, 900), new Vector2(420, 990)));
        Assert.True(Scene.Active(Content + "page0"));
        Assert.True(select.OnScroll(new Vector2(500, 900), new Vector2(600, 900)));
        Assert.True(Scene.Active(Content + "page0"));
        // A move of (-200, 0) turns to page1, and the content moves by one page width to x =
        // -1080.
        Assert.True(select.OnScroll(new Vector2(500, 900), new Vector2(300, 900)));
        Assert.True(Scene.Active(Content + "page1"));
        Assert.Equal(-1080f, select.Content.anchoredPosition.x);

        // A short drag that ends on another panel than it started on taps nothing.
        var scroll = Scene.Find(Scroll).GetComponent<CustomScrollRect>();
        var ped = new UnityEngine.EventSystems.PointerEventData
        {
            pressPosition = new Vector2(500, 900), position = new Vector2(520, 900),
            pointerPress = Scene.Find(Content + "page1/world11"), lastPress = Scene.Find(Content + "page1/world11"),
            pointerEnter = Scene.Find(Content + "page1/world12/open/num"),
        };
        // The drag is begun and ended directly on the scroll rect, with no move in between, so
        // only the press, enter and position data in ped decide the result.
        scroll.OnBeginDrag(ped);
        scroll.OnEndDrag(ped);
        Assert.False(Scene.Active("StageSelect/Confirm"));
    }
}
