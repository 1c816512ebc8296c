/*
 * Loads this renderer's look from the game's current stage color when the object wakes. The
 * color's integer value indexes per-color path tables. Walls get a whole loaded material, while
 * arrows and conveyors get only a new main texture on the renderer's own material.
 */
using UnityEngine;

/// <summary>
/// ステージカラーの見た目：壁と床はマテリアル、矢印とコンベアはテクスチャ
/// </summary>
public class StageMaterial : MonoBehaviour
{
    public enum Kind
    {
        Wall,
        Arrow,
        Conveyor,
    }

    public Kind Type;

    private void Awake()
    {
        var color = (int)Singleton<GameManager>.Instance.StageColor;
        var rend = GetComponent<Renderer>();

        switch (Type)
        {
            case Kind.Wall:
                rend.material = Resources.Load<Material>(Define.PathStageMaterial[color]);
                break;

            case Kind.Arrow:
                rend.material.mainTexture = Resources.Load<Texture>(Define.PathStageArrowTex[color]);
                break;

            case Kind.Conveyor:
                rend.material.mainTexture = Resources.Load<Texture>(Define.PathStageConveyorTex[color]);
                break;
        }
    }
}
