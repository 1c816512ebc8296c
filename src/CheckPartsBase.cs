/*
 * Lets the player place one part type by tapping the board. Update turns a tap into a cell and
 * asks GetSetHeight for the lowest usable level. It then shows a preview on the Selecting layer,
 * replacing any earlier preview, and opens the operate panel for it. Decide moves the preview
 * under the fixed-parts object, registers it with GameManager and destroys this controller, while
 * Cancel only drops the preview. Subclasses override Parts, Height and IsNeedSupport, and the
 * static helpers for the tapped cell, the topmost player part and removal are shared with the
 * delete and replace controllers.
 */
using UnityEngine;

/// <summary>
/// 部品の設置操作：タッチしたマスに仮置きし、操作パネルで決定する
/// </summary>
public class CheckPartsBase : MonoBehaviour
{
    /// <summary>
    /// Called after Decide registers a part; OnEraseObject is handed to the placed part so that
    /// removing it can run the callback.
    /// </summary>
    public System.Action OnPutObject;
    public System.Action OnEraseObject;
    /// <summary>
    /// Read every frame for the preview's rotation and again in Decide, so a direction change shows
    /// on the preview before it is committed.
    /// </summary>
    public System.Func<Define.Direction> OnGetDirection;
    /// <summary>
    /// Optional extra veto given x, y and the chosen level; when null, every cell that GetSetHeight
    /// accepts is allowed.
    /// </summary>
    public System.Func<int, int, int, bool> CheckEnableSet;

    /// <summary>
    /// 仮置き中の部品
    /// </summary>
    private PartsBase _Preview;

    /// <summary>
    /// None in the base; each placeable subclass returns its own part type.
    /// </summary>
    protected virtual Define.Parts Parts
    {
        get { return Define.Parts.None; }
    }

    /// <summary>
    /// 使う段数
    /// </summary>
    protected virtual int Height
    {
        get { return 1; }
    }

    /// <summary>
    /// 下に支えが要るか
    /// </summary>
    protected virtual bool IsNeedSupport
    {
        get { return true; }
    }

    private void Update()
    {
        if (_Preview != null)
        {
            _Preview.transform.rotation = PartsBase.Rotation(OnGetDirection());
        }

        if (!Input.GetMouseButtonDown(0) || !Singleton<GameManager>.Instance.IsEnableButton)
        {
            return;
        }

        int x, y;
        if (!GetTouchCell(out x, out y))
        {
            return;
        }

        // チュートリアル中は指定マスだけ
        var tutorial = Singleton<TutorialManager>.Instance;
        // The cell index is x + y * FLOOR_X; for a board 8 wide, cell (3, 2) is 19, and that must
        // equal the tutorial's current parameter.
        if (tutorial.IsTutorial && (tutorial.CurrentCmd != TutorialCommand.Cmd.TapGrid || tutorial.CurrentParam != x + y * Define.FLOOR_X))
        {
            return;
        }

        // A negative level means the cell is the goal, has no free level, or lacks support.
        var h = GetSetHeight(x, y);
        if (h < 0 || (CheckEnableSet != null && !CheckEnableSet(x, y, h)))
        {
            Debug.Log(string.Format("{0} can't be set at {1}, {2}", Parts, x, y));
            return;
        }

        // Only one preview exists at a time, so a tap on a new cell replaces the old one.
        if (_Preview != null)
        {
            Destroy(_Preview.gameObject);
        }

        _Preview = PartsBase.Create(Parts, x, y, h, OnGetDirection());
        _Preview.transform.SetParent(transform, true);
        _Preview.gameObject.layer = (int)Define.Layer.Selecting;
        SetMaterial(_Preview, Define.MAT_PARTS_MOVING);

        Singleton<GameManager>.Instance.PartsPanelOperate.OnOpen(this, Parts, OnGetDirection());

        if (tutorial.IsTutorial)
        {
            tutorial.IsEndAction = true;
        }
    }

    /// <summary>
    /// 決定：仮置きを配置する
    /// </summary>
    public void Decide()
    {
        if (_Preview == null)
        {
            return;
        }

        // The preview is a child of this controller, so it is reparented before the controller
        // destroys itself below.
        var fixed_parts = GameObject.Find(Define.GO_NAME_PARTS_FIXED);
        _Preview.transform.SetParent(fixed_parts.transform, true);
        _Preview.gameObject.layer = (int)Define.Layer.Put;
        SetMaterial(_Preview, Define.MAT_PARTS_PUT);
        _Preview.SetData.Dir = OnGetDirection();
        _Preview.OnEraseObject = OnEraseObject;

        Singleton<GameManager>.Instance.AddObject(_Preview.SetData);
        // Cleared so that a later Cancel cannot destroy the committed part.
        _Preview = null;
        if (OnPutObject != null)
        {
            OnPutObject();
        }

        // 作り直しは GameManager.UpdatePartsPanel が行う
        Destroy(gameObject);
    }

