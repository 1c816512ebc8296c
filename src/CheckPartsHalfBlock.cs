/// <summary>
/// ハーフブロック の設置操作
/// </summary>
public class CheckPartsHalfBlock : CheckPartsBase
{
    protected override Define.Parts Parts
    {
        get { return Define.Parts.HalfBlock; }
    }
}
