/*
 * Open hides the Block object and sets IsOpen; Restart shows it again and clears the flag.
 */
using UnityEngine;

/// <summary>
/// スイッチで開くブロック
/// </summary>
public class PartsSwitchBlock : PartsBase
{
    /// <summary>
    /// 開いたら隠す見た目
    /// </summary>
    public GameObject Block;

    public bool IsOpen { get; private set; }

    public void Open()
    {
        IsOpen = true;
        Block.SetActive(false);
    }

    public override void Restart()
    {
        IsOpen = false;
        Block.SetActive(true);
    }
}
