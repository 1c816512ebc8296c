/*
 * Drives one footer button for a single part type. Start reads the part count from GameManager.
 * With a count of zero it disables the Button and leaves _IsUpdate false, so every other handler
 * returns early. OnGUI polls the count and the selection and keeps the label, mesh and button
 * texture in sync, while Update pushes UpdatePartsPanel while selected. Touch input flows through
 * OnTouchDown, then OnTouchRelease or OnPointerExit, into OnTouchPanel. During the tutorial a
 * disable overlay covers every panel except the one IsTutorialTarget names.
 */
using UnityEngine;
using UnityEngine.UI;

public class PartsPanel : MonoBehaviour
{
	public Define.Parts Parts;

	/// <summary>
	/// Set only in Start when the count is above zero, and never set afterwards. It gates all
	/// per-frame and touch handling.
	/// </summary>
	private bool _IsUpdate;

	private int _OldNum;
	private Text _Num;
	private bool _IsSelected;
	private RawImage _Image;
	private GameObject _Mesh;
	/// <summary>
	/// Set by OnTouchDown and cleared by release or exit. It tells a real press-and-release apart
	/// from a drag off the panel.
	/// </summary>
	private bool _IsTouchDown;

	// チュートリアル中、パーツパネルを無効化するパネル
	private GameObject _DisablePanel;
	/// <summary>
	/// Tracks whether this panel currently holds the tutorial highlight, so the overlay and red
	/// marker change only on transitions.
	/// </summary>
	private bool _IsTutorialEnable;

	private void Start()
	{
		_Num = transform.FindChild("num").GetComponent<Text>();
		_Mesh = transform.FindChild("mesh").gameObject;
		_DisablePanel = transform.FindChild("disable").gameObject;

		int cnt;
		Singleton<GameManager>.Instance.GetPartsInfo(Parts, out cnt);

		if (cnt > 0) {
			_Num.text = cnt.ToString();
			_IsUpdate = true;
			_OldNum = cnt;
			_Image = GetComponent<RawImage>();
			_Mesh.SetActive(true);
		} else {
			var btn = GetComponent<Button>();
			if (btn != null) {
				btn.enabled = false;
			}
			_Mesh.SetActive(false);
		}

		//
		// チュートリアル用処理
		//
		if (Singleton<TutorialManager>.Instance.IsTutorial) {
			_DisablePanel.SetActive(true);
		}
	}

	private void Update()
	{
		if (!_IsUpdate) {
			return;
		}

		if (_IsSelected) {
			Singleton<GameManager>.Instance.UpdatePartsPanel(Parts);
		}
	}

	/// <summary>
	/// 変更UIの取得
	/// </summary>
	public void OnGUI()
	{
		if (!_IsUpdate) {
			return;
		}

		int num;
		Singleton<GameManager>.Instance.GetPartsInfo(Parts, out num);
		// Only a changed count updates the label and mesh, so repeated OnGUI calls within a frame
		// do no extra work.
		if (num != _OldNum) {
			_OldNum = num;
			if (num > 0) {
				_Num.text = num.ToString();
				_Mesh.SetActive(true);
			} else {
				_Num.text = string.Empty;

				// 残りがなくなった場合、選択済なら選択解除
				Singleton<GameManager>.Instance.DisableSelectingParts();
				_Mesh.SetActive(false);
			}
		}

		//
		// 選択解除を外部要因で剥がされた場合
		//
		if (_IsSelected && !Singleton<GameManager>.Instance.IsSelectingParts(Parts)) {
			_IsSelected = false;
			if (_Image != null) {
				_Image.texture = Resources.Load<Texture>(Define.TEXTURE_BTN_FOOTER);
			}
		} else if (!_IsSelected && Singleton<GameManager>.Instance.IsSelectingParts(Parts)) {
			_IsSelected = true;
			if (_Image != null) {
				_Image.texture = Resources.Load<Texture>(Define.TEXTURE_BTN_FOOTER_PUSH);
			}
		}

		//
		// チュートリアル用処理
		//
		if (Singleton<TutorialManager>.Instance.IsTutorial) {
			if (!_IsTutorialEnable && !_IsSelected && IsTutorialTarget()) {
				_IsTutorialEnable = true;
				Singleton<TutorialManager>.Instance.RedPartsPanel.SetActive(true);
				var trans = Singleton<TutorialManager>.Instance.RedPartsPanel.GetComponent<RectTransform>();
				var p = trans.anchoredPosition;
				// Places the red marker over the tutorial's target slot. Example: CurrentParam 0
				// gives x 270, and CurrentParam 1 gives x 450.
				p.x = 90f + (Singleton<TutorialManager>.Instance.CurrentParam + 1) * 180f;
				trans.anchoredPosition = p;
				_DisablePanel.SetActive(false);
			} else if (_IsTutorialEnable && !IsTutorialTarget()) {
				_IsTutorialEnable = false;
				Singleton<TutorialManager>.Instance.RedPartsPanel.SetActive(false);
				_DisablePanel.SetActive(true);
			}
		}
	}

