/// <summary>
/// 橋（下に支えが要らない） の設置操作
/// </summary>
public class CheckPartsBridge : CheckPartsBase
{
    protected override Define.Parts Parts
    {
        get { return Define.Parts.Bridge; }
    }

    /// <summary>
    /// GetSetHeight then returns the lowest free level, with nothing required beneath it.
    /// </summary>
    protected override bool IsNeedSupport
    {
        get { return false; }
    }
}
