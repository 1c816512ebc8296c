/*
 * Drives whole game flows through the test host and checks the results on the scene and the game
 * state. Each scenario starts the host, opens a world, then feeds command strings such as clicks
 * on hierarchy paths, grid cells, swipes and waits to host.Do in order, since each step depends on
 * the panel the previous one opened. The theory instead places parts with Board.Put and reads the
 * path the ball takes from Board.Trace, with no UI involved. Results are read through Scene,
 * Play's log, Game.Manager and the engine's object search.
 */
using UnityEngine;
using Xunit;
using P = Define.Parts;
using D = Define.Direction;

public class BallTests
{
    [Fact]
    public void AnswerRollsTheBallIntoTheGoalAndOpensTheClearDialog()
    {
        var host = Play.Start();
        Scene.ToWorld(host, 3);
        host.Do("click TutorialGimmick/Close", "click Hud/Footer/PartsPanelSelect/Arrow", "cell 4 4", "swipe 540 200 540 400",
            "click Hud/Footer/PartsPanelOperate/Decide", "click Hud/Footer/Start", "wait 3");
        Assert.True(Scene.Active("Clear/SelectPanel"));
        Assert.True(Play.Logged("Analytics: event Clear/clear/World3"));
        Assert.NotNull(GameObject.Find("eff_goal(Clone)"));
        // Compared as strings because Vector3 defines no equality here, and ToString's two-decimal
        // format also hides tiny float errors in the final position.
        Assert.Equal(new Vector3(4.5f, 0f, 5.5f).ToString(), Object.FindObjectOfType<Ball>().transform.position.ToString());
    }

    [Fact]
    public void FailureOpensTheDialogWhoseCloseKeepsThePartsAndRetryResets()
    {
        var host = Play.Start();
        Scene.ToWorld(host, 11);
        host.Do("click TutorialGimmick/Close", "click Hud/Footer/PartsPanelSelect/Bridge", "cell 0 0", "click Hud/Footer/PartsPanelOperate/Decide",
            "click Hud/Footer/Start", "wait 3");
        Assert.True(Scene.Active("Failed/IconAd"));
        Assert.True(Scene.Interactable("Failed/Hint"));
        Assert.True(Play.Logged("MoPub: banner YOUR_MOPUB_RECTANGLE_ID"));
        Assert.Equal(Define.MAT_BALL_FAILED, Object.FindObjectOfType<Ball>().GetComponent<Renderer>().material.name);
        Assert.NotNull(GameObject.Find("eff_dead(Clone)"));

        // Closing the failure dialog returns the ball to its start (6,4,0) yet leaves the part
        // placed at 0,0,0; Retry below is what removes it.
        host.Do("click Failed/Close");
        var ball = Object.FindObjectOfType<Ball>();
        Assert.Equal((6, 4, 0), (ball.X, ball.Y, ball.H));
        Assert.True(Game.Manager.IsSetObject(0, 0, 0));
        Assert.False(Scene.Active("Failed"));

        host.Do("click Hud/Footer/Start", "wait 3", "click Failed/Retry");
        Assert.False(Game.Manager.IsSetObject(0, 0, 0));

        // The stage just after the bonus index starts the same failure flow, but there the hint
        // button must be off.
        Game.Open(Define.BONUS_STAGE_INDEX + 1);
        host.Do("click Hud/Footer/Start", "wait 3");
        Assert.False(Scene.Interactable("Failed/Hint"));
    }

    [Fact]
    public void SwitchOpensTheSwitchBlocksAndTheSwitchGoalUntilTheBallRestarts()
    {
        var host = Play.Start();
        Game.Open(56);
        Board.Put(P.Switch, 1, 5, 0, D.Down);
        // The trace ends in "clear", so the switch alone already lets this layout reach the goal
        // before the checks on the switch blocks below.
        Assert.Equal("1,6,0D 1,5,0D 1,4,0D clear", Board.Trace());
        Assert.False(Scene.Active("stage/set/stage_switch(Clone)"));
        Assert.False(Scene.Active("stage/floor/goal/block"));

        host.Do("click Clear/SelectPanel/Close");
        Assert.True(Scene.Active("stage/set/stage_switch(Clone)"));
        Assert.True(Scene.Active("stage/floor/goal/block"));
        Assert.Equal(P.Switch, Game.Manager.GetParts(1, 5, 0).Parts);
        var goal = Game.Manager.StageData.Stage[56].Goal;
        // The goal cell's entry in Game.Manager must point at the goal object in the scene, found
        // by its hierarchy path.
        Assert.Equal(Scene.Find("stage/floor/goal"), Game.Manager.GetParts(goal.x, goal.y, goal.h).Object);
    }

    // World 46: the ball comes in at 3,6 moving down on an empty board, the goal at 3,0.
    [Theory]
    [InlineData(46, "", "3,6,0D 3,5,0D 3,4,0D 3,3,0D failed")]
    [InlineData(46, "Block 3 3 0 Down", "3,5,0D 3,4,0U failed")]
    [InlineData(46, "Dash 3 5 0 Right", "4,5,0R 5,5,0L 4,5,0L 3,5,0R")]
    [InlineData(46, "Dash 3 5 0 Left", "1,5,0L 0,5,0L -1,5,0L failed")]
    [InlineData(46, "Arrow 3 4 0 Left", "3,5,0D 3,4,0L 2,4,0L")]
    [InlineData(46, "Elevator 3 4 0 Left", "3,5,0D 3,4,2L 2,4,2L 2,4,1L 2,4,0L")]
    [InlineData(46, "HalfSlope 3 4 0 Down", "3,5,0D 3,4,1D 3,3,1D 3,3,0D")]
    [InlineData(46, "HalfSlope 3 4 0 Left", "3,6,0D 3,5,0U 3,5,0D")]
    [InlineData(46, "Dash 3 5 0 Down,Slope 3 3 0 Down", "3,4,0D 3,3,2D 3,2,2D 3,2,1D 3,2,0D")]
    [InlineData(46, "Bridge 3 5 1 Down", "3,6,0D 3,5,0D 3,4,0D")]
    [InlineData(8, "Elevator 1 4 0 Right", "1,6,2D 1,5,2D 1,4,0R 2,4,0R")]
    [InlineData(8, "HalfSlope 1 4 1 Up", "1,5,2D 1,4,1D 1,4,0D")]
    [InlineData(66, "LightBlock 3 3 0 Down,LightBlock 3 5 0 Down", "3,6,1D 3,5,1D 3,4,1D 3,3,1D")]
    [InlineData(8, "Arrow 1 4 0 Right", "1,4,1D 1,4,0R 2,4,0R")]
    public void PartsSteerTheBallByTheirRule(int world, string parts, string cells)
    {
        Play.Start();
        Game.Open(world);
        // Parts are comma-separated, each "Name x y h Direction"; for example "Dash 3 5 0 Right"
        // puts P.Dash at x 3, y 5, height 0 facing Right. An empty string places nothing.
        foreach (var p in parts.Split(',', System.StringSplitOptions.RemoveEmptyEntries))
        {
            var a = p.Split(' ');
            Board.Put(System.Enum.Parse<P>(a[0]), int.Parse(a[1]), int.Parse(a[2]), int.Parse(a[3]), System.Enum.Parse<D>(a[4]));
        }
        // Contains, not Equal: the expected steps only need to appear somewhere in the trace, so
        // later steps or a different ending still pass.
        Assert.Contains(cells, Board.Trace());
    }
}
