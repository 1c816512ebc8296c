/*
 * Checks small UI parts: the review dialog's sizing and button callbacks, the title logo's
 * rotation, the music fade-out and the IgnoreTouch component, all through the scripted host.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class WidgetTests
{
    [Fact]
    public void ReviewDialogGrowsWithItsTextAndCallsItsButtons()
    {
        var host = Play.Start();
        Game.Open(5);
        var review = Game.Manager.Review;
        var left = 0;
        var right = 0;
        review.OnOpen("short", "Review", "Not Now", () => left++, () => right++);
        // A short text keeps the box at 240 high, and a longer text makes it taller.
        Assert.Equal(240f, review.Box.sizeDelta.y);
        review.OnOpen(Define.TEXT_REVIEW[0, 0], "Review", "Not Now", () => left++, () => right++);
        Assert.True(review.Box.sizeDelta.y > 240f);
        Assert.Equal("Not Now", Scene.Text("Review/Box/ButtonR/Text"));
        host.Do("click Review/Box/ButtonR");
        // ButtonR calls only the right callback and closes the dialog.
        Assert.Equal((0, 1, false), (left, right, Scene.Active("Review")));
        // The right callback is null here, and ButtonL still calls the left one.
        review.OnOpen("again", "Review", "Not Now", () => left++, null);
        host.Do("click Review/Box/ButtonL");
        Assert.Equal((1, 1), (left, right));
    }

    [Fact]
    public void LogoSpinsMusicFadesAndIgnoreTouchLetsNoTapThrough()
    {
        var host = Play.Start();
        host.Do("wait 1");
        // One second after start the logo's z angle is 340 degrees.
        Assert.Equal(340f, Scene.Find("Title/Logo").transform.eulerAngles.z, 0);

        var bgm = Singleton<SoundManager>.Instance.GetComponent<AudioSource>();
        Assert.Equal(1f, bgm.volume);
        Singleton<SoundManager>.Instance.StopBgm(1f);
        host.Do("wait 0.5");
        // StopBgm(1f) lowers the volume over one second: about 0.5 at half a second, still
        // playing, and stopped after 1.1 seconds.
        Assert.Equal(0.5f, bgm.volume, 1);
        Assert.True(bgm.isPlaying);
        host.Do("wait 0.6");
        Assert.False(bgm.isPlaying);

        var tapped = false;
        var ignore = new GameObject("ignore").AddComponent<IgnoreTouch>();
        ignore.onClick.AddListener(() => tapped = true);
        // A click on an IgnoreTouch object never reaches the listener on its onClick.
        host.Do("click ignore");
        Assert.False(tapped);
    }
}
