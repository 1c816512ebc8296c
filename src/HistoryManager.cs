/*
 * Push stacks a copy of GameManager's parts stock, building new entries from each type, count and
 * direction, so later stock changes leave saved entries as they were.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 配置履歴：ステージを作り終えた時点の部品在庫を積む
/// </summary>
public class HistoryManager : Singleton<HistoryManager>
{
    private Stack<GameManager.PartsData[]> _History = new Stack<GameManager.PartsData[]>();

    public void Push()
    {
        _History.Push(Singleton<GameManager>.Instance.PartsList.Select(q => new GameManager.PartsData { parts = q.parts, num = q.num, Dir = q.Dir }).ToArray());
    }
}
