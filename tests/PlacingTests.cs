/*
 * Exercises placing parts through the HUD. The panels show each part's stock and toggle the
 * selection, and touching a cell shows a preview that a swipe turns. Decide puts the part and
 * Cancel takes it away. The tests also cover which level each part kind may go on, picking up,
 * moving and deleting placed parts, and Start putting a part that is still being moved. Board.Put
 * places parts directly, and throwaway CheckParts components are asked for set heights.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PlacingTests
{
    /// <summary>
    /// Prefix of every parts panel path.
    /// </summary>
    const string Panels = "Hud/Footer/PartsPanelSelect/";

    [Fact]
    public void PanelsShowTheStockAndATapSelectsAndDeselects()
    {
        var host = Play.Start();
        Scene.ToWorld(host, 66);
        host.Do("click TutorialGimmick/Close");
        // World 66 stocks 2 LightBlocks and 1 Dash. Arrow has no stock, and Scene.Interactable
        // requires the button to be both interactable and enabled.
        Assert.Equal("2", Scene.Text(Panels + "LightBlock/num"));
        Assert.Equal("1", Scene.Text(Panels + "Dash/num"));
        Assert.False(Scene.Interactable(Panels + "Arrow"));

        // The first tap selects LightBlock, shows the pushed texture and plays se_decide once.
        host.Do("click " + Panels + "LightBlock");
        Assert.Equal(Define.Parts.LightBlock, Game.Manager.SelectParts);
        Assert.Equal(Define.TEXTURE_BTN_FOOTER_PUSH, Scene.Find(Panels + "LightBlock").GetComponent<UnityEngine.UI.RawImage>().texture.name);
        Assert.Equal(1, Play.Count("Audio: play sound/se_decide"));

        // A second tap on the same panel deselects it, back to None and the normal texture.
        host.Do("click " + Panels + "LightBlock");
        Assert.Equal(Define.Parts.None, Game.Manager.SelectParts);
        Assert.Equal(Define.TEXTURE_BTN_FOOTER, Scene.Find(Panels + "LightBlock").GetComponent<UnityEngine.UI.RawImage>().texture.name);

        // Pressing Dash and leaving the button without a release still selects it, so selection
        // happens on press.
        host.Do("down " + Panels + "Dash", "exit " + Panels + "Dash");
        Assert.Equal(Define.Parts.Dash, Game.Manager.SelectParts);
    }

    [Fact]
    public void ATouchPutsAPreviewThatASwipeTurnsAndDecidePutsOrCancelTakesAway()
    {
        var host = Play.Start();
        Scene.ToWorld(host, 66);
        // Touching (3,5) with LightBlock selected puts a preview under parts_dummy with the moving
        // material, and the operate panel replaces the select panel.
        host.Do("click TutorialGimmick/Close", "click " + Panels + "LightBlock", "cell 3 5");
        var preview = Scene.Find("parts_dummy").GetComponentInChildrenOf<PartsBase>();
        Assert.Equal(Define.MAT_PARTS_MOVING, preview.GetComponent<Renderer>().material.name);
        Assert.True(Scene.Active("Hud/Footer/PartsPanelOperate"));
        Assert.False(Scene.Active(Panels));

        // A 300-pixel swipe to the right turns the preview to 90 degrees, which the decided part
        // later shows as Right.
        host.Do("swipe 540 200 840 200");
        Assert.Equal(90f, preview.transform.rotation.eulerAngles.y);
        // A slow drag, held past FlickTime, is no flick.
        Input.SetTouch(new Vector3(540f, 200f, 0f), true, false);
        host.Do("wait 1");
        Input.SetTouch(new Vector3(540f, 450f, 0f), false, true);
        Host.Frames(1);
        Assert.Equal(90f, preview.transform.rotation.eulerAngles.y);
        // Cancel hides the operate panel, leaves the cell empty and removes the preview.
        host.Do("click Hud/Footer/PartsPanelOperate/Cancel");
        Assert.False(Scene.Active("Hud/Footer/PartsPanelOperate"));
        Assert.False(Game.Manager.IsSetObject(3, 5, 0));
        Assert.Null(Scene.Find("parts_dummy").GetComponentInChildrenOf<PartsBase>());

        // A new touch and Decide put the part facing Right, so the swiped direction outlasts the
        // cancel. It goes under parts_fixed with the put material, and the stock drops from 2 to
        // 1.
        host.Do("cell 3 5", "click Hud/Footer/PartsPanelOperate/Decide");
        var put = Game.Manager.GetParts(3, 5, 0);
        Assert.Equal((Define.Parts.LightBlock, Define.Direction.Right), (put.Parts, put.Dir));
        Assert.Equal(Scene.Find("parts_fixed").transform, put.Object.transform.parent);
        Assert.Equal(Define.MAT_PARTS_PUT, put.Object.GetComponent<Renderer>().material.name);
        Assert.Equal("1", Scene.Text(Panels + "LightBlock/num"));
    }

    [Fact]
    public void APartGoesOnTheLowestFreeLevelThatSomethingHoldsUp()
    {
        Play.Start();
        Game.Open(11);
        var block = new GameObject().AddComponent<CheckPartsBlock>();
        var half = new GameObject().AddComponent<CheckPartsHalfBlock>();
        var bridge = new GameObject().AddComponent<CheckPartsBridge>();
        // On stage 11 a Block may go at level 0 of (0,0) but nowhere at (4,4). A Bridge may go at
        // level 0 of (4,4) but not at (3,4).
        Assert.Equal(0, block.GetSetHeight(0, 0));
        Assert.Equal(-1, block.GetSetHeight(4, 4));
        Assert.Equal(0, bridge.GetSetHeight(4, 4));
        Assert.Equal(-1, bridge.GetSetHeight(3, 4));

        // A Block at (0,0,0) leaves 2 as the lowest free level, so it fills levels 0 and 1.
        Board.Put(Define.Parts.Block, 0, 0, 0, Define.Direction.Down);
        Assert.Equal(2, half.GetSetHeight(0, 0));
        // With a HalfBlock at (0,1,1), a Block fits above it at 2 and a HalfBlock still fits below
        // it at 0.
        Board.Put(Define.Parts.HalfBlock, 0, 1, 1, Define.Direction.Down);
        Assert.Equal(2, block.GetSetHeight(0, 1));
        Assert.Equal(0, half.GetSetHeight(0, 1));
        // An Arrow at (1,1,0) blocks a HalfBlock there entirely, while a Bridge can go at level 1.
        Board.Put(Define.Parts.Arrow, 1, 1, 0, Define.Direction.Down);
        Assert.Equal(-1, half.GetSetHeight(1, 1));
        Assert.Equal(1, bridge.GetSetHeight(1, 1));

        Game.Open(1);
        // On stage 1 the goal's dummies at (2,4) leave no level for a HalfBlock.
        Assert.Equal(-1, new GameObject().AddComponent<CheckPartsHalfBlock>().GetSetHeight(2, 4));

        // Taking a two-level part away frees both its levels.
        Board.Put(Define.Parts.Block, 0, 0, 0, Define.Direction.Down);
        // Removing the two-level Block also clears level 1.
        CheckPartsBase.RemoveParts(Game.Manager.GetParts(0, 0, 0));
        Assert.False(Game.Manager.IsSetObject(0, 0, 1));
    }

    [Fact]
    public void APlacedPartMovesAndDeletesButAStagePartDoesNot()
    {
        var host = Play.Start();
        Scene.ToWorld(host, 66);
        // Two LightBlocks are put at (3,3) and (3,5), which uses up their stock of 2.
        host.Do("click TutorialGimmick/Close", "click " + Panels + "LightBlock", "cell 3 3", "click Hud/Footer/PartsPanelOperate/Decide",
            "cell 3 5", "click Hud/Footer/PartsPanelOperate/Decide");
        // A LightBridge appears between them at (3,4).
        Assert.Equal(Define.Parts.LightBridge, Game.Manager.GetParts(3, 4, 0).Parts);

        // Touching a placed part picks it up. Its cell and the bridge empty, and the stock label
        // reads "1" again.
        host.Do("cell 3 3");
        Assert.False(Game.Manager.IsSetObject(3, 3, 0));
        Assert.False(Game.Manager.IsSetObject(3, 4, 0));
        Assert.Equal("1", Scene.Text(Panels + "LightBlock/num"));
        // The picked-up part is put at (1,1) with Decide.
        host.Do("cell 1 1", "click Hud/Footer/PartsPanelOperate/Decide");
        Assert.Equal(Define.Parts.LightBlock, Game.Manager.GetParts(1, 1, 0).Parts);

        host.Do("click Hud/Footer/Delete");
        // Delete mode shows delete_controller, a touch removes the part and returns its stock, and
        // a second Delete click leaves the mode.
        Assert.True(Scene.Active("parts_fixed/delete_controller"));
        host.Do("cell 1 1");
        Assert.False(Game.Manager.IsSetObject(1, 1, 0));
        Assert.Equal("1", Scene.Text(Panels + "LightBlock/num"));
        host.Do("click Hud/Footer/Delete");
        Assert.False(Scene.Active("parts_fixed/delete_controller"));

        Game.Open(8);
        // Stage 8's own part at (1,5) survives a touch in delete mode, and a touch outside that
        // mode neither takes it nor selects its kind.
        host.Do("click Hud/Footer/Delete", "cell 1 5", "click Hud/Footer/Delete", "cell 1 5");
        Assert.True(Game.Manager.GetParts(1, 5, 0).IsStageObject);
        Assert.Equal(Define.Parts.None, Game.Manager.SelectParts);
    }

    [Fact]
    public void AMovedPartIsPutByStartWithoutDecide()
    {
        var host = Play.Start();
        Scene.ToWorld(host, 8);
        // A Slope is put at (2,2), picked up, moved to (1,4) and swiped upward, then Start is
        // pressed without Decide.
        host.Do("click " + Panels + "Slope", "cell 2 2", "click Hud/Footer/PartsPanelOperate/Decide",
            "cell 2 2", "cell 1 4", "swipe 540 100 540 400", "click Hud/Footer/Start");
        var put = Game.Manager.GetParts(1, 4, 0);
        // Start sets the moved part facing Up, takes its stock to 0 and logs no null reference.
        Assert.Equal((Define.Parts.Slope, Define.Direction.Up), (put.Parts, put.Dir));
        Assert.Equal(0, Game.Manager.PartsList.Single(p => p.parts == Define.Parts.Slope).num);
        Assert.False(Play.Logged("Object reference"));
        host.Do("wait 4");
        // After four seconds the clear dialog is up, so this placement clears stage 8.
        Assert.True(Game.Manager.ClearObject.gameObject.activeSelf);
    }
}
