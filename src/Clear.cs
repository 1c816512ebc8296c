/*
 * Runs the stage-clear dialog. Update calls the _Exec delegate every frame. That delegate idles
 * until OnNext swaps in ExecNextStage, which fills a gauge over MAX_WAIT_SEC seconds and then
 * enables PlayButton, and OnPlay then advances through GameManager.NextStage. OnOpen shows the
 * select panel and disables the next-stage button on the last stage or when the next stage is
 * locked. During the tutorial the buttons start locked, and UpdateTutorialButton unlocks Close and
 * NextStage only while TutorialManager reports them active.
 */
using UnityEngine;
using UnityEngine.UI;

public class Clear : MonoBehaviour
{
	public GameObject SelectPanel;
	public GameObject WaitPanel;
	public ScreenShot SS;
	public Slider Gauge;
	public Button PlayButton;
	public Button NextStageButton;
	public Button Close;
	public Button StageSelect;
	public Button SSBtn;
	public Text Percent;
	public Text TextWaiting;
	public Text TextComplate;

	/// <summary>
	/// Per-frame step run by Update. It starts as the no-op ExecWait, OnNext switches it to
	/// ExecNextStage, and it returns to ExecWait once the wait completes.
	/// </summary>
	private System.Action _Exec;
	private float _Timer;

	/// <summary>
	/// Length of the next-stage wait in seconds. Both the gauge fraction and the completion check
	/// use it.
	/// </summary>
	private readonly float MAX_WAIT_SEC = 5f;
	/// <summary>
	/// Length in seconds of one loading-dots cycle.
	/// </summary>
	private readonly float SEC_BLINK = 1f;

	private void Start()
	{
		_Exec = ExecWait;

		//
		// チュートリアル用処理
		//
		if (Singleton<TutorialManager>.Instance.IsTutorial) {
			Close.interactable = false;
			StageSelect.interactable = false;
			NextStageButton.interactable = false;
			SSBtn.interactable = false;
		}
	}

	private void Update()
	{
		_Exec();

		//
		// チュートリアル用処理
		//
		if (Singleton<TutorialManager>.Instance.IsTutorial) {
			// Runs after _Exec every frame, so the tutorial button states follow TutorialManager
			// while the dialog is active.
			UpdateTutorialButton();
		}
	}

	private void ExecWait()
	{
	}

	private void ExecNextStage()
	{
		_Timer += Time.deltaTime;

		// Clamping keeps p at exactly 1, so the gauge and label finish at 100 %. After the switch
		// to ExecWait this method stops running.
		if (_Timer >= MAX_WAIT_SEC) {
			_Timer = MAX_WAIT_SEC;
			_Exec = ExecWait;
			PlayButton.interactable = true;
			TextWaiting.gameObject.SetActive(false);
			TextComplate.gameObject.SetActive(true);
		}

		// Example: at _Timer 2.5 the fraction p is 0.5, so the gauge is half full and the label
		// reads "50 %".
		var p = _Timer / MAX_WAIT_SEC;
		Gauge.value = p;
		Percent.text = ((int)(p * 100)).ToString() + " %";

		// Example: at _Timer 2.75, t is 0.75 and n is 3, so three dots are shown. Each second the
		// count cycles 0, 1, 2, 3. On the clamped frame t is 0, so no dots show.
		var t = _Timer % SEC_BLINK;
		var n = (int)(t * 4);
		TextWaiting.text = Define.TEXT_NOW_LOADING;
		for (var i = 0; i < n; i++) {
			TextWaiting.text += ".";
		}
	}

