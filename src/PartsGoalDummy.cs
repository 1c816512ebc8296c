/// <summary>
/// 浮いたゴールの下を埋めるダミー
/// </summary>
public class PartsGoalDummy : PartsBase
{
}
