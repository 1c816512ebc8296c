/// <summary>
/// ブロック の設置操作
/// </summary>
public class CheckPartsBlock : CheckPartsBase
{
    protected override Define.Parts Parts
    {
        get { return Define.Parts.Block; }
    }

    /// <summary>
    /// Two levels: GetSetHeight also needs the level above the chosen one free.
    /// </summary>
    protected override int Height
    {
        get { return 2; }
    }
}
