/// <summary>
/// スイッチ の設置操作
/// </summary>
public class CheckPartsSwitch : CheckPartsBase
{
    protected override Define.Parts Parts
    {
        get { return Define.Parts.Switch; }
    }
}
