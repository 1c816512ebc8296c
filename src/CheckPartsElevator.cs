/// <summary>
/// エレベーター の設置操作
/// </summary>
public class CheckPartsElevator : CheckPartsBase
{
    protected override Define.Parts Parts
    {
        get { return Define.Parts.Elevator; }
    }

    /// <summary>
    /// Fills two levels; Create also adds the elevator's upper piece.
    /// </summary>
    protected override int Height
    {
        get { return 2; }
    }
}
