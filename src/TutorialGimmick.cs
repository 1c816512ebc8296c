/*
 * Shows one gimmick's explanation with a looping frame animation. OnOpen activates the panel,
 * takes the text and the frame list at the same index, shows the first frame and sets
 * GameManager.IsGUI. While the panel is active, Update advances one frame every SEC_FRAME seconds
 * and wraps back to the first. OnClose plays a sound, hides the panel, clears IsGUI and saves.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ギミック説明：説明文とコマ送りの絵、閉じたら記録を保存
/// </summary>
public class TutorialGimmick : MonoBehaviour
{
    public Text Desc;
    public RawImage Image;

    /// <summary>
    /// GIMMICK_TUTORIAL_DESC と同じ順
    /// </summary>
    private static readonly string[][] TEXTURE =
    {
        Define.TEXTURE_TUTORIAL_ARROW,
        Define.TEXTURE_TUTORIAL_BRIDGE,
        Define.TEXTURE_TUTORIAL_ELEVATOR,
        Define.TEXTURE_TUTORIAL_CONVEYOR,
        Define.TEXTURE_TUTORIAL_SWITCH,
        Define.TEXTURE_TUTORIAL_LIGHT_BLOCK,
    };

    private readonly float SEC_FRAME = 0.5f;

    private string[] _Frames;
    private int _Frame;
    private float _Timer;

    private void Update()
    {
        _Timer += Time.deltaTime;
        if (_Timer >= SEC_FRAME)
        {
            // Subtracting keeps the leftover time, so frames stay on a steady half-second beat
            // instead of drifting with the frame length.
            _Timer -= SEC_FRAME;
            // With three frames, the index runs 0, 1, 2, 0.
            _Frame = (_Frame + 1) % _Frames.Length;
            Image.texture = Resources.Load<Texture>(_Frames[_Frame]);
        }
    }

    public void OnOpen(int i)
    {
        gameObject.SetActive(true);
        Desc.text = Define.GIMMICK_TUTORIAL_DESC[i];
        _Frames = TEXTURE[i];
        _Frame = 0;
        _Timer = 0f;
        Image.texture = Resources.Load<Texture>(_Frames[0]);

        // 閉じるまでゲーム操作を止める
        Singleton<GameManager>.Instance.IsGUI = true;
    }

    public void OnClose()
    {
        Singleton<SoundManager>.Instance.PlaySe(SoundManager.Se.Cancel);
        gameObject.SetActive(false);
        Singleton<GameManager>.Instance.IsGUI = false;
        Singleton<SaveManager>.Instance.Save();
    }
}
