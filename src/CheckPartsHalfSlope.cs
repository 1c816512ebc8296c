/// <summary>
/// ハーフスロープ の設置操作
/// </summary>
public class CheckPartsHalfSlope : CheckPartsBase
{
    protected override Define.Parts Parts
    {
        get { return Define.Parts.HalfSlope; }
    }
}
