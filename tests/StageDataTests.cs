/*
 * For every world and bonus stage, rolling the ball with no parts added must fail, and reopening
 * and rolling with its answer put must clear, with Define.StageName in each failure message.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StageDataTests
{
    [Fact]
    public void EveryStageIsClearedByItsAnswerAndFailsWithout()
    {
        var host = Play.Start();
        host.Do("click Title/Debug/DebugSaveAllOpen");
        var bonus = Game.BonusAnswers;
        // The world numbers 1 to MAX_STAGE come first, then the bonus numbers just above
        // BONUS_STAGE_INDEX.
        var stages = Enumerable.Range(1, Define.MAX_STAGE).Concat(Enumerable.Range(Define.BONUS_STAGE_INDEX + 1, Define.MAX_BONUS_STAGE));
        foreach (var no in stages)
        {
            Game.Open(no);
            Assert.False(Game.Roll(), Define.StageName(no) + " without its answer");
            // The stage is reopened so nothing from the failed run stays on the board.
            Game.Open(no);
            Game.PutAnswer(no > Define.BONUS_STAGE_INDEX ? bonus.Stage[no - Define.BONUS_STAGE_INDEX] : Game.Manager.ClearData.Stage[no]);
            Assert.True(Game.Roll(), Define.StageName(no) + " with its answer");
        }
    }
}
