/*
 * Runs the title screen. On start it sets up ads, sends a "Title" analytics screen and starts
 * music, then fades in from black if the fade state is FadeOut. OnStart acts only while
 * FadeManager's IsTransition flag is true. It stops music, hides ads, disconnects analytics and
 * fades to black before loading "stage_select". Each Debug method first resets the save through
 * SaveManager, then marks a fixed set of stages as released or cleared and saves, so each always
 * produces the same progress state.
 */
using UnityEngine;

using UnityEngine.SceneManagement;

public class Title : MonoBehaviour
{
    private void Start ()
    {
        Advertising.SetupIMobile();
        Advertising.InitInterstitial();
        Singleton<Analytics>.Instance.SendScreen("Title");
        Singleton<SoundManager>.Instance.PlayBgm(0.5f);

        // After a FadeOut, the footer is shown and IMobile made visible only in the BlackIn
        // callback. Otherwise the footer shows at once and IMobile visibility is not changed here.
        if (Singleton<FadeManager>.Instance.GetFade() == FadeManager.Fade.FadeOut) {
            Singleton<FadeManager>.Instance.BlackIn(0.5f, () => {
                Advertising.ShowAdGenFooter();
                Advertising.SetVisibleIMobile(true);
            });
        } else {
            Advertising.ShowAdGenFooter();
        }
    }

    private void Update ()
    {
    }

    public void OnGUI ()
    {
    }

    public void OnStart ()
    {
        // A call made while IsTransition is false does nothing: no sound, no ad change and no
        // scene load.
        if (Singleton<FadeManager>.Instance.IsTransition == false) {
            return;
        }

        Singleton<SoundManager>.Instance.StopBgm(1.5f);
        Singleton<SoundManager>.Instance.PlaySe(SoundManager.Se.Start);

        Advertising.SetVisibleIMobile(false);
        Advertising.HideAdGenFooter();

        Singleton<Analytics>.Instance.Disconnect();
        // The scene loads only in the callback, after the 1.5 second fade, the same length as the
        // BGM stop.
        Singleton<FadeManager>.Instance.BlackOut(1.5f, () => {
            SceneManager.LoadScene("stage_select");
        });
    }

    public void OnDestroy ()
    {
    }

    public void OnWallAd ()
    {
    }

    public void DebugSaveInit ()
    {
        Singleton<SaveManager>.Instance.InitData();
    }

    public void DebugSaveAllOpen ()
    {
        // Resetting first makes the result independent of earlier progress. The loops run from 1
        // through the maximum inclusive, so Stage and BonusStage are indexed from 1.
        Singleton<SaveManager>.Instance.InitData();
        var stage = Singleton<SaveManager>.Instance.Stage;
        var bonus = Singleton<SaveManager>.Instance.BonusStage;
        for (var id = 1; id <= Define.MAX_STAGE; id++) {
            stage[id].IsReleased = true;
        }
        for (var id = 1; id <= Define.MAX_BONUS_STAGE; id++) {
            bonus[id].IsReleased = true;
        }
        Singleton<SaveManager>.Instance.Config.IsTutorial1 = true;
        Singleton<SaveManager>.Instance.Config.IsTutorial2 = true;
        Singleton<SaveManager>.Instance.Save();
    }

    public void DebugSaveAllClear ()
    {
        Singleton<SaveManager>.Instance.InitData();
        var stage = Singleton<SaveManager>.Instance.Stage;
        var bonus = Singleton<SaveManager>.Instance.BonusStage;
        for (var id = 1; id <= Define.MAX_STAGE; id++) {
            stage[id].IsReleased = true;
            stage[id].IsHint = true;
            stage[id].IsClear = true;
        }
        for (var id = 1; id <= Define.MAX_BONUS_STAGE; id++) {
            bonus[id].IsReleased = true;
            bonus[id].IsClear = true;
        }
        Singleton<SaveManager>.Instance.Config.IsTutorial1 = true;
        Singleton<SaveManager>.Instance.Config.IsTutorial2 = true;
        Singleton<SaveManager>.Instance.Save();
    }

    public void DebugSaveTutorialClear ()
    {
        Singleton<SaveManager>.Instance.InitData();
        var stage = Singleton<SaveManager>.Instance.Stage;
        var bonus = Singleton<SaveManager>.Instance.BonusStage;
        // Stage 1 is cleared but not released here. Stage 2 is released and cleared, stages 3 to
        // 20 are only released, and bonus stages 1 and 2 are released.
        stage[1].IsClear = true;
        stage[2].IsReleased = true;
        stage[2].IsClear = true;
        for (var id = 03; id <= 20; id++) {
            stage[id].IsReleased = true;
        }
        for (var id = 01; id <= 02; id++) {
            bonus[id].IsReleased = true;
        }
        Singleton<SaveManager>.Instance.Config.IsTutorial1 = true;
        Singleton<SaveManager>.Instance.Config.IsTutorial2 = true;
        Singleton<SaveManager>.Instance.Save();
    }

    public void DebugSaveUnder75 ()
    {
        Singleton<SaveManager>.Instance.InitData();
        var stage = Singleton<SaveManager>.Instance.Stage;
        var bonus = Singleton<SaveManager>.Instance.BonusStage;
        // Only stages 1 to 75 are released and none are cleared, while every bonus stage is
        // released.
        for (var id = 01; id <= 75; id++) {
			stage[id].IsReleased = true;
        }
        for (var id = 1; id <= Define.MAX_BONUS_STAGE; id++) {
            bonus[id].IsReleased = true;
        }
        Singleton<SaveManager>.Instance.Config.IsTutorial1 = true;
        Singleton<SaveManager>.Instance.Config.IsTutorial2 = true;
        Singleton<SaveManager>.Instance.Save();
    }
}
