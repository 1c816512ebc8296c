// Stand-in for the native store and share plug-in: it logs the page it would open and the text
// and image it would hand on.
using UnityEngine;

public class Plugins
{
	public static void ShowReviewPage()
	{
		Debug.Log("Plugins: open store page " + Define.PLAY_STORE_PATH);
	}

	public static void Share(string text, string imagePath)
	{
		Debug.Log("Plugins: share \"" + text + "\" with " + imagePath);
	}
}
