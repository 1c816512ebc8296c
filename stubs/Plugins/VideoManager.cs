// Stand-in for the rewarded video ad plug-in: it logs the video and calls back as if it was
// watched to the end.
using UnityEngine;

public class VideoManager : Singleton<VideoManager>
{
	public void Play(System.Action onComplete)
	{
		Debug.Log("Video: " + Define.MOPUB_ID_VIDEO + " played to the end");
		onComplete();
	}
}
