/// <summary>
/// チュートリアルの1手順：Cmd と Param（パネル番号、マス x + y * FLOOR_X、ボタン）
/// </summary>
public class TutorialCommand
{
    public enum Cmd
    {
        TapPanel,
        TapGrid,
        TapButton,
        /// <summary>
        /// This is the one step without a tap: TutorialManager hides its navigation for it and
        /// gives it Param 0.
        /// </summary>
        WaitBall,
    }

    /// <summary>
    /// Stored in Param as its int value.
    /// </summary>
    public enum Button
    {
        Start,
        Close,
        NextWorld,
        Decide,
    }

    public Cmd Command;
    public int Param;

    public TutorialCommand(Cmd cmd, int param)
    {
        Command = cmd;
        Param = param;
    }
}
