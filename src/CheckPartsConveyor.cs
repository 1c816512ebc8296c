/// <summary>
/// コンベア の設置操作
/// </summary>
public class CheckPartsConveyor : CheckPartsBase
{
    protected override Define.Parts Parts
    {
        get { return Define.Parts.Dash; }
    }
}
