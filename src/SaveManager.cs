/*
 * Keeps one save object across scenes, loading it from JSON at Define.SAVE_FILE or building and
 * writing a fresh one. Worlds unlock in blocks that start at the entries of BLOCK_START, and
 * BLOCK_BONUS lists the bonus stages opened with each block. ClearStage records a clear and finds
 * the first block not yet fully released. It opens that block when every world of the block before
 * it is cleared, reports what it opened, and writes the file.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// セーブデータ管理
/// </summary>
public class SaveManager : Singleton<SaveManager>
{
    [System.Serializable]
    public class StageData
    {
        public bool IsReleased;
        public bool IsClear;
        public bool IsHint;
    }

    [System.Serializable]
    public class ConfigData
    {
        public bool IsTutorial1;
        public bool IsTutorial2;
        public bool IsReview;
        public bool[] IsGimmickTutorial;
    }

    [System.Serializable]
    public class SaveData
    {
        public StageData[] Stage;
        public StageData[] BonusStage;
        public ConfigData Config;
    }

    /// <summary>
    /// 解放ブロックの先頭ワールド：1、2、3-20、21-30 … 91-100
    /// </summary>
    public static readonly int[] BLOCK_START = { 1, 2, 3, 21, 31, 41, 51, 61, 71, 81, 91 };

    /// <summary>
    /// ブロックと一緒に解放されるボーナスステージ
    /// </summary>
    public static readonly int[][] BLOCK_BONUS =
    {
        new int[0], new[] { 1 }, new[] { 2 }, new[] { 3 }, new[] { 4 }, new[] { 5 },
        new[] { 6 }, new[] { 7 }, new[] { 8 }, new int[0], new int[0],
    };

    /// <summary>
    /// Null until Awake loads it or InitData builds it, so the accessors rely on Awake having run.
    /// </summary>
    private SaveData _Data;

    // Indexed by world number (1 to MAX_STAGE) and bonus number (1 to MAX_BONUS_STAGE).
    public StageData[] Stage { get { return _Data.Stage; } }
    public StageData[] BonusStage { get { return _Data.BonusStage; } }
    public ConfigData Config { get { return _Data.Config; } }

    public void Awake()
    {
        // A second copy destroys itself, so only the instance found first remains.
        if (this != Instance)
        {
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);

        if (File.Exists(Define.SAVE_FILE))
        {
            _Data = JsonUtility.FromJson<SaveData>(File.ReadAllText(Define.SAVE_FILE));
        }
        else
        {
            InitData();
        }
    }

    /// <summary>
    /// 初期データ：ワールド1だけ解放して保存
    /// </summary>
    public void InitData()
    {
        _Data = new SaveData();
        _Data.Stage = NewStage(Define.MAX_STAGE);
        _Data.BonusStage = NewStage(Define.MAX_BONUS_STAGE);
        _Data.Config = new ConfigData();
        // One flag per gimmick tutorial stage.
        _Data.Config.IsGimmickTutorial = new bool[Define.GIMMICK_TUTORIAL_STAGE_NO.Length];
        // Only world 1 starts released.
        _Data.Stage[1].IsReleased = true;

        Save();
    }

    public void Save()
    {
        File.WriteAllText(Define.SAVE_FILE, JsonUtility.ToJson(_Data));
    }

    /// <summary>
    /// クリアを記録し、最新の解放ブロックを全てクリアしたら次のブロックとそのボーナスを解放する。
    /// start/end は解放したワールドの最初と最後、ボーナスだけなら end = -1、何も無ければ start = -1
    /// </summary>
    public void ClearStage(int no, out int start, out int end)
    {
        start = end = -1;

        // Bonus numbers are offset by BONUS_STAGE_INDEX, so no = BONUS_STAGE_INDEX + 2 marks
        // BonusStage[2].
        if (no >= Define.BONUS_STAGE_INDEX)
        {
            BonusStage[no - Define.BONUS_STAGE_INDEX].IsClear = true;
        }
        else
        {
            Stage[no].IsClear = true;
        }

        // 次に開くブロック：ワールドかボーナスがまだ閉じている最初のブロック
        var next = 1;
        // The search starts at block 1; with only world 1 released, block 1 (world 2 and bonus 1)
        // is not open, so next stays 1.
        while (next < BLOCK_START.Length && IsOpenBlock(next))
        {
            ++next;
        }

        // その前の最新の解放ブロックを全てクリアしたら開く
        if (next < BLOCK_START.Length && IsClearBlock(next - 1))
        {
            for (var id = BLOCK_START[next]; id <= BlockEnd(next); id++)
            {
                if (!Stage[id].IsReleased)
                {
                    Stage[id].IsReleased = true;
                    if (start < 0)
                    {
                        start = id;
                    }
                    end = id;
                }
            }

            foreach (var bonus in BLOCK_BONUS[next])
            {
                if (!BonusStage[bonus].IsReleased)
                {
                    BonusStage[bonus].IsReleased = true;
                    // A bonus number goes into start only when no world was newly released, which
                    // leaves end at -1.
                    if (start < 0)
                    {
                        start = bonus;
                    }
                }
            }
        }

        // Written on every clear, even when nothing was released.
        Save();
    }

    /// <summary>
    /// ブロックの最後のワールド
    /// </summary>
    public static int BlockEnd(int block)
    {
        // BlockEnd(2) is 21 - 1 = 20; the last block ends at MAX_STAGE.
        return block + 1 < BLOCK_START.Length ? BLOCK_START[block + 1] - 1 : Define.MAX_STAGE;
    }

    private bool IsOpenBlock(int block)
    {
        // A block counts as open only when all its worlds and bonus stages are released.
        for (var id = BLOCK_START[block]; id <= BlockEnd(block); id++)
        {
            if (!Stage[id].IsReleased)
            {
                return false;
            }
        }
        foreach (var bonus in BLOCK_BONUS[block])
        {
            if (!BonusStage[bonus].IsReleased)
            {
                return false;
            }
        }
        return true;
    }

    private bool IsClearBlock(int block)
    {
        for (var id = BLOCK_START[block]; id <= BlockEnd(block); id++)
        {
            if (!Stage[id].IsClear)
            {
                return false;
            }
        }
        return true;
    }

    private static StageData[] NewStage(int max)
    {
        // Holds max + 1 entries, so numbers index directly and slot 0 is unused; every slot gets
        // an object.
        var stage = new StageData[max + 1];
        for (var i = 0; i <= max; i++)
        {
            stage[i] = new StageData();
        }
        return stage;
    }
}
