/// <summary>
/// ゴール
/// </summary>
public class PartsGoal : PartsBase
{
}
