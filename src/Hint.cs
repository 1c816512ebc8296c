/*
 * Runs the hint dialog as a per-frame state machine held in _Exec. OnHint sets ExecStart, which
 * shows the children and either goes straight to ExecViewHint when the stage's hint is already
 * unlocked, or shows Step1 and waits. OnWatch plays a video, and its completion callback
 * OnComplete records IsHint, saves, and switches to ExecViewHint, which shows AnswerTex in Step3.
 * AnswerTex is captured by the OnStart coroutine from a render of the main camera with the HUD
 * off. Whether the Failed panel is active decides how ads are restored on close.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Hint : MonoBehaviour 
{
	public Texture2D AnswerTex;
	public Image Image;
	public Canvas Hud;
	public RectTransform Header;
	public RectTransform StageNumber;
	public RectTransform Footer;
	public GameObject Step1;
	public GameObject Step2;
	public GameObject Step3;
	public Text MovieText;
	public GameObject Bg;
	public GameObject Failed;

	private RenderTexture _RenderTex;
	/// <summary>
	/// Per-frame step run by Update. Each Exec method sets the next one, and ExecWait is the idle
	/// state.
	/// </summary>
	private System.Action _Exec;
	private bool _IsLoadVideo;
	private bool _IsFailedVideo;
	private float _Timer;

	private void Start()
	{
		_Exec = ExecWait;
	}

	private void Update() 
	{
		_Exec();
	}

	public void OnDestroy()
	{
	}

	private void ExecWait()
	{
	}

	private void ExecStart()
	{
		// Every child is shown first, then all three steps are hidden, so exactly one step is
		// turned on below.
		EnableChild(true);
		Step1.SetActive(false);
		Step2.SetActive(false);
		Step3.SetActive(false);

		// 既にヒント動画を見ている
		if (Singleton<SaveManager>.Instance.Stage[Singleton<GameManager>.Instance.StageNo].IsHint) {
			_Exec = ExecViewHint;

			// クリア画面でヒント動画をみた時にプリントサークルの下に広告が表示されていた為
			if (Failed.activeSelf) {
				Advertising.HideAdGenRect();
			}
		} else {
			Advertising.ShowAdGenRect();
			// Stays idle with Step1 visible until OnWatch's video completion moves on to
			// ExecViewHint.
			_Exec = ExecWait;
			Step1.SetActive(true);
		}
	}

	private void ExecWatchMovie()
	{
		_Timer += Time.deltaTime;

		if (_Timer >= 5f) {
			_Exec = ExecViewHint;
			Step1.SetActive(false);
			Step2.SetActive(false);

			// ヒント動画は一度見たら以後見る必要がないので、記憶しておく
			Singleton<SaveManager>.Instance.Stage[Singleton<GameManager>.Instance.StageNo].IsHint = true;
			Singleton<SaveManager>.Instance.Save();
		}

		var time = 5f - _Timer;
		MovieText.text = Mathf.CeilToInt(time).ToString();
	}

	private void ExecViewHint()
	{
		// 画像の表示												
		// ちょっと苦肉の策による解像度対策
		// スクリーン幅に合わせて縮小する画像のアスペクト比を
		// 事前に計算しておかないとずれたりする。
		var h = AnswerTex.height;
		Sprite spr = Sprite.Create(AnswerTex,
					 new Rect(0f, 0f, AnswerTex.width, h),
					 new Vector2(0.5f, 0.5f));
		// A new sprite covering the whole texture is built each time the hint is shown.
		Image.sprite = spr;

		var rect = Image.rectTransform;
		// When AnswerTex comes from StartAnswerScreenShot its width is Screen.width, so this scale
		// keeps its aspect ratio. Example: with a screen width of 1080, an image rect 540 wide and
		// a texture height of 1500, percent is 0.5 and the image becomes 750 high.
		var percent = rect.rect.width / Screen.width;
		rect.sizeDelta = new Vector2(rect.rect.width, h * percent);
		Step3.SetActive(true);
		// Runs once and then returns to idle.
		_Exec = ExecWait;
		Singleton<Analytics>.Instance.SendEvent("Hint", "hint", Define.StageName(Singleton<GameManager>.Instance.StageNo), 0);
	}

	public void OnStart()
	{
		// 録画開始
		StartCoroutine(StartAnswerScreenShot());
	}

	public void OnHint()
	{
		// ゲーム側操作ブロック（ボーナスステージはヒント使用不可）
		if (Singleton<GameManager>.Instance.IsGUI || Singleton<GameManager>.Instance.IsBonusStage) {
			return;
		}

		Singleton<SoundManager>.Instance.PlaySe(SoundManager.Se.Decide);
		_Exec = ExecStart;
		Singleton<GameManager>.Instance.IsGUI = true;

		// The backdrop is shown only when the hint is not opened over the Failed panel.
		Bg.SetActive(!Failed.activeSelf);

		// 失敗画面で開いた場合
		if (Failed.activeSelf) {
			var fail = Failed.GetComponent<Failed>();
			// The Failed panel's icon ad is hidden while the hint covers it, and OnClose shows it
			// again.
			fail.IconAd.SetActive(false);
		}
	}

	public void OnClose()
	{
		Singleton<SoundManager>.Instance.PlaySe(SoundManager.Se.Cancel);
		EnableChild(false);
		Step1.SetActive(false);
		Step2.SetActive(false);
		Step3.SetActive(false);

		// ゲーム側操作有効化
		Singleton<GameManager>.Instance.IsGUI = false;

		// 失敗画面で開いた場合
		if (Failed.activeSelf) {
			Advertising.ShowAdGenRect();
			Advertising.ChangePosAdGenRect(405);

			var fail = Failed.GetComponent<Failed>();
			fail.IconAd.SetActive(true);
		} else { // ポーズで開いた場合
			Advertising.HideAdGenRect();
		}
	}

	public void OnWatch()
	{
		Singleton<SoundManager>.Instance.PlaySe(SoundManager.Se.Decide);

		// The hint is unlocked in the completion callback, not here. OnComplete sets the stage's
		// IsHint and saves, so later openings skip straight to ExecViewHint.
		Singleton<VideoManager>.Instance.Play(() => OnComplete());
	}

	public IEnumerator StartAnswerScreenShot()
	{
		// The HUD canvas stays disabled until the capture finishes at the end of this coroutine.
		Hud.enabled = false;

		// 動画撮影
		_RenderTex = new RenderTexture(Screen.width, Screen.height, 24);
		_RenderTex.enableRandomWrite = false;

		var go = GameObject.Find("Main Camera");
		var camera = go.GetComponent<Camera>();
		camera.targetTexture = _RenderTex;

		// Waits until the end of the frame, then renders the camera explicitly into the render
		// texture.
		yield return new WaitForEndOfFrame();

		RenderTexture.active = _RenderTex;
		camera.Render();

		// UI heights are in design units based on BASE_SCREEN_HEIGHT and are scaled to screen
		// pixels. Example: if Screen.height is half of BASE_SCREEN_HEIGHT, a 100-unit header
		// counts as 50 pixels.
		float h = Header.rect.height * Screen.height / Define.BASE_SCREEN_HEIGHT;
		float s = StageNumber.rect.height * Screen.height / Define.BASE_SCREEN_HEIGHT;
		float f = Footer.rect.height * Screen.height / Define.BASE_SCREEN_HEIGHT;
		int height = (int)(Screen.height - (h + s + f));


		AnswerTex = new Texture2D(Screen.width, height, TextureFormat.RGB24, false);
		// ReadPixels reads from the active render texture, so RenderTexture.active must be set
		// first; the source rect starts above the footer and ends below the stage number strip.
		AnswerTex.ReadPixels(new Rect(0, f, Screen.width, height), 0, 0);
		AnswerTex.Apply();

		// Points the camera back at the screen and clears the active target before releasing the
		// render texture.
		camera.targetTexture = null;
		RenderTexture.active = null;
		_RenderTex.Release();
		Hud.enabled = true;
	}

	private void EnableChild(bool enable)
	{
		// Toggles only the direct children, not the object itself, so Update keeps running while
		// the dialog is hidden.
		for (var i = 0; i < transform.childCount; i++) {
			var tr = transform.GetChild(i);
			tr.gameObject.SetActive(enable);
		}
	}

	private IEnumerator WaitLoadVideo()
	{
		var timer = 0f;
		// ロードできた / タイムアウトした
		while (!_IsLoadVideo && !_IsFailedVideo) {
			yield return new WaitForEndOfFrame();

			timer += Time.deltaTime;
			if (timer >= 5f) {
				_IsFailedVideo = true;
			}
		}

		if (_IsLoadVideo) {
			Singleton<VideoManager>.Instance.Play(() => OnComplete());
		} else if (_IsFailedVideo) {
			_Exec = ExecViewHint;
			Step1.SetActive(false);
			Step2.SetActive(false);
		}
	}

	private void OnLoad(string spot)
	{
		_IsLoadVideo = true;
		Debug.Log("Video : OnLoad");
	}
	private void OnFailToLoad()
	{
		_IsFailedVideo = true;
		Debug.Log("Video : OnFailToLoad");
	}
	private void OnComplete()
	{
		_Exec = ExecViewHint;
		Step1.SetActive(false);
		Step2.SetActive(false);

		// ヒント動画は一度見たら以後見る必要がないので、記憶しておく
		Singleton<SaveManager>.Instance.Stage[Singleton<GameManager>.Instance.StageNo].IsHint = true;
		Singleton<SaveManager>.Instance.Save();

		Advertising.HideAdGenRect();

		Debug.Log("Video : OnComplete");
	}
	public void OnCancel(string spot)
	{
		// This calls the one-argument OnClose overload, which only logs, so the dialog itself
		// stays open.
		OnClose(string.Empty);
		Debug.Log("Video : OnCancel");
	}
	public void OnClose(string id)
	{
		Debug.Log("Video : OnClose");
	}
}
