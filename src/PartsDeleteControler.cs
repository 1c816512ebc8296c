/*
 * On each fresh tap while input is allowed, removes the topmost player-placed part in the tapped
 * cell using the CheckPartsBase helpers and plays the cancel sound.
 */
using UnityEngine;

/// <summary>
/// 部品の削除：置いた部品をタッチすると取り除き、在庫を戻す
/// </summary>
public class PartsDeleteControler : MonoBehaviour
{
    private void Update()
    {
        if (!Input.GetMouseButtonDown(0) || !Singleton<GameManager>.Instance.IsEnableButton)
        {
            return;
        }

        int x, y;
        if (!CheckPartsBase.GetTouchCell(out x, out y))
        {
            return;
        }

        var data = CheckPartsBase.GetTopParts(x, y);
        if (data != null)
        {
            CheckPartsBase.RemoveParts(data);
            Singleton<SoundManager>.Instance.PlaySe(SoundManager.Se.Cancel);
        }
    }
}
