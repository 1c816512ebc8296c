/*
 * Shared base for placed parts. Create loads the prefab for a part type from PATH_PREFAB and
 * places it at (x, h * 0.5, y) facing dir. It then fills SetData, the grid record that points back
 * at the game object. Subclasses override Reset and Restart to restore their look or state.
 */
using UnityEngine;

/// <summary>
/// 配置される部品の共通処理
/// </summary>
public class PartsBase : MonoBehaviour
{
    /// <summary>
    /// Indexed by Define.Parts; the goal has no placeable prefab.
    /// </summary>
    public static readonly string[] PATH_PREFAB =
    {
        Define.PATH_PREFAB_PARTS_HALF_SLOPE,
        Define.PATH_PREFAB_PARTS_HALF_BLOCK,
        Define.PATH_PREFAB_PARTS_SLOPE,
        Define.PATH_PREFAB_PARTS_BLOCK,
        Define.PATH_PREFAB_PARTS_ARROW,
        Define.PATH_PREFAB_PARTS_ELEVATOR_BASE,
        Define.PATH_PREFAB_PARTS_CONVEYOR,
        Define.PATH_PREFAB_PARTS_BRIDGE,
        Define.PATH_PREFAB_PARTS_LIGHT_BLOCK,
        Define.PATH_PREFAB_PARTS_SWITCH,
        Define.PATH_PREFAB_GOAL,
        Define.PATH_PREFAB_PARTS_LIGHT_BRIDGE,
    };

    /// <summary>
    /// プレハブの部品種別
    /// </summary>
    public Define.Parts Parts;

    /// <summary>
    /// Built by Set with direction Down, so callers overwrite Dir afterwards, as Create does.
    /// </summary>
    public GameManager.SetData SetData;

    /// <summary>
    /// 削除されたときに在庫を戻す
    /// </summary>
    public System.Action OnEraseObject;

    /// <summary>
    /// Reads the type from SetData, so Set must have run first.
    /// </summary>
    public Define.Parts GetParts
    {
        get { return SetData.Parts; }
    }

    public void Set(int x, int y, int h)
    {
        SetData = new GameManager.SetData(x, y, h, Parts, Define.Direction.Down);
        SetData.Object = gameObject;
    }

    /// <summary>
    /// 見た目を配置時に戻す
    /// </summary>
    public virtual void Reset()
    {
        transform.rotation = Rotation(SetData.Dir);
    }

    /// <summary>
    /// ボール再開時の状態に戻す
    /// </summary>
    public virtual void Restart()
    {
    }

    /// <summary>
    /// Each direction step adds 90 degrees around y on top of a 180-degree offset, so enum value 1
    /// gives 270 degrees.
    /// </summary>
    public static Quaternion Rotation(Define.Direction dir)
    {
        // PartsPanelMesh と同じ向き
        return Quaternion.Euler(0f, (int)dir * 90f + 180f, 0f);
    }

    /// <summary>
    /// 部品を (x, y, h) に向き dir で作る
    /// </summary>
    public static PartsBase Create(Define.Parts parts, int x, int y, int h, Define.Direction dir)
    {
        // The array is indexed by the enum value, so PATH_PREFAB must follow Define.Parts order.
        var prefab = (GameObject)Resources.Load(PATH_PREFAB[(int)parts]);
        // Each level is half a unit high, so h = 3 sits at y 1.5; board x and y map to world x and
        // z.
        var obj = Instantiate(prefab, new Vector3(x, h * 0.5f, y), Rotation(dir)) as GameObject;

        // エレベーターは上段も作る
        if (parts == Define.Parts.Elevator)
        {
            // The upper piece sits one level higher as a child of the base, so it moves and is
            // destroyed with the base.
            var upper = (GameObject)Resources.Load(Define.PATH_PREFAB_PARTS_ELEVATOR_UPPER);
            var upper_obj = Instantiate(upper, new Vector3(x, (h + 1) * 0.5f, y), Rotation(dir)) as GameObject;
            upper_obj.transform.SetParent(obj.transform, true);
        }

        var comp = obj.GetComponent<PartsBase>();
        comp.Set(x, y, h);
        comp.SetData.Dir = dir;
        return comp;
    }
}
