/*
 * Drives the game scene through the test host and checks that a stage's walls, floor, tunnels,
 * goal and ball are built from its stage data, and that the HUD buttons reset, step and leave the
 * stage. Some tests walk in from the title with host commands and others jump in with Game.Open.
 * All of them read state back through Game.Manager and the scene paths in Scene. Play.Start
 * deletes the save file first, so each test begins at the title with no progress unless it builds
 * some.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class GameSceneTests
{
    [Fact]
    public void StageBuildsFromItsDataAndTheHudReloadsIt()
    {
        var host = Play.Start();
        // The debug save button releases every stage, which lets world 1 be picked from page 0 of
        // stage select.
        host.Do("click Title/Debug/DebugSaveAllOpen", "click Title/Start", "wait 2");
        host.Do("click StageSelect/scroll_area/scroll/content/page0/world1", "click StageSelect/Confirm/Box/ButtonL", "wait 2");
        // Setting StageNo on the manager and pressing its jump button reloads the scene at stage
        // 50 without going back through stage select.
        host.Do("set GameManager StageNo 50", "button GameManager JumpButton", "wait 2");

        // World 50: start and a tunnel on the left wall, a tunnel on the right, a gated goal.
        Assert.Equal(50, Game.Manager.StageNo);
        // The builder must leave out wall00 and wall40 on the left wall, while their neighbour
        // wall10 still stands.
        Assert.False(Scene.Active("stage/wall_left/wall00"));
        Assert.False(Scene.Active("stage/wall_left/wall40"));
        Assert.True(Scene.Active("stage/wall_left/wall10"));
        Assert.True(Scene.Active("stage/wall_left/start"));
        Assert.True(Scene.Active("stage/wall_left/tunnel0"));
        Assert.True(Scene.Active("stage/wall_right/tunnel0"));
        Assert.True(Scene.Active("stage/floor/goal/gate"));
        // No normal tile is built at (4,3), the cell where the tunnel test finds the goal, while
        // the neighbouring tile 44 exists.
        Assert.False(Scene.Active("stage/floor/Floor_normal43"));
        Assert.True(Scene.Active("stage/floor/Floor_normal44"));
        // Material names come from Define.PathStageMaterial indexed by the stage colour, so world
        // 50 is expected to paint both walls and floor Blue.
        Assert.Equal(Define.PathStageMaterial[(int)Define.StageColor.Blue], Scene.Find("stage/wall_right/wall10").GetComponent<Renderer>().material.name);
        Assert.Equal(Define.PathStageMaterial[(int)Define.StageColor.Blue], Scene.Find("stage/floor/Floor_normal00").GetComponent<Renderer>().material.name);
        var ball = Object.FindObjectOfType<Ball>();
        // The ball starts at x 0, y 6, height 0, facing Down.
        Assert.Equal((0, 6, 0, Define.Direction.Down), (ball.X, ball.Y, ball.H, ball.Dir));
        // The position is compared as strings, so the check holds only to Vector3.ToString's
        // rounding and not to the exact floats.
        Assert.Equal(new Vector3(0.5f, 0f, 7f).ToString(), ball.transform.position.ToString());

        // Reset takes a placed part away and fills the stock again.
        host.Do("click Hud/Footer/PartsPanelSelect/Dash", "cell 0 5", "click Hud/Footer/PartsPanelOperate/Decide");
        // Selecting Dash, touching cell (0,5) and pressing Decide sets the part at level 0 of that
        // cell.
        Assert.True(Game.Manager.IsSetObject(0, 5, 0));
        // The Dash part's child "plate" takes the conveyor texture of the stage colour, here Blue.
        Assert.Equal(Define.PathStageConveyorTex[(int)Define.StageColor.Blue], Game.Manager.GetParts(0, 5, 0).Object.transform.FindChild("plate").GetComponent<Renderer>().material.mainTexture.name);
        // The short wait lets the reset finish before the cell and the stock are read.
        host.Do("click Hud/Footer/Reset", "wait 0.1");
        Assert.False(Game.Manager.IsSetObject(0, 5, 0));
        // The stock label returns to "1", so the placed Dash went back into the stock.
        Assert.Equal("1", Scene.Text("Hud/Footer/PartsPanelSelect/Dash/num"));

        // Next moves one stage up, from 50 to 51.
        host.Do("click Hud/Footer/Next", "wait 1");
        Assert.Equal(51, Game.Manager.StageNo);
        // Two Prev clicks go from 51 to 50 and then to 49, and each wait lets the reload finish
        // before the next click.
        host.Do("click Hud/Footer/Prev", "wait 2", "click Hud/Footer/Prev", "wait 2");
        Assert.Equal(49, Game.Manager.StageNo);
        // Return leaves the game for the stage_select scene.
        host.Do("click Hud/Header/Return", "wait 1");
        Assert.Equal("stage_select", Engine.SceneName);
    }

    [Fact]
    public void StageNumbersWrapAndBonusStagesBuildFromTheirOwnData()
    {
        var host = Play.Start();
        // Game.Open sets GameManager.NextStageNo and loads the "game" scene directly, skipping the
        // title and stage select.
        Game.Open(100);
        // Next on the last world, 100, wraps to 1, and Prev on 1 wraps back to 100.
        host.Do("click Hud/Footer/Next", "wait 1");
        Assert.Equal(1, Game.Manager.StageNo);
        host.Do("click Hud/Footer/Prev", "wait 1");
        Assert.Equal(100, Game.Manager.StageNo);

        // Numbers above BONUS_STAGE_INDEX open bonus stages, so this opens bonus stage 6, built
        // from BonusStageData.Stage[6].
        Game.Open(Define.BONUS_STAGE_INDEX + 6);
        Assert.True(Game.Manager.IsBonusStage);
        var data = Game.Manager.BonusStageData.Stage[6];
        // The goal's world x, truncated to an int, must equal the data's Goal.x.
        Assert.Equal(data.Goal.x, (int)Scene.Find("stage/floor/goal").transform.position.x);
        // Each tunnel entry in the bonus data yields one StartController whose name starts with
        // "tunnel".
        Assert.Equal(data.Tunnel.Length, Object.FindObjectsOfType<StartController>().Count(s => s.name.StartsWith("tunnel")));
    }

    [Fact]
    public void FloorModesListHolesOrFloors()
    {
        Play.Start();
        Game.Open(11);
        // Stage 11 uses FloorSetMode.Delete, so its Floor list names the cells to remove.
        var holes = Game.Manager.StageData.Stage[11].Floor;
        Assert.Equal(StageAsset.FloorSetMode.Delete, Game.Manager.StageData.Stage[11].FloorSetMode);
        // The first listed cell is None in the grid and has no floor object at its GO_PATH_FLOOR
        // path.
        Assert.Equal(Define.Floor.None, Game.Manager.Floor[holes[0].x, holes[0].y]);
        Assert.False(Scene.Active(string.Format(Define.GO_PATH_FLOOR, holes[0].x, holes[0].y)));
        // Exactly 35 cells remain non-None after the listed holes are removed.
        Assert.Equal(35, Game.Manager.Floor.Cast<Define.Floor>().Count(f => f != Define.Floor.None));

        Game.Open(6);
        // Stage 6 uses FloorSetMode.Insert, so its list names the only floor cells, and the count
        // of non-None cells equals the list's length.
        var floors = Game.Manager.StageData.Stage[6].Floor;
        Assert.Equal(StageAsset.FloorSetMode.Insert, Game.Manager.StageData.Stage[6].FloorSetMode);
        Assert.Equal(Define.Floor.Normal, Game.Manager.Floor[floors[0].x, floors[0].y]);
        Assert.Equal(floors.Length, Game.Manager.Floor.Cast<Define.Floor>().Count(f => f != Define.Floor.None));
        Assert.True(Scene.Active(string.Format(Define.GO_PATH_FLOOR, floors[0].x, floors[0].y)));
    }

    [Fact]
    public void RaisedGoalStandsOnDummiesAndFloorGoalHasNoTile()
    {
        Play.Start();
        Game.Open(1);
        var gm = Game.Manager;
        // Stage 1's goal at (2,4) is raised: levels 0 and 1 hold dummy parts of kind Goal, and
        // goal_dummy has two children.
        Assert.All(new[] { 0, 1 }, h => Assert.True(gm.GetParts(2, 4, h).IsDummy && gm.GetParts(2, 4, h).Parts == Define.Parts.Goal));
        Assert.Equal(2, Scene.Find("stage/goal_dummy").transform.childCount);
        Assert.NotNull(gm.GetGoal(2, 4, 2));
        // GetGoal finds the goal only at its own level, 2, and not at level 0.
        Assert.Null(gm.GetGoal(2, 4, 0));
        // The cell still counts as floor under the raised goal.
        Assert.True(gm.IsFloor(2, 4));

        Game.Open(3);
        // Stage 3's goal sits on the floor: Floor[4,5] is Goal, no normal tile is built there, and
        // no dummies are made.
        Assert.Equal(Define.Floor.Goal, Game.Manager.Floor[4, 5]);
        Assert.False(Scene.Active("stage/floor/Floor_normal45"));
        Assert.Equal(0, Scene.Find("stage/goal_dummy").transform.childCount);
    }

    [Fact]
    public void TunnelsPairByIdAndTheGateOpensOnceAllArePassed()
    {
        var host = Play.Start();
        Game.Open(50);
        var gm = Game.Manager;
        // IsTunnel returns a tunnel's id. The wall cell at x = FLOOR_X, y 5 gives 0, and the one
        // at x 4, y = FLOOR_Y gives 1 at level 0 but -1 at level 1.
        Assert.Equal(0, gm.IsTunnel(Define.FLOOR_X, 5, 0));
        Assert.Equal(1, gm.IsTunnel(4, Define.FLOOR_Y, 0));
        Assert.Equal(-1, gm.IsTunnel(4, Define.FLOOR_Y, 1));
        // While the gate is closed, GetGoal at (4,3) returns null.
        Assert.Null(gm.GetGoal(4, 3, 0));

        var ball = Object.FindObjectOfType<Ball>();
        // Sending the ball through tunnel 0 puts it at (4,6) facing Down, starts the gate
        // animation and makes the goal at (4,3) reachable.
        gm.SetTunnelPos(0, ball);
        Assert.Equal((4, 6, Define.Direction.Down), (ball.X, ball.Y, ball.Dir));
        Assert.NotNull(gm.GetGoal(4, 3, 0));
        Assert.True(Scene.Find("stage/floor/goal/gate").GetComponent<Animation>().isPlaying);

        // Tunnel 1 puts the ball at (6,5) facing Left.
        gm.SetTunnelPos(1, ball);
        Assert.Equal((6, 5, Define.Direction.Left), (ball.X, ball.Y, ball.Dir));

        // Reset dims the tunnels again, and the gate waits for them to be passed anew.
        var plate = Scene.Find("stage/wall_left/tunnel0/mesh/plate").GetComponent<Renderer>().material;
        // A passed tunnel's plate shows the full colour, and Reset multiplies that colour by 0.5.
        Assert.Equal(new Color(0f, 0.6f, 1f).ToString(), plate.color.ToString());
        host.Do("click Hud/Footer/Reset");
        Assert.Equal((new Color(0f, 0.6f, 1f) * 0.5f).ToString(), plate.color.ToString());
        // After the reset the gate is closed again, so GetGoal returns null.
        Assert.Null(gm.GetGoal(4, 3, 0));
    }
}
