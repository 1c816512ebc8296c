/*
 * Serialized asset with one StageData per world. Each entry holds the start cell, the goal cell
 * and level with an IsSwitch flag, and the floor cells, read according to FloorSetMode. It also
 * holds single cells or boxes of fixed stage parts, tunnels with an id, and a count per part type.
 */
using UnityEngine;

/// <summary>
/// ステージデータ：Stage[ワールド番号]（0は未使用）
/// </summary>
public class StageAsset : ScriptableObject
{
    /// <summary>
    /// Floor の意味：Delete は穴の位置、Insert は床のある位置
    /// </summary>
    public enum FloorSetMode
    {
        Delete,
        Insert,
    }

    [System.Serializable]
    public class StartData
    {
        public int x;
        public int y;
        public bool left;
    }

    [System.Serializable]
    public class GoalData
    {
        public int x;
        public int y;
        public int h;
        public bool IsSwitch;
    }

    [System.Serializable]
    public class FloorData
    {
        public int x;
        public int y;
    }

    /// <summary>
    /// xx, yy, hh が全て負なら1マス、そうでなければ箱で埋める
    /// </summary>
    [System.Serializable]
    public class StagePartsData
    {
        public int x;
        public int y;
        public int h;
        /// <summary>
        /// With these defaults, an entry that sets only x, y and h stays a single cell.
        /// </summary>
        public int xx = -1;
        public int yy = -1;
        public int hh = -1;
        public Define.Parts Parts;
    }

    [System.Serializable]
    public class TunnelData
    {
        public int x;
        public int y;
        public bool left;
        public int id;
    }

    [System.Serializable]
    public class PartsData
    {
        public Define.Parts parts;
        public int num;
    }

    [System.Serializable]
    public class StageData
    {
        public StartData Start;
        public GoalData Goal;
        public FloorSetMode FloorSetMode;
        /// <summary>
        /// The arrays start empty rather than null, so a new entry has nothing to iterate.
        /// </summary>
        public FloorData[] Floor = new FloorData[0];
        public StagePartsData[] StageParts = new StagePartsData[0];
        public TunnelData[] Tunnel = new TunnelData[0];
        public PartsData[] Parts = new PartsData[0];
    }

    public StageData[] Stage;
}