    /// <summary>
    /// 取り消し：仮置きを消す
    /// </summary>
    public void Cancel()
    {
        // The controller stays alive, so the player can tap another cell.
        if (_Preview != null)
        {
            Destroy(_Preview.gameObject);
            _Preview = null;
        }
    }

    /// <summary>
    /// 置ける一番低い空き段、無ければ -1
    /// </summary>
    public int GetSetHeight(int x, int y)
    {
        var gm = Singleton<GameManager>.Instance;
        if (gm.Floor[x, y] == Define.Floor.Goal)
        {
            return -1;
        }

        var h = 0;
        // Climbs past occupied levels, and a two-level part also needs the next level free; with
        // level 0 filled and level 1 empty, a one-level part gets 1, while a block also needs
        // level 2 empty.
        while (h < Define.STAGE_H && (gm.IsSetObject(x, y, h) || (Height > 1 && gm.IsSetObject(x, y, h + 1))))
        {
            ++h;
        }

        if (!IsNeedSupport)
        {
            return h;
        }

        // At ground level, only a Normal floor supports a part.
        if (h == 0)
        {
            return gm.Floor[x, y] == Define.Floor.Normal ? h : -1;
        }

        // Higher up, the entry below must exist, must not be the goal, and must count as solid for
        // Ball.
        var below = gm.GetParts(x, y, h - 1);
        return below != null && below.Parts != Define.Parts.Goal && Ball.IsSolid(below) ? h : -1;
    }

    /// <summary>
    /// タッチした盤面のマス
    /// </summary>
    public static bool GetTouchCell(out int x, out int y)
    {
        var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        // The pointer ray is cast onto the y = 0 plane with one-unit cells, so a hit at (2.7, 0,
        // 4.1) maps to cell (2, 4).
        var plane = new Plane(Vector3.up, Vector3.zero);
        float enter;
        // The out values stay -1 when the ray misses the plane; off-board hits still set them but
        // return false.
        x = y = -1;
        if (!plane.Raycast(ray, out enter))
        {
            return false;
        }

        var p = ray.GetPoint(enter);
        x = Mathf.FloorToInt(p.x);
        y = Mathf.FloorToInt(p.z);
        return x >= 0 && x < Define.FLOOR_X && y >= 0 && y < Define.FLOOR_Y;
    }

    /// <summary>
    /// マスの一番上にある、プレイヤーが置いた部品
    /// </summary>
    public static GameManager.SetData GetTopParts(int x, int y)
    {
        // Scans down from the top, skipping dummy entries such as light bridges; the first real
        // entry decides, and a stage object there yields null.
        for (var h = Define.STAGE_H - 1; h >= 0; --h)
        {
            var data = Singleton<GameManager>.Instance.GetParts(x, y, h);
            if (data != null && !data.IsDummy)
            {
                return data.IsStageObject ? null : data;
            }
        }
        return null;
    }

    /// <summary>
    /// 置いた部品を取り除き、在庫を戻す
    /// </summary>
    public static void RemoveParts(GameManager.SetData data)
    {
        var comp = data.Object.GetComponent<PartsBase>();
        // The erase callback runs before the grid entries are removed.
        if (comp.OnEraseObject != null)
        {
            comp.OnEraseObject();
        }

        // RemoveObject clears data.Object, so the upper level is matched by the part's own object
        var gm = Singleton<GameManager>.Instance;
        gm.RemoveObject(data.x, data.y, data.h);
        var upper = gm.GetParts(data.x, data.y, data.h + 1);
        if (upper != null && upper.Object == comp.gameObject)
        {
            // A part filling two levels has an upper entry with the same object, so that entry is
            // removed as well.
            gm.RemoveObject(data.x, data.y, data.h + 1);
        }
    }

    /// <summary>
    /// Parts without a Renderer keep their current look.
    /// </summary>
    private static void SetMaterial(PartsBase parts, string path)
    {
        var rend = parts.GetComponent<Renderer>();
        if (rend != null)
        {
            rend.material = Resources.Load<Material>(path);
        }
    }
}
