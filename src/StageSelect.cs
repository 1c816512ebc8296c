/*
 * Builds the stage select screen and drives its paging and dialogs. Start makes one page per
 * STAGE_PER_PAGE stages plus one more, lays them PAGE_WIDTH apart under Content, fills them with
 * stage panels, puts every bonus panel on the last page and shows page 0. The public OnScroll
 * turns one page per long enough horizontal swipe, and SetPage shows only that page and slides
 * Content onto it. Tapping a panel opens Confirm, whose Yes runs StartStage to fade into the game
 * scene. Tapping a locked panel's cover opens Release instead.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// ステージ選択：10ワールドずつのページと、ボーナスステージのページ
/// </summary>
public class StageSelect : MonoBehaviour
{
    public RectTransform Content;
    public ReviewDialog Confirm;
    public ReviewDialog Release;

    private readonly int STAGE_PER_PAGE = 10;
    private readonly float PAGE_WIDTH = 1080f;
    /// <summary>
    /// これ以上横に動かしたらページをめくる
    /// </summary>
    private readonly float SWIPE_DISTANCE = 100f;

    private GameObject[] _Page;
    private int _PageNo;

    private void Start()
    {
        Singleton<Analytics>.Instance.SendScreen("StageSelect");
        Singleton<SoundManager>.Instance.PlayBgm(0.5f);

        // When the screen arrives faded to black, the footer ad waits until the fade-in finishes;
        // otherwise it is shown at once.
        if (Singleton<FadeManager>.Instance.GetFade() == FadeManager.Fade.FadeOut) {
            Singleton<FadeManager>.Instance.BlackIn(0.5f, () => {
                Advertising.ShowAdGenFooter();
            });
        } else {
            Advertising.ShowAdGenFooter();
        }

        // Integer division plus one extra page for the bonus stages: with MAX_STAGE 50, pages 0 to
        // 4 hold stages and page 5 holds the bonus panels.
        var pages = Define.MAX_STAGE / STAGE_PER_PAGE + 1;
        _Page = new GameObject[pages];
        for (var i = 0; i < pages; i++) {
            _Page[i] = new GameObject("page" + i);
            _Page[i].AddComponent<RectTransform>();
            _Page[i].transform.SetParent(Content, false);
            // Pages sit side by side in Content's space, and SetPage moves Content by the opposite
            // offset so the chosen page lands at the origin.
            _Page[i].transform.localPosition = new Vector3(PAGE_WIDTH * i, 0f, 0f);
        }

        var save = Singleton<SaveManager>.Instance;
        for (var no = 1; no <= Define.MAX_STAGE; no++) {
            // A fresh copy each pass is needed because a C# for loop shares one variable across
            // iterations, so lambdas capturing no would all see MAX_STAGE + 1.
            var stage = no;
            // (no - 1) / STAGE_PER_PAGE puts stages 1 to 10 on page 0 and stage 11 on page 1.
            var panel = CreatePanel(Define.PATH_PREFAB_PANEL_STAGE, (no - 1) / STAGE_PER_PAGE, "world" + no, save.Stage[no], () => OnRelease(stage));
            panel.GetComponent<Button>().onClick.AddListener(() => OnSelect(stage));
            panel.transform.FindChild("open/num").GetComponent<Text>().text = no.ToString();
        }
        for (var no = 1; no <= Define.MAX_BONUS_STAGE; no++) {
            // Bonus numbers are offset by BONUS_STAGE_INDEX so OnSelect and OnRelease can tell
            // them apart by no >= BONUS_STAGE_INDEX, while save data is indexed by the plain
            // 1-based number.
            var stage = Define.BONUS_STAGE_INDEX + no;
            var panel = CreatePanel(Define.PATH_PREFAB_PANEL_STAGE_BONUS, pages - 1, "bonus" + no, save.BonusStage[no], () => OnRelease(stage));
            panel.transform.FindChild("bonus").GetComponent<Button>().onClick.AddListener(() => OnSelect(stage));
            panel.transform.FindChild("bonus/title").GetComponent<Text>().text = Define.TEXT_BONUS_TITLE + " " + no;
        }

        SetPage(0);
    }

    /// <summary>
    /// Instantiates the prefab at path under the given page, names it and shows its clear mark per
    /// data.IsClear. The release cover shows only while the stage is locked, and its button runs
    /// onRelease; the caller adds the select listener itself.
    /// </summary>
    private GameObject CreatePanel(string path, int page, string name, SaveManager.StageData data, UnityEngine.Events.UnityAction onRelease)
    {
        var panel = Instantiate(Resources.Load(path), Vector3.zero, Quaternion.identity) as GameObject;
        panel.name = name;
        panel.transform.SetParent(_Page[page].transform, false);
        panel.transform.FindChild("clear").gameObject.SetActive(data.IsClear);
        var release = panel.transform.FindChild("release");
        release.gameObject.SetActive(!data.IsReleased);
        release.GetComponent<Button>().onClick.AddListener(onRelease);
        return panel;
    }

    /// <summary>
    /// スワイプならページをめくって true、短ければ false
    /// </summary>
    public bool OnScroll(Vector2 press, Vector2 position)
    {
        var dx = position.x - press.x;
        // A move of exactly SWIPE_DISTANCE already counts as a swipe.
        if (Mathf.Abs(dx) < SWIPE_DISTANCE) {
            return false;
        }

        // Dragging left (dx < 0) goes to the next page: press.x 600 and position.x 450 give dx
        // -150, so page 0 becomes 1. At either end the clamp keeps the same page, yet the swipe
        // still returns true.
        SetPage(Mathf.RoundToInt(Mathf.Clamp(_PageNo + (dx < 0f ? 1 : -1), 0, _Page.Length - 1)));
        return true;
    }

    private void SetPage(int page)
    {
        _PageNo = page;
        // Only the current page stays active, so panels on the other pages cannot take taps.
        for (var i = 0; i < _Page.Length; i++) {
            _Page[i].SetActive(i == page);
        }
        Content.anchoredPosition = new Vector2(-PAGE_WIDTH * page, 0f);
    }

    private void OnSelect(int no)
    {
        Singleton<SoundManager>.Instance.PlaySe(SoundManager.Se.Decide);
        // Bonus stages get one fixed text, and normal stages get their number formatted into
        // theirs.
        var text = no >= Define.BONUS_STAGE_INDEX ? Define.BONUS_SELECT_TEXT_CONFIRM : string.Format(Define.STAGE_SELECT_TEXT_CONFIRM, no);
        // Yes starts the stage, and No has no callback.
        Confirm.OnOpen(text, "Yes", "No", () => StartStage(no), null);
    }

    /// <summary>
    /// ロック中：解放に必要なワールドを表示
    /// </summary>
    private void OnRelease(int no)
    {
        Singleton<SoundManager>.Instance.PlaySe(SoundManager.Se.Decide);

        // 解放されるブロック
        var block = SaveManager.BLOCK_START.Length - 1;
        // Searches down from the last block. A bonus stage stops at the first block whose
        // BLOCK_BONUS list holds its plain number, and a normal stage stops at the first block
        // whose start is not above it. For example, with BLOCK_START {1, 11, 21} and no 15, block
        // goes 2, then 1, where 11 <= 15 stops.
        if (no >= Define.BONUS_STAGE_INDEX) {
            while (System.Array.IndexOf(SaveManager.BLOCK_BONUS[block], no - Define.BONUS_STAGE_INDEX) < 0) {
                --block;
            }
        } else {
            while (SaveManager.BLOCK_START[block] > no) {
                --block;
            }
        }

        // The text takes start and end from the block before the one found, plus their count end -
        // start + 1. In the example, that is BLOCK_START[0] = 1 through BlockEnd(0).
        var start = SaveManager.BLOCK_START[block - 1];
        var end = SaveManager.BlockEnd(block - 1);
        Release.OnOpen(string.Format(Define.TEXT_BONUS_RELEASE, start, end, end - start + 1), "OK", string.Empty, null, null);
    }

    private void StartStage(int no)
    {
        // Goes on only while FadeManager.IsTransition is true; otherwise the Yes is dropped.
        if (!Singleton<FadeManager>.Instance.IsTransition) {
            return;
        }

        // Set through the type, so the value stays after this scene unloads.
        GameManager.NextStageNo = no;
        Singleton<SoundManager>.Instance.PlaySe(SoundManager.Se.Start);
        Singleton<SoundManager>.Instance.StopBgm(0.5f);
        Advertising.HideAdGenFooter();
        Singleton<Analytics>.Instance.Disconnect();
        // The scene loads only once the fade to black completes.
        Singleton<FadeManager>.Instance.BlackOut(0.5f, () => {
            SceneManager.LoadScene("game");
        });
    }
}
