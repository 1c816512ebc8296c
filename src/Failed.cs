/*
 * Runs the failure dialog. Start disables the hint button on bonus stages. OnOpen shows the dialog
 * with a banner, an interstitial and the icon ad. OnClose and OnRetry hide the banner before
 * resuming the ball or resetting the stage.
 */
using UnityEngine;
using UnityEngine.UI;

public class Failed : MonoBehaviour 
{
	public Button Hint;

	public GameObject IconAd;

	private void Start()
	{
		// ボーナスステージはヒント使用不可
		if (Singleton<GameManager>.Instance.IsBonusStage) {
			Hint.interactable = false;
		}
	}

	private void Update() 
	{
	}

	public void OnOpen()
	{
		this.gameObject.SetActive(true);

		Advertising.ShowAdGenRect();
		Advertising.ChangePosAdGenRect(405);

		Advertising.ShowInterstitial();

		IconAd.SetActive(true);
	}

	public void OnClose()
	{
		Advertising.HideAdGenRect();

		Singleton<GameManager>.Instance.RestartBall();
		this.gameObject.SetActive(false);
	}

	public void OnRetry()
	{
		Advertising.HideAdGenRect();

		Singleton<GameManager>.Instance.Reset();
		this.gameObject.SetActive(false);
	}
}
