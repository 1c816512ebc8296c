/// <summary>
/// スロープ の設置操作
/// </summary>
public class CheckPartsSlope : CheckPartsBase
{
    protected override Define.Parts Parts
    {
        get { return Define.Parts.Slope; }
    }

    /// <summary>
    /// Takes two levels, so the level above the landing cell must be empty too.
    /// </summary>
    protected override int Height
    {
        get { return 2; }
    }
}
