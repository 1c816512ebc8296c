/*
 * Picks up a placed part when no part type is selected and no tutorial is running. A tap on a
 * player-placed part removes it and has GameManager open a placing controller for the same part.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// 部品の移動：置いた部品をタッチすると拾い上げ、置き直す操作にする
/// </summary>
public class PartsReplaceControler : MonoBehaviour
{
    private void Update()
    {
        var gm = Singleton<GameManager>.Instance;
        if (!Input.GetMouseButtonDown(0) || !gm.IsEnableButton || gm.SelectParts != Define.Parts.None
            || Singleton<TutorialManager>.Instance.IsTutorial)
        {
            return;
        }

        int x, y;
        if (!CheckPartsBase.GetTouchCell(out x, out y))
        {
            return;
        }

        var data = CheckPartsBase.GetTopParts(x, y);
        if (data == null)
        {
            return;
        }

        // 拾った部品の向きは、その種類の在庫の向きで持つ（選択が解除されても残る）
        var parts = data.Object.GetComponent<PartsBase>();
        // First throws if the stock has no entry of this type.
        var stock = gm.PartsList.First(q => q.parts == parts.GetParts);
        CheckPartsBase.RemoveParts(data);
        gm.ReplaceCheckPartsObject(parts, () => stock.Dir, null);
        // The lambda reads stock.Dir on each call, so this later assignment still makes the
        // controller use the lifted part's facing.
        stock.Dir = data.Dir;
    }
}