	/// <summary>
	/// ﾊﾟｰﾂ選択へ
	/// </summary>
	private void OnTouchPanel()
	{
		if (!_IsUpdate) {
			return;
		}

		int no;
		Singleton<GameManager>.Instance.GetPartsInfo(Parts, out no);
		// Does nothing when the panel is already selected or no parts remain. Otherwise it selects
		// through GameManager, swaps the texture and plays the decide sound.
		if (!_IsSelected && no > 0) {
			_IsSelected = true;
			Singleton<GameManager>.Instance.OnPartsPanel(Parts);
			if (_Image != null) {
				_Image.texture = Resources.Load<Texture>(Define.TEXTURE_BTN_FOOTER_PUSH);
			}

			Singleton<SoundManager>.Instance.PlaySe(SoundManager.Se.Decide);

			//
			// チュートリアル用処理
			//
			if (IsTutorialTarget()) {
				Singleton<TutorialManager>.Instance.IsEndAction = true;
				// ｸﾞﾘｯﾄﾞ表示はTutorialManagerが持つ
			}
		}
	}

	private bool IsTutorialTarget()
	{
		if (Singleton<TutorialManager>.Instance.IsTutorial
			&& Singleton<TutorialManager>.Instance.CurrentCmd == TutorialCommand.Cmd.TapPanel) {
			var idx = Singleton<TutorialManager>.Instance.CurrentParam;
			// Only Block for param 0 and HalfBlock for param 1 are tutorial targets; every
			// other part stays blocked.
			if (Parts == Define.Parts.Block && idx == 0) {
				return true;
			} else if (Parts == Define.Parts.HalfBlock && idx == 1) {
				return true;
			}
		}
		return false;
	}

	public void OnTouchRelease()
	{
		if (!_IsUpdate) {
			return;
		}

		// チュートリアル中のﾊﾟｰﾂ決めうち。
		if (Singleton<TutorialManager>.Instance.IsTutorial && !IsTutorialTarget()) {
			return;
		}
		
		// 選択を外す
		if (_IsSelected && _IsTouchDown) {
			_IsSelected = false;
			Singleton<GameManager>.Instance.DisableSelectingParts();
			if (_Image != null) {
				_Image.texture = Resources.Load<Texture>(Define.TEXTURE_BTN_FOOTER);
			}
			Singleton<SoundManager>.Instance.PlaySe(SoundManager.Se.Cancel);
		} else {
			OnTouchPanel();
		}

		_IsTouchDown = false;
	}

	public void OnTouchDown()
	{
		if (!_IsUpdate) {
			return;
		}

		// チュートリアル中のﾊﾟｰﾂ決めうち。
		if (Singleton<TutorialManager>.Instance.IsTutorial && !IsTutorialTarget()) {
			return;
		}

		_IsTouchDown = true;
	}

	public void OnPointerExit()
	{
		if (!_IsUpdate) {
			return;
		}

		// ボタンを押しっぱなしの状態でドラッグ
		if (_IsTouchDown) {
			OnTouchPanel();
		}

		_IsTouchDown = false;
	}
}
