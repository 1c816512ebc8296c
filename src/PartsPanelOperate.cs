/*
 * Panel shown while a part is previewed. OnOpen remembers the placing controller, swaps the
 * selection panel for this one and shows the part in the mesh view. The flick handlers store a new
 * direction in GameManager's panel data and turn the mesh. Decide and cancel close the panel and
 * forward to the controller. During the tutorial, turning is blocked and only the expected button
 * works.
 */
using UnityEngine;

/// <summary>
/// 部品操作パネル：フリックで向きを変え、決定・取り消しする
/// </summary>
public class PartsPanelOperate : MonoBehaviour
{
    public PartsPanelMesh Mesh;

    private CheckPartsBase _Check;

    public void OnOpen(CheckPartsBase check, Define.Parts parts, Define.Direction dir)
    {
        _Check = check;
        gameObject.SetActive(true);
        Singleton<GameManager>.Instance.PartsPanelSelect.SetActive(false);
        Mesh.OnView(parts, dir);
    }

    public void OnDecide()
    {
        var tutorial = Singleton<TutorialManager>.Instance;
        if (tutorial.IsTutorial)
        {
            // チュートリアル中は決定の手順でだけ押せる
            if (!tutorial.IsActiveButton(TutorialCommand.Button.Decide))
            {
                return;
            }
            tutorial.IsEndAction = true;
        }

        Singleton<SoundManager>.Instance.PlaySe(SoundManager.Se.Decide);
        // The panel closes first, because the controller's Decide destroys the controller itself.
        Close();
        if (_Check != null)
        {
            _Check.Decide();
        }
    }

    public void OnCancel()
    {
        // In the tutorial, cancel is ignored while the panel is open, so the preview cannot be
        // dropped.
        if (Singleton<TutorialManager>.Instance.IsTutorial && gameObject.activeSelf)
        {
            return;
        }

        Singleton<SoundManager>.Instance.PlaySe(SoundManager.Se.Cancel);
        Close();
        if (_Check != null)
        {
            _Check.Cancel();
        }
    }

    // フリックの向き
    public void OnUp()
    {
        Turn(Define.Direction.Up);
    }

    public void OnDown()
    {
        Turn(Define.Direction.Down);
    }

    public void OnLeft()
    {
        Turn(Define.Direction.Left);
    }

    public void OnRight()
    {
        Turn(Define.Direction.Right);
    }

    private void Turn(Define.Direction dir)
    {
        var data = Singleton<GameManager>.Instance.PartsPanelData;
        // Ignored when there is no panel data, and during the tutorial, where the facing stays
        // fixed.
        if (data == null || Singleton<TutorialManager>.Instance.IsTutorial)
        {
            return;
        }

        data.Dir = dir;
        Mesh.SetDirection(dir);
    }

    private void Close()
    {
        gameObject.SetActive(false);
        Singleton<GameManager>.Instance.PartsPanelSelect.SetActive(true);
        Mesh.OnHide();
    }
}