	public void OnOpen()
	{
		gameObject.SetActive(true);
		SelectPanel.SetActive(true);
		WaitPanel.SetActive(false);

		// 次のワールドは未実装
		if (Singleton<GameManager>.Instance.StageNo >= Define.MAX_STAGE) {
			NextStageButton.interactable = false;
		} else if (!Singleton<SaveManager>.Instance.Stage[Singleton<GameManager>.Instance.StageNo + 1].IsReleased) {// 次のステージがロックされている
			NextStageButton.interactable = false;
		}

		//
		// チュートリアル用処理
		//
		if (Singleton<TutorialManager>.Instance.IsTutorial) {
			// Sets TutorialManager's IsEndAction flag and locks every exit button.
			// UpdateTutorialButton then reopens only the ones the tutorial names.
			Singleton<TutorialManager>.Instance.IsEndAction = true;
			Close.interactable = false;
			StageSelect.interactable = false;
			SSBtn.interactable = false;
			NextStageButton.interactable = false;
		} else {
			// The interstitial is shown only outside the tutorial.
			Advertising.ShowInterstitial();
		}
	}

	public void OnClose()
	{
		//
		// チュートリアル用処理
		//
		if (Singleton<TutorialManager>.Instance.IsTutorial) {
			// During the tutorial, Close is ignored even if it is clicked.
			return;
		}

		gameObject.SetActive(false);
		Singleton<GameManager>.Instance.RestartBall();
	}

	public void OnNext()
	{
		//
		// チュートリアル用処理
		//
		if (Singleton<TutorialManager>.Instance.IsTutorial) {
			// In the tutorial the wait panel, timer and banner are skipped, and the stage advances
			// at once.
			Singleton<GameManager>.Instance.NextStage();
			Singleton<TutorialManager>.Instance.IsEndAction = true;
			return;
		}

		SelectPanel.SetActive(false);
		WaitPanel.SetActive(true);
		// Restarts the wait from zero. PlayButton stays disabled until ExecNextStage reaches
		// MAX_WAIT_SEC.
		_Exec = ExecNextStage;
		_Timer = 0f;
		PlayButton.interactable = false;
		TextWaiting.gameObject.SetActive(true);
		TextComplate.gameObject.SetActive(false);

		Advertising.ShowAdGenRect();
	}

	public void OnStageSelect()
	{
		gameObject.SetActive(false);
		Singleton<GameManager>.Instance.OnReturn();
	}

	public void OnPlay()
	{
		gameObject.SetActive(false);
		// Reached through PlayButton, which only becomes interactable after the wait finishes.
		Singleton<GameManager>.Instance.NextStage();
	}

	private void UpdateTutorialButton()
	{
		// Each button is toggled only when its state disagrees with TutorialManager. This way the
		// matching red highlight is shown or hidden once per change instead of every frame.
		if (Close.interactable && !Singleton<TutorialManager>.Instance.IsActiveButton(TutorialCommand.Button.Close)) {
			Close.interactable = false;
			Singleton<TutorialManager>.Instance.RedClose.SetActive(false);
		} else if (!Close.interactable && Singleton<TutorialManager>.Instance.IsActiveButton(TutorialCommand.Button.Close)) {
			Close.interactable = true;
			Singleton<TutorialManager>.Instance.RedClose.SetActive(true);
		}

		if (NextStageButton.interactable && !Singleton<TutorialManager>.Instance.IsActiveButton(TutorialCommand.Button.NextWorld)) {
			NextStageButton.interactable = false;
			Singleton<TutorialManager>.Instance.RedNextWorld.SetActive(false);
		} else if (!NextStageButton.interactable && Singleton<TutorialManager>.Instance.IsActiveButton(TutorialCommand.Button.NextWorld)) {
			NextStageButton.interactable = true;
			Singleton<TutorialManager>.Instance.RedNextWorld.SetActive(true);

			// On stage number 2, enabling the next-world button also enables stage select.
			if (Singleton<GameManager>.Instance.StageNo == 2) {
				StageSelect.interactable = true;
			}
		}
	}

	public void OnScreenShot()
	{
		//
		// チュートリアル用処理
		//
		if (Singleton<TutorialManager>.Instance.IsTutorial) {
			return;
		}

		gameObject.SetActive(false);
		Singleton<GameManager>.Instance.RestartBall();

		// The dialog hides and the ball restarts before the screenshot screen opens.
		SS.OnOpenEx();
	}
}
