/*
 * Captures the screen into a PNG under persistentDataPath and shows it in the RawImage. The same
 * file path is passed with per-service comment text to Plugins.Share.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// スクリーンショット：保存してパネルを開き、各SNSへ共有する
/// </summary>
public class ScreenShot : MonoBehaviour
{
    public RawImage Image;

    private string Path
    {
        // The file name is fixed, so each capture overwrites the previous one.
        get { return Application.persistentDataPath + "/" + Define.PATH_NAME_SCREENSHOT; }
    }

    public void OnOpenEx()
    {
        // Activated first, since a coroutine cannot start on an inactive object.
        gameObject.SetActive(true);
        StartCoroutine(Capture());
    }

    private IEnumerator Capture()
    {
        // 描画が終わってから読む
        yield return new WaitForEndOfFrame();

        // RGB24 without mipmaps; Apply uploads the read pixels before the texture is shown and
        // encoded.
        var tex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        tex.Apply();
        File.WriteAllBytes(Path, tex.EncodeToPNG());
        Image.texture = tex;
        Debug.Log("ScreenShot: saved " + Path);
    }

    public void OnTwitter()
    {
        Plugins.Share(Define.SHARE_TWITTER_COMMENT, Path);
    }

    public void OnLine()
    {
        Plugins.Share(Define.SHARE_LINE_COMMENT, Path);
    }

    public void OnFacebook()
    {
        Plugins.Share(Define.SHARE_FACEBOOK_COMMENT, Path);
    }

    public void OnInstagram()
    {
        Plugins.Share(Define.SHARE_INSTAGRAM_COMMENT, Path);
    }

    public void OnClose()
    {
        Singleton<SoundManager>.Instance.PlaySe(SoundManager.Se.Cancel);
        gameObject.SetActive(false);
    }
}
