/*
 * Holds an answer layout per stage. Load picks the entry for GameManager's current StageNo and
 * creates each listed part at its cell, level and facing. It then parents each part under the
 * fixed-parts object and registers it through AddObjectForce.
 */
using UnityEngine;

/// <summary>
/// 答えデータ：Stage[ワールド番号]に置く部品
/// </summary>
public class ClearAsset : ScriptableObject
{
    [System.Serializable]
    public class PartsData
    {
        public int x;
        public int y;
        public int h;
        public Define.Direction Dir;
        public Define.Parts Parts;
    }

    [System.Serializable]
    public class ClearData
    {
        /// <summary>
        /// Starts empty, so a stage with no answer parts loads nothing.
        /// </summary>
        public PartsData[] Parts = new PartsData[0];
    }

    public ClearData[] Stage;

    /// <summary>
    /// 現在のステージの答えを配置する
    /// </summary>
    public void Load()
    {
        var fixed_parts = GameObject.Find(Define.GO_NAME_PARTS_FIXED);

        foreach (var data in Stage[Singleton<GameManager>.Instance.StageNo].Parts)
        {
            var comp = PartsBase.Create(data.Parts, data.x, data.y, data.h, data.Dir);
            comp.transform.SetParent(fixed_parts.transform, true);
            Singleton<GameManager>.Instance.AddObjectForce(comp);
        }
    }
}
