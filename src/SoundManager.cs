/*
 * Persistent sound player with two AudioSources added in Awake: a looping BGM source whose volume
 * fades in Update, and one for effects. PlayBgm and StopBgm set a fade target through Fade. Update
 * lerps the volume toward it and stops playback when a fade to silence ends.
 */
using UnityEngine;

/// <summary>
/// サウンドマネージャ
/// </summary>
public class SoundManager : Singleton<SoundManager>
{
    public enum Se
    {
        Decide,
        Cancel,
        Start,
    }

    private static readonly string PATH_BGM = "sound/bgm";
    /// <summary>
    /// Indexed by Se, so the entries must follow the enum order.
    /// </summary>
    private static readonly string[] PATH_SE =
    {
        "sound/se_decide",
        "sound/se_cancel",
        "sound/se_start",
    };

    private AudioSource _Bgm;
    private AudioSource _Se;

    /// <summary>
    /// Both start at 0, so Update does nothing until a fade is set.
    /// </summary>
    private float _FadeSec;
    private float _FadeSecMax;
    private float _FromVolume;
    private float _ToVolume;

    public void Awake()
    {
        if (this != Instance)
        {
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);

        _Bgm = gameObject.AddComponent<AudioSource>();
        _Bgm.clip = Resources.Load<AudioClip>(PATH_BGM);
        _Bgm.loop = true;
        _Se = gameObject.AddComponent<AudioSource>();
    }

    public void Update()
    {
        if (_FadeSec >= _FadeSecMax)
        {
            return;
        }

        _FadeSec += Time.deltaTime;
        // Lerp clamps, so the frame that passes the duration lands exactly on the target; over 2
        // s, the volume is halfway after 1 s.
        _Bgm.volume = Mathf.Lerp(_FromVolume, _ToVolume, _FadeSec / _FadeSecMax);

        // フェードアウトし終えたら止める
        if (_FadeSec >= _FadeSecMax && _ToVolume <= 0f)
        {
            _Bgm.Stop();
        }
    }

    /// <summary>
    /// BGMを sec 秒でフェードインして再生
    /// </summary>
    public void PlayBgm(float sec)
    {
        // A stopped track restarts from silence; a playing one fades from its current volume.
        if (!_Bgm.isPlaying)
        {
            _Bgm.volume = 0f;
            _Bgm.Play();
        }

        Fade(1f, sec);
    }

    /// <summary>
    /// BGMを sec 秒でフェードアウトして停止
    /// </summary>
    public void StopBgm(float sec)
    {
        Fade(0f, sec);
    }

    public void PlaySe(Se se)
    {
        // PlayOneShot lets effects overlap on the one source.
        _Se.PlayOneShot(Resources.Load<AudioClip>(PATH_SE[(int)se]));
    }

    private void Fade(float volume, float sec)
    {
        _FromVolume = _Bgm.volume;
        _ToVolume = volume;
        _FadeSec = 0f;
        _FadeSecMax = sec;

        // 0秒なら即座に反映
        if (sec <= 0f)
        {
            // A zero duration makes Update's first check return at once.
            _FadeSecMax = 0f;
            _Bgm.volume = volume;
            if (volume <= 0f)
            {
                _Bgm.Stop();
            }
        }
    }
}
