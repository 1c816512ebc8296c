/// <summary>
/// 矢印 の設置操作
/// </summary>
public class CheckPartsArrow : CheckPartsBase
{
    protected override Define.Parts Parts
    {
        get { return Define.Parts.Arrow; }
    }
}
