/*
 * Whenever GameManager flags a change, each placed light block rebuilds its bridges. It first
 * clears the bridges it made before. It then walks up and right along its own level to the first
 * occupied cell. If that cell holds another real light block, the gap is filled with dummy
 * light-bridge parts that this block owns and registers.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ライトブロック：同じ高さの列・行にもう一つあれば、間の空きマスを光の橋で埋める
/// </summary>
public class PartsLightBlock : PartsBase
{
    /// <summary>
    /// Grid entries of the bridges this block made, kept so they can be removed before each
    /// rebuild.
    /// </summary>
    private List<GameManager.SetData> _Bridge = new List<GameManager.SetData>();

    private void Update()
    {
        // SetData stays null until Set has run.
        if (SetData == null || !Singleton<GameManager>.Instance.IsChangedObject)
        {
            return;
        }

        RemoveBridge();

        // 上と右だけを見るので、二つのブロックで同じ橋を作らない
        MakeBridge(0, 1);
        MakeBridge(1, 0);
    }

    public void OnDestroy()
    {
        // シーン破棄中は何もしない
        var gm = FindObjectOfType<GameManager>();
        // Uses FindObjectOfType rather than Instance, which would create a new GameManager during
        // teardown.
        if (gm == null)
        {
            return;
        }

        RemoveBridge();
        // Flags a change so the other light blocks rebuild, and a bridge that ended at this block
        // disappears.
        gm.IsChangedObject = true;
    }

    private void MakeBridge(int dx, int dy)
    {
        var gm = Singleton<GameManager>.Instance;
        var x = SetData.x + dx;
        var y = SetData.y + dy;
        // Stops at the board edge or at the first occupied cell on this level.
        while (x < Define.FLOOR_X && y < Define.FLOOR_Y && !gm.IsSetObject(x, y, SetData.h))
        {
            x += dx;
            y += dy;
        }

        var end = gm.GetParts(x, y, SetData.h);
        // Only a non-dummy light block ends a bridge, so a bridge never links to another bridge.
        if (end == null || end.Parts != Define.Parts.LightBlock || end.IsDummy)
        {
            return;
        }

        // Blocks at x 2 and 5 on one row give bridges at x 3 and 4.
        for (x = SetData.x + dx, y = SetData.y + dy; x != end.x || y != end.y; x += dx, y += dy)
        {
            var comp = Create(Define.Parts.LightBridge, x, y, SetData.h, Define.Direction.Down);
            comp.transform.SetParent(transform, true);
            comp.SetData.IsDummy = true;
            gm.AddObject(comp.SetData);
            _Bridge.Add(comp.SetData);
        }
    }

    private void RemoveBridge()
    {
        foreach (var data in _Bridge)
        {
            Singleton<GameManager>.Instance.RemoveObject(data.x, data.y, data.h);
        }
        _Bridge.Clear();
    }
}
