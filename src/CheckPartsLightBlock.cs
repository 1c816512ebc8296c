/// <summary>
/// ライトブロック の設置操作
/// </summary>
public class CheckPartsLightBlock : CheckPartsBase
{
    protected override Define.Parts Parts
    {
        get { return Define.Parts.LightBlock; }
    }
}
