// The scenes and prefabs, as the engine's scene and prefab files would hold them: just the
// objects, children and components that the scripts look up by name or are handed in inspector
// fields, with each button wired to the handler the scene would call.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds every scene and prefab in code. Register reads three JSON data files, registers a builder
/// for each scene name, then registers the prefab builders under their resource paths. The helpers
/// make objects with a RectTransform of a given size, buttons whose onClick gets a listener, texts,
/// and renderers that each get their own material. Each builder creates the objects the scripts
/// look up by name and fills their inspector fields directly, binding buttons to the methods of the
/// components built alongside them. Game also hands the JSON stage data to the GameManager, so
/// Register must run before the game scene is built.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Loaded once by Register and shared by every build of the game scene.
    /// </summary>
    static StageAsset _Stage, _Bonus;
    static ClearAsset _Clear;

    public static void Register()
    {
        // Resolved against the executable's directory, not the working directory.
        var data = Path.Combine(AppContext.BaseDirectory, "data");
        // A missing or unreadable file throws out of Register and so out of Host.Start, which has
        // no catch.
        _Stage = JsonUtility.FromJson<StageAsset>(File.ReadAllText(Path.Combine(data, "stage.json")));
        _Bonus = JsonUtility.FromJson<StageAsset>(File.ReadAllText(Path.Combine(data, "bonus_stage.json")));
        _Clear = JsonUtility.FromJson<ClearAsset>(File.ReadAllText(Path.Combine(data, "clear.json")));

        Engine.RegisterScene("title", Title);
        Engine.RegisterScene("stage_select", StageSelect);
        Engine.RegisterScene("game", Game);
        // Registering a prefab only stores its builder; no prefab objects exist yet.
        Prefabs();
    }

    // ---- helpers ----

    static GameObject Obj(string name, Transform parent = null, bool active = true)
    {
        var go = new GameObject(name);
        // Passing false keeps the new object's local values instead of preserving its world
        // position under the parent.
        if (parent != null) go.transform.SetParent(parent, false);
        // Objects built inactive are not found by Host's path lookup until something activates
        // them.
        go.SetActive(active);
        return go;
    }

    static GameObject UI(string name, Transform parent = null, bool active = true, float width = 100f, float height = 100f)
    {
        var go = Obj(name, parent, active);
        // The rect sits at the origin with the given size, 100 by 100 unless stated.
        go.AddComponent<RectTransform>().rect = new Rect(0f, 0f, width, height);
        return go;
    }

    static Button Btn(string name, Transform parent, UnityAction call)
    {
        var b = UI(name, parent).AddComponent<Button>();
        // A null call leaves the button with no listener.
        if (call != null) b.onClick.AddListener(call);
        return b;
    }

    static Text Txt(string name, Transform parent, string text = "", float width = 100f)
    {
        // Text objects are always active, and their height stays at the default 100.
        var t = UI(name, parent, true, width).AddComponent<Text>();
        t.text = text;
        return t;
    }

    static GameObject Mesh(string name, Transform parent = null, bool active = true)
    {
        var go = Obj(name, parent, active);
        // Each call creates a new Material, so a colour set on one object, as the tunnel prefabs
        // do, does not reach the others.
        go.AddComponent<Renderer>().sharedMaterial = new Material { name = "material/default" };
        return go;
    }

    static ReviewDialog Dialog(string name, Transform parent, bool right)
    {
        // The dialog root starts inactive while its Box is active. Showing the dialog therefore
        // only needs the root switched on.
        var d = UI(name, parent, false).AddComponent<ReviewDialog>();
        var box = UI("Box", d.transform, true, 900f, 240f);
        d.Box = (RectTransform)box.transform;
        d.Comment = Txt("Comment", box.transform, "", 800f);
        // ButtonL holds the Text on the button's child named "Text", not the Button itself. Clicks
        // go to the dialog's own OnLeftButton.
        d.ButtonL = Txt("Text", Btn("ButtonL", box.transform, d.OnLeftButton).transform);
        // Only dialogs built with right = true get a right button, so ButtonR stays unset on
        // one-button dialogs such as Release.
        if (right) d.ButtonR = Txt("Text", Btn("ButtonR", box.transform, d.OnRightButton).transform);
        return d;
    }

    static void Prefab(string path, Func<GameObject> builder) => Engine.RegisterPrefab(path, builder);

    static GameObject Parts<T>(string name, Define.Parts kind) where T : PartsBase
    {
        var go = Mesh(name);
        // The kind is written to the component's Parts field, so the same helper serves every part
        // type.
        go.AddComponent<T>().Parts = kind;
        return go;
    }

    // ---- scenes ----

    static void Title()
    {
        // The title root is named "Title", so commands can address its children by paths such as
        // "Title/Start".
        var title = UI("Title", null, true, 1080f, 1920f).AddComponent<Title>();
        UI("Logo", title.transform).AddComponent<Logo>();
        Txt("Text", Btn("Start", title.transform, title.OnStart).transform, "Start");
        // The debug save buttons sit under their own Debug object, each wired directly to a Title
        // method.
        var debug = UI("Debug", title.transform);
        Btn("DebugSaveInit", debug.transform, title.DebugSaveInit);
        Btn("DebugSaveAllOpen", debug.transform, title.DebugSaveAllOpen);
        Btn("DebugSaveAllClear", debug.transform, title.DebugSaveAllClear);
        Btn("DebugSaveTutorialClear", debug.transform, title.DebugSaveTutorialClear);
        Btn("DebugSaveUnder75", debug.transform, title.DebugSaveUnder75);
    }

    static void StageSelect()
    {
        var select = UI("StageSelect", null, true, 1080f, 1920f).AddComponent<StageSelect>();
        var area = UI("scroll_area", select.transform, true, 1080f, 1400f);
        // The scroll view sits inside scroll_area, and its content object is handed to
        // StageSelect, so panels added there belong to the scroll content.
        var scroll = UI("scroll", area.transform, true, 1080f, 1400f).AddComponent<CustomScrollRect>();
        scroll.content = (RectTransform)UI("content", scroll.transform).transform;
        select.Content = scroll.content;
        // Confirm has two buttons and Release one.
        select.Confirm = Dialog("Confirm", select.transform, true);
        select.Release = Dialog("Release", select.transform, false);
    }

    static void Game()
    {
        var gm = Obj("GameManager").AddComponent<GameManager>();
        gm.StageData = _Stage;
        gm.BonusStageData = _Bonus;
        gm.ClearData = _Clear;
        // The stage number starts at 1 for every build of the game scene.
        gm.StageNo = 1;

        var camera = Obj("Main Camera").AddComponent<Camera>();
        camera.transform.position = new Vector3(3f, 10f, 3f);
        camera.orthographicSize = 6.4f;

        // 盤面：左右の壁（高さ2段で1枚）と床
        var stage = Obj("stage");
        var left = Obj("wall_left", stage.transform);
        left.transform.localPosition = new Vector3(0f, 0f, Define.FLOOR_Y + 0.75f);
        var right = Obj("wall_right", stage.transform);
        right.transform.localPosition = new Vector3(Define.FLOOR_X + 0.75f, 0f, Define.FLOOR_Y);
        var floor = Obj("floor", stage.transform);
        // Every x gets three wall tiles on each side and FLOOR_Y floor tiles. A tile's name joins
        // x and z, so x = 1, z = 2 gives "wall12".
        for (var x = 0; x < Define.FLOOR_X; x++)
        {
            for (var z = 0; z < 3; z++)
            {
                Mesh("wall" + x + z, left.transform).AddComponent<StageMaterial>();
                Mesh("wall" + x + z, right.transform).AddComponent<StageMaterial>();
                // The tile is found again by the name it was just given. The left wall runs along
                // +x, and the right wall runs along -z from -1: x = 0 sits at z = -1, and x = 2 at
                // z = -3.
                left.transform.FindChild("wall" + x + z).localPosition = new Vector3(x, z, 0f);
                right.transform.FindChild("wall" + x + z).localPosition = new Vector3(0f, z, -x - 1f);
            }
            for (var z = 0; z < Define.FLOOR_Y; z++)
            {
                var tile = Mesh("Floor_normal" + x + z, floor.transform);
                tile.AddComponent<StageMaterial>();
                // Floor tiles sit one unit apart, at (x, 0, z) under the floor object.
                tile.transform.localPosition = new Vector3(x, 0f, z);
            }
        }

        // HUD
        var hud = UI("Hud", null, true, 1080f, 1920f);
        // The canvas goes to hint.Hud further down.
        var canvas = hud.AddComponent<Canvas>();
        var header = UI("Header", hud.transform, true, 1080f, 200f);
        var number = UI("StageNumber", hud.transform, true, 1080f, 100f);
        var footer = UI("Footer", hud.transform, true, 1080f, 400f);
        Btn("Return", header.transform, gm.OnReturn);
        // The Hint object is made before the header's Hint button so that the button can bind
        // hint.OnHint. It is a root object, not part of the HUD.
        var hint = UI("Hint", null).AddComponent<Hint>();
        Btn("Hint", header.transform, hint.OnHint);
        Btn("Start", footer.transform, gm.OnStart);
        Btn("Delete", footer.transform, gm.OnDelete);
        Btn("Reset", footer.transform, gm.OnReset);
        Btn("Next", footer.transform, gm.NextStage);
        Btn("Prev", footer.transform, gm.PrevStage);

        // 部品パネル：置ける種類ごと
        gm.PartsPanelSelect = UI("PartsPanelSelect", footer.transform);
        // One panel per kind from HalfSlope up to, but not including, Goal, in enum order. Each
        // panel is named by kind.ToString(), which makes that name part of its path.
        for (var kind = Define.Parts.HalfSlope; kind < Define.Parts.Goal; kind++)
        {
            var go = UI(kind.ToString(), gm.PartsPanelSelect.transform);
            go.AddComponent<RawImage>();
            go.AddComponent<Button>();
            var panel = go.AddComponent<PartsPanel>();
            panel.Parts = kind;
            var ev = go.AddComponent<GUIEvent>();
            // Every public UnityEvent field on GUIEvent gets a fresh UnityEvent. This includes the
            // three used below, so AddListener has an event object to add to.
            foreach (var f in typeof(GUIEvent).GetFields()) if (f.FieldType == typeof(UnityEvent)) f.SetValue(ev, new UnityEvent());
            ev.eventPointerDown.AddListener(panel.OnTouchDown);
            ev.eventPointerUp.AddListener(panel.OnTouchRelease);
            ev.eventPointerExit.AddListener(panel.OnPointerExit);
            Txt("num", go.transform);
            Obj("mesh", go.transform);
            // The "disable" child starts inactive.
            UI("disable", go.transform, false);
        }

        // 部品操作パネル：フリックで向き
        var operate = UI("PartsPanelOperate", footer.transform, false, 1080f, 500f);
        gm.PartsPanelOperate = operate.AddComponent<PartsPanelOperate>();
        var flick = operate.AddComponent<Flick>();
        // The four rules sit a quarter turn apart, each with DegRange 45, and name their callback
        // by string.
        flick.rules = new[]
        {
            new Flick.FlickCallBackRule { Deg = 0, DegRange = 45, CallbackName = "OnUp" },
            new Flick.FlickCallBackRule { Deg = 90, DegRange = 45, CallbackName = "OnRight" },
            new Flick.FlickCallBackRule { Deg = 180, DegRange = 45, CallbackName = "OnDown" },
            new Flick.FlickCallBackRule { Deg = 270, DegRange = 45, CallbackName = "OnLeft" },
        };
        Btn("Decide", operate.transform, gm.PartsPanelOperate.OnDecide);
        Btn("Cancel", operate.transform, gm.PartsPanelOperate.OnCancel);
        var mesh = Obj("PartsPanelMesh").AddComponent<PartsPanelMesh>();
        // The array is sized by Max and indexed by (int)kind. Only HalfSlope up to, but not
        // including, Goal is filled, and every other slot stays null.
        mesh.PartsMesh = new GameObject[(int)Define.Parts.Max];
        for (var kind = Define.Parts.HalfSlope; kind < Define.Parts.Goal; kind++)
        {
            mesh.PartsMesh[(int)kind] = Mesh(kind.ToString(), mesh.transform);
        }
        gm.PartsPanelOperate.Mesh = mesh;

        // ヒント
        gm.Hint = hint;
        hint.Hud = canvas;
        hint.Header = (RectTransform)header.transform;
        hint.StageNumber = (RectTransform)number.transform;
        hint.Footer = (RectTransform)footer.transform;
        // Bg lies inside an inactive Back object, so Bg is hidden until Back is shown.
        hint.Bg = UI("Bg", UI("Back", hint.transform, false).transform);
        hint.Step1 = UI("Step1", hint.transform, false);
        Btn("Watch", hint.Step1.transform, hint.OnWatch);
        Btn("Close", hint.Step1.transform, hint.OnClose);
        hint.Step2 = UI("Step2", hint.transform, false);
        hint.MovieText = Txt("MovieText", hint.Step2.transform);
        hint.Step3 = UI("Step3", hint.transform, false);
        // The image width is read from Screen.width once, when the scene is built.
        hint.Image = UI("Image", hint.Step3.transform, true, Screen.width, 100f).AddComponent<Image>();
        Btn("Close", hint.Step3.transform, hint.OnClose);

        // 失敗
        var failed = UI("Failed", null, false).AddComponent<Failed>();
        // The Failed screen's Hint button calls the same hint.OnHint as the header button.
        failed.Hint = Btn("Hint", failed.transform, hint.OnHint);
        failed.IconAd = UI("IconAd", failed.transform, false);
        Btn("Close", failed.transform, failed.OnClose);
        Btn("Retry", failed.transform, failed.OnRetry);
        gm.FailedObject = failed;
        hint.Failed = failed.gameObject;

        // スクリーンショット
        var ss = UI("ScreenShot", null, false).AddComponent<ScreenShot>();
        ss.Image = UI("Image", ss.transform).AddComponent<RawImage>();
        Btn("Twitter", ss.transform, ss.OnTwitter);
        Btn("Line", ss.transform, ss.OnLine);
        Btn("Facebook", ss.transform, ss.OnFacebook);
        Btn("Instagram", ss.transform, ss.OnInstagram);
        Btn("Close", ss.transform, ss.OnClose);

        // クリア
        var clear = UI("Clear", null, false).AddComponent<Clear>();
        clear.SS = ss;
        clear.SelectPanel = UI("SelectPanel", clear.transform);
        clear.Close = Btn("Close", clear.SelectPanel.transform, clear.OnClose);
        clear.NextStageButton = Btn("Next", clear.SelectPanel.transform, clear.OnNext);
        clear.StageSelect = Btn("StageSelect", clear.SelectPanel.transform, clear.OnStageSelect);
        clear.SSBtn = Btn("ScreenShot", clear.SelectPanel.transform, clear.OnScreenShot);
        clear.WaitPanel = UI("WaitPanel", clear.transform, false);
        clear.Gauge = UI("Gauge", clear.WaitPanel.transform).AddComponent<Slider>();
        clear.Percent = Txt("Percent", clear.WaitPanel.transform);
        clear.TextWaiting = Txt("TextWaiting", clear.WaitPanel.transform);
        clear.TextComplate = Txt("TextComplate", clear.WaitPanel.transform, "Complete");
        clear.PlayButton = Btn("Play", clear.WaitPanel.transform, clear.OnPlay);
        // The play button starts non-interactable, so Dump shows it as "[button off]" until
        // something enables it.
        clear.PlayButton.interactable = false;
        gm.ClearObject = clear;

        // ギミック説明
        var gimmick = UI("TutorialGimmick", null, false).AddComponent<TutorialGimmick>();
        gimmick.Desc = Txt("Desc", gimmick.transform, "", 800f);
        gimmick.Image = UI("Image", gimmick.transform).AddComponent<RawImage>();
        Btn("Close", gimmick.transform, gimmick.OnClose);
        gm.GimmickTutorial = gimmick;

        // Review and ReleaseStagePopup are root objects, unlike the stage select dialogs, which
        // sit under StageSelect.
        gm.Review = Dialog("Review", null, true);
        gm.ReleaseStagePopup = Dialog("ReleaseStagePopup", null, false);

        // チュートリアル
        var tutorial = UI("TutorialManager").AddComponent<TutorialManager>();
        // The three tutorial highlights all start inactive.
        tutorial.RedPartsPanel = UI("RedPartsPanel", tutorial.transform, false);
        tutorial.RedClose = UI("RedClose", tutorial.transform, false);
        tutorial.RedNextWorld = UI("RedNextWorld", tutorial.transform, false);
    }

    // ---- prefabs ----

    static void Prefabs()
    {
        Prefab(Define.PATH_PREFAB_START, () =>
        {
            var go = Mesh("start");
            go.AddComponent<StartController>();
            return go;
        });
        Prefab(Define.PATH_PREFAB_GOAL, () =>
        {
            var go = Parts<PartsGoal>("goal", Define.Parts.Goal);
            Obj("gate", go.transform).AddComponent<Animation>();
            return go;
        });
        Prefab(Define.PATH_PREFAB_STAGE_SWITCH_GOAL, () =>
        {
            // This goal also carries a PartsSwitchBlock with a block child. Ball.IsShut reads that
            // component on a goal, so the goal stays blocked until the block is open.
            var go = Parts<PartsGoal>("stage_switch_goal", Define.Parts.Goal);
            var block = go.AddComponent<PartsSwitchBlock>();
            block.Parts = Define.Parts.Block;
            block.Block = Mesh("block", go.transform);
            return go;
        });
        Prefab(Define.PATH_PREFAB_GOAL_DUMMY, () => Parts<PartsGoalDummy>("goal_dummy", Define.Parts.Goal));
        // foreach gives each iteration its own path variable, so each builder closes over its own
        // tunnel path.
        foreach (var path in new[] { Define.PATH_PREFAB_TUNNEL0, Define.PATH_PREFAB_TUNNEL1 })
        {
            Prefab(path, () =>
            {
                // The object is named after the last segment of the resource path.
                var go = Obj(Path.GetFileName(path));
                go.AddComponent<StartController>();
                var plate = Mesh("plate", Obj("mesh", go.transform).transform);
                // The plate colour is chosen by which of the two tunnel paths this builder serves.
                plate.GetComponent<Renderer>().sharedMaterial.color = path == Define.PATH_PREFAB_TUNNEL0 ? new Color(0f, 0.6f, 1f) : new Color(1f, 0.6f, 0f);
                return go;
            });
        }
        Prefab(Define.PATH_PREFAB_STAGE_BLOCK, () => Parts<PartsBase>("stage_block", Define.Parts.Block));
        Prefab(Define.PATH_PREFAB_STAGE_SWITCH, () =>
        {
            var go = Parts<PartsSwitchBlock>("stage_switch", Define.Parts.Block);
            // The switch's Block field points at its own object.
            go.GetComponent<PartsSwitchBlock>().Block = go;
            return go;
        });
        Prefab(Define.PATH_PREFAB_REPLACE_CTRL, () =>
        {
            var go = Obj(Define.GO_NAME_REPLACE_CONTROLLER);
            go.AddComponent<PartsReplaceControler>();
            return go;
        });
        Prefab(Define.PATH_PREFAB_DELETE_CTRL, () =>
        {
            var go = Obj(Define.GO_NAME_DELETE_CONTROLLER);
            go.AddComponent<PartsDeleteControler>();
            return go;
        });
        Prefab(Define.PATH_PREFAB_BALL, () =>
        {
            var go = Mesh(Define.GO_NAME_BALL);
            go.AddComponent<Ball>();
            return go;
        });
        // These paths only need a plain mesh named after the path's last segment.
        foreach (var path in new[] { Define.EFT_BALL_FAILED, Define.EFT_GOAL, Define.EFT_GOAL_LOOP, Define.PATH_PREFAB_TUTORIAL_FLOOR, Define.PATH_PREFAB_TUTORIAL_BLOCK, Define.PATH_PREFAB_PARTS_ELEVATOR_UPPER })
        {
            Prefab(path, () => Mesh(Path.GetFileName(path)));
        }
        Prefab(Define.PREFAB_TUTORIAL_NAVI, () =>
        {
            var go = UI("navi");
            go.AddComponent<Image>();
            return go;
        });

        // 置く部品
        for (var kind = Define.Parts.HalfSlope; kind < Define.Parts.Max; kind++)
        {
            // A for loop variable is shared across iterations. Without this copy every builder
            // would see kind at its final value, Max.
            var k = kind;
            var path = PartsBase.PATH_PREFAB[(int)k];
            // Goal is skipped because its prefabs are registered above under their own paths.
            if (k == Define.Parts.Goal) continue;
            Prefab(path, () =>
            {
                // LightBlock is the only kind with its own component type; all other kinds use
                // PartsBase.
                var go = k == Define.Parts.LightBlock ? Parts<PartsLightBlock>(Path.GetFileName(path), k) : Parts<PartsBase>(Path.GetFileName(path), k);
                // Arrow and Dash parts get a "plate" child whose StageMaterial kind is set to
                // match.
                if (k == Define.Parts.Arrow) Mesh("plate", go.transform).AddComponent<StageMaterial>().Type = global::StageMaterial.Kind.Arrow;
                if (k == Define.Parts.Dash) Mesh("plate", go.transform).AddComponent<StageMaterial>().Type = global::StageMaterial.Kind.Conveyor;
                return go;
            });
        }

        // ステージ選択のパネル
        Prefab(Define.PATH_PREFAB_PANEL_STAGE, () =>
        {
            var go = UI("panel_stage", null, true, 200f, 200f);
            go.AddComponent<Image>();
            go.AddComponent<Button>();
            // The stage number text sits under "open", and "clear" and "release" are siblings of
            // "open".
            Txt("num", UI("open", go.transform).transform);
            UI("clear", go.transform).AddComponent<Image>();
            UI("release", go.transform).AddComponent<Button>();
            return go;
        });
        Prefab(Define.PATH_PREFAB_PANEL_STAGE_BONUS, () =>
        {
            var go = UI("panel_stage_bonus", null, true, 200f, 200f);
            // The bonus panel's button and title sit under a "bonus" child instead of the panel
            // itself.
            var bonus = UI("bonus", go.transform);
            bonus.AddComponent<Button>();
            Txt("title", bonus.transform);
            UI("clear", go.transform).AddComponent<Image>();
            UI("release", go.transform).AddComponent<Button>();
            return go;
        });
    }
}
