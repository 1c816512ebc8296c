/*
 * Draws a full-screen black overlay whose alpha is driven by timed fades, as a single instance
 * that survives scene loads. BlackIn or BlackOut sets the state and the duration, Update advances
 * the alpha each frame and runs the stored callback once when time is up, and OnGUI paints the
 * overlay. FadeState is never reset, so after BlackOut the screen stays black until a BlackIn.
 */
using UnityEngine;

/// <summary>
/// フェードマネージャ
/// </summary>
public class FadeManager : Singleton<FadeManager>
{
    public enum Fade
    {
        None,
        FadeIn,
        FadeOut,
        Max,
    }

    private Texture2D Texture;

    private float FadeAlpha;

    private bool IsFading;

    private Fade FadeState;

    private float FadeSecMax;

    private float FadeSec;

    private System.Action OnFinished;

    public bool IsTransition
    {
        get;
        set;
    }

    // Use this for initialization
    public void Awake()
    {
        // オリジナルと違ったらしにまーす
        if (this != Instance)
        {
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);

        // A 1x1 white texture that OnGUI tints through GUI.color; white multiplied by the black
        // tint gives the overlay.
        this.Texture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
        this.Texture.SetPixel(0, 0, Color.white);
        this.Texture.Apply();

        IsTransition = true;
    }

    public void OnGUI()
    {
        if (FadeState == Fade.None)
        {
            return;
        }

        GUI.color = new Color(0, 0, 0, FadeAlpha);
        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), this.Texture);
    }

    // Update is called once per frame
    public void Update()
    {
        switch (FadeState)
        {
            case Fade.FadeIn:
                FadeSec += Time.deltaTime;
                // Mathf.Lerp clamps its factor, so time past FadeSecMax holds alpha at the end
                // value; with 0.5 s, alpha is 0.5 after 0.25 s.
                FadeAlpha = Mathf.Lerp(1.0f, 0.0f, FadeSec / FadeSecMax);
                break;

            case Fade.FadeOut:
                FadeSec += Time.deltaTime;
                FadeAlpha = Mathf.Lerp(0.0f, 1.0f, FadeSec / FadeSecMax);
                break;
        }

        // This stays true every frame once reached, so IsTransition is set again each frame after
        // a fade-in, while the callback still runs only once.
        if (FadeSec >= FadeSecMax)
        {
            this.IsFading = false;

            if (FadeState == Fade.FadeIn)
            {
                IsTransition = true;
            }

            if (OnFinished != null)
            {
                // The callback is cleared before it runs, so a new BlackIn or BlackOut started
                // from inside it keeps its own callback.
                System.Action func = OnFinished;
                OnFinished = null;
                func();
            }
        }
    }

    public bool IsFade()
    {
        return IsFading;
    }

    public Fade GetFade()
    {
        return FadeState;
    }

    public void BlackIn(float sec, System.Action func)
    {
        FadeState = Fade.FadeIn;
        FadeSec = 0.0f;
        FadeSecMax = sec;
        OnFinished = func;
        this.IsFading = true;
    }

    public void BlackOut(float sec, System.Action func)
    {
        FadeState = Fade.FadeOut;
        FadeSec = 0.0f;
        FadeSecMax = sec;
        OnFinished = func;
        this.IsFading = true;

        // IsTransition stays false from here until a later fade-in finishes.
        IsTransition = false;
    }
}
