/*
 * Runs the scripted tutorial of worlds 1 and 2. Run builds six steps in order: tap the world's
 * panel, tap the answer's cell, Decide, Start, wait for the ball and NextWorld. It also creates
 * the navigation object and marks the first step. CurrentCmd, CurrentParam and IsActiveButton
 * describe the step in progress. Setting IsEndAction reports that step done, and the next Update
 * advances exactly one step and replaces the marker, until the last step ends and the navigation
 * object is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ワールド1・2のチュートリアル：手順ごとに目印を出し、操作されたら次へ進む
/// </summary>
public class TutorialManager : Singleton<TutorialManager>
{
    public GameObject RedPartsPanel;
    public GameObject RedClose;
    public GameObject RedNextWorld;

    private List<TutorialCommand> _Commands;
    private int _Index;
    private GameObject _Navi;
    private GameObject _Target;

    public bool IsTutorial { get; private set; }

    /// <summary>
    /// 今の手順を終えたら立てる
    /// </summary>
    public bool IsEndAction { get; set; }

    public TutorialCommand.Cmd CurrentCmd
    {
        // Reads the list at _Index, so it needs Run to have built the list and fails once _Index
        // has passed the last step.
        get { return _Commands[_Index].Command; }
    }

    public int CurrentParam
    {
        get { return _Commands[_Index].Param; }
    }

    public bool IsActiveButton(TutorialCommand.Button button)
    {
        // IsTutorial is tested first, so the list is not read when no tutorial runs.
        return IsTutorial && CurrentCmd == TutorialCommand.Cmd.TapButton && (TutorialCommand.Button)CurrentParam == button;
    }

    /// <summary>
    /// ワールド1・2で、まだ終えていなければ始める
    /// </summary>
    public void Run()
    {
        var no = Singleton<GameManager>.Instance.StageNo;
        var config = Singleton<SaveManager>.Instance.Config;
        // Goes on only for stage 1 with IsTutorial1 unset or stage 2 with IsTutorial2 unset. Stage
        // 3, for instance, makes both halves true and returns.
        if ((no != 1 || config.IsTutorial1) && (no != 2 || config.IsTutorial2))
        {
            return;
        }

        // 答えの部品を置くマス
        var answer = Singleton<GameManager>.Instance.ClearData.Stage[no].Parts[0];
        // The panel index is the world number minus one, and the cell is x + y * FLOOR_X. If
        // FLOOR_X were 7, the answer (3, 2) would become 17, which ShowTarget splits back into 17
        // % 7 = 3 and 17 / 7 = 2.
        _Commands = new List<TutorialCommand>
        {
            new TutorialCommand(TutorialCommand.Cmd.TapPanel, no - 1),
            new TutorialCommand(TutorialCommand.Cmd.TapGrid, answer.x + answer.y * Define.FLOOR_X),
            new TutorialCommand(TutorialCommand.Cmd.TapButton, (int)TutorialCommand.Button.Decide),
            new TutorialCommand(TutorialCommand.Cmd.TapButton, (int)TutorialCommand.Button.Start),
            new TutorialCommand(TutorialCommand.Cmd.WaitBall, 0),
            new TutorialCommand(TutorialCommand.Cmd.TapButton, (int)TutorialCommand.Button.NextWorld),
        };
        _Index = 0;
        IsEndAction = false;
        IsTutorial = true;

        // The navigation object lives under this manager until the last step ends.
        _Navi = Instantiate(Resources.Load(Define.PREFAB_TUTORIAL_NAVI), Vector3.zero, Quaternion.identity) as GameObject;
        _Navi.transform.SetParent(transform, false);
        ShowTarget();
    }

    private void Update()
    {
        if (!IsTutorial || !IsEndAction)
        {
            return;
        }

        // Cleared first so that one report advances exactly one step.
        IsEndAction = false;

        // Start ボタンの手順はチュートリアルがボールを転がす
        if (IsActiveButton(TutorialCommand.Button.Start))
        {
            Singleton<GameManager>.Instance.StartBall();
        }

        // Only TapGrid steps create a _Target, and the finished step's marker is removed before
        // moving on.
        Destroy(_Target);
        ++_Index;
        // With six steps, indices 1 to 4 just show their marker. Index 5, the NextWorld button,
        // takes the path below, and reaching 6 ends the tutorial.
        if (_Index < _Commands.Count - 1)
        {
            ShowTarget();
            return;
        }

        if (_Index == _Commands.Count)
        {
            IsTutorial = false;
            Destroy(_Navi);
            return;
        }

        // 最後のボタンを待つ。終了はワールドをクリアしたときだけ記録する（落ちたら次に入ったときにやり直す）
        ShowTarget();
        var no = Singleton<GameManager>.Instance.StageNo;
        if (!Singleton<SaveManager>.Instance.Stage[no].IsClear)
        {
            return;
        }

        // Run starts only for stages 1 and 2, so any other number here is 2.
        if (no == 1)
        {
            Singleton<SaveManager>.Instance.Config.IsTutorial1 = true;
        }
        else
        {
            Singleton<SaveManager>.Instance.Config.IsTutorial2 = true;
        }
        Singleton<SaveManager>.Instance.Save();
    }

    /// <summary>
    /// ナビと目印を手順の対象に出す
    /// </summary>
    private void ShowTarget()
    {
        // Hidden while the ball rolls and shown for every tap step.
        _Navi.SetActive(CurrentCmd != TutorialCommand.Cmd.WaitBall);
        // Only cell steps place a marker and move the navigation object; for panel and button
        // steps it stays where it was last put.
        if (CurrentCmd != TutorialCommand.Cmd.TapGrid)
        {
            return;
        }

        var x = CurrentParam % Define.FLOOR_X;
        var y = CurrentParam / Define.FLOOR_X;
        _Target = Instantiate(Resources.Load(Define.PATH_PREFAB_TUTORIAL_FLOOR), new Vector3(x, 0f, y), Quaternion.identity) as GameObject;
        var block = Instantiate(Resources.Load(Define.PATH_PREFAB_TUTORIAL_BLOCK), new Vector3(x, 0f, y), Quaternion.identity) as GameObject;
        // Parented with its world position kept, so destroying _Target in Update removes both.
        block.transform.SetParent(_Target.transform, true);
        // Cells span integer coordinates, so + 0.5 points the navigation object at the cell's
        // centre on screen.
        _Navi.transform.position = Camera.main.WorldToScreenPoint(new Vector3(x + 0.5f, 0f, y + 0.5f));
    }
}
