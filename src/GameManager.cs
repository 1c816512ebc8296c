/*
 * Runs one stage of a grid puzzle. Awake picks the stage number, from the static NextStageNo after
 * a scene reload or from the inspector otherwise, and Reset builds the scene from that StageAsset
 * entry: start hole, stage blocks, tunnels, goal, ball and floor grid. The list of SetData entries
 * keyed by (x, y, h) is the shared occupancy model; AddObject, RemoveObject, GetParts and the
 * other lookups read and write it for placed parts and the ball. Update calls whatever state
 * method _Update holds, and each state swaps in the next, from answer setup through the tutorial
 * checks to idle. Choosing a part builds a placement helper whose callbacks count stock in
 * PartsList. Passing every tunnel opens the goal gate, and stage changes fade out and then reload
 * the game scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Singleton component; other classes reach it through Singleton&lt;GameManager&gt;.Instance, which
/// several members here also use to reach their own instance.
/// </summary>
public class GameManager : Singleton<GameManager> {

    /// <summary>
    /// ステージアセット
    /// </summary>
    public StageAsset StageData;

    /// <summary>
    /// ボーナスステージアセット
    /// </summary>
    public StageAsset BonusStageData;

    /// <summary>
    /// ステージ番号
    /// </summary>
    public int StageNo;

    /// <summary>
    /// ステージ移動
    /// </summary>
    [ButtonAttribute("Jump", "移動")]
    public int JumpButton;

    /// <summary>
    /// クリアデータ
    /// </summary>
    public ClearAsset ClearData;

    /// <summary>
    /// ヒントダイアログ
    /// </summary>
    public Hint Hint;

    /// <summary>
    /// クリアダイアログ
    /// </summary>
    public Clear ClearObject;

    /// <summary>
    /// 失敗ダイアログ
    /// </summary>
    public Failed FailedObject;

    /// <summary>
    /// ギミック説明
    /// </summary>
    public TutorialGimmick GimmickTutorial;

    /// <summary>
    /// レビューダイアログ
    /// </summary>
    public ReviewDialog Review;

    /// <summary>
    /// ステージ解放ダイアログ
    /// </summary>
    public ReviewDialog ReleaseStagePopup;
    
    /// <summary>
    /// ステージデータ
    /// </summary>
    private StageAsset.StageData _CurrentStage;

    /// <summary>
    /// 配置データリスト
    /// </summary>
    private List<SetData> _Object;

    /// <summary>
    /// 選択中の部品オブジェクト
    /// </summary>
    private GameObject _SelectingObject;

    /// <summary>
    /// ボール
    /// </summary>
    private Ball _Ball;

    /// <summary>
    /// ボール位置
    /// </summary>
    private Vector3 _PosBall;

    /// <summary>
    /// ボール方向
    /// </summary>
    private Define.Direction _DirBall;

    /// <summary>
    /// 部品選択パネル
    /// </summary>
    public GameObject PartsPanelSelect;

    /// <summary>
    /// 部品操作パネル
    /// </summary>
    public PartsPanelOperate PartsPanelOperate;

    /// <summary>
    /// '配置部品'一覧
    /// </summary>
    public List<PartsData> PartsList { get; internal set; }

    /// <summary>
    /// ゴール用
    /// </summary>
    private PartsGoal _GoalComp;
    /// <summary>
    /// Animation on the goal's "gate" child, cached by CreateGoal. SetTunnelPos plays it when the
    /// last tunnel is passed. It is only reassigned when the new goal has a gate child.
    /// </summary>
    private Animation _GoalAnimation;

    /// <summary>
    /// トンネル用データ
    /// </summary>
    private TunnelData[] _Tunnel;

    /// <summary>
    /// ゲーム開始
    /// </summary>
    private bool _IsStart;

    /// <summary>
    /// 床情報
    /// </summary>
    public Define.Floor[,] Floor { get; private set; }

    /// <summary>
    /// お試しギミックボタン有効判定
    /// </summary>
    public bool IsGUI { get; set; }

    /// <summary>
    /// ステージカラー
    /// </summary>
    public Define.StageColor StageColor { get; private set; }

    /// <summary>
    /// 部品移動/削除ボタン
    /// </summary>
    private PartsReplaceControler _Replace;

    /// <summary>
    /// 配置状況に変化があったか
    /// </summary>
    public bool IsChangedObject { get; set; }

    /// <summary>
    /// カメラ移動中
    /// </summary>
    public bool IsMoveCamera { get; set; }

    /// <summary>
    /// ボーナスステージ判定
    /// </summary>
    public bool IsBonusStage { get; set; }

    /// <summary>
    /// 実行中の更新処理
    /// </summary>
    private System.Action _Update;

    /// <summary>
    /// クリアログ送信済み
    /// </summary>
    private bool _IsClearAnalytics = false;

    /// <summary>
    /// Runs before Start and the first Update, so the stage number is resolved and the whole scene
    /// is built before any state method runs.
    /// </summary>
    void Awake()
    {
        // Caps Unity's per-frame delta time at 0.04 seconds, so a long frame feeds at most 0.04 s
        // into time-based motion and physics steps.
        Time.maximumDeltaTime = 0.04f;

        // NextStageNo is static and so survives the scene reload done by NextStage, PrevStage and
        // Jump; -1 means no stage was requested, and the StageNo set in the inspector is kept.
        if (NextStageNo != -1)
        {
            StageNo = NextStageNo;
        }

        // Stage numbers from BONUS_STAGE_INDEX upward address BonusStageData; Reset makes the same
        // split when it picks _CurrentStage.
        IsBonusStage = false;
        if (StageNo >= Define.BONUS_STAGE_INDEX)
        {
            IsBonusStage = true;
        }

        // Cycles the colour by stage number. With StageColor.Max equal to N, stage 1 gets colour
        // 0, stage N gets colour N - 1 and stage N + 1 wraps back to colour 0.
        StageColor = (Define.StageColor)((StageNo - 1) % (int)Define.StageColor.Max);

        // Builds the full stage. Reset also runs again from UpdateWaitAnswer once the hint answer
        // exists and from OnReset.
        Reset();
    }

    /// <summary>
    /// 選択中のパーツ番号
    /// </summary>
    private int _IndexPartsList = -1;

    /// <summary>
    /// ゴール開放状態
    /// </summary>
    private bool _OpenedGoal = true;

    /// <summary>
    /// Starts the state chain. Unity calls Start before the first Update, so _Update is set before
    /// Update first invokes it.
    /// </summary>
    void Start()
    {
        _Update = UpdateCreateAnswer;
    }

    /// <summary>
    /// 系統
    /// </summary>
    void Update()
    {
        // Each state method either keeps itself or assigns another state, so one state runs per
        // frame and a state change takes effect on the next frame.
        _Update();
    }

    /// <summary>
    /// 系統
    /// </summary>
    void LateUpdate()
    {
        // Cleared at the end of every frame, so IsChangedObject reads true only in the frame where
        // AddObject or RemoveObject ran, letting pollers react once per change.
        IsChangedObject = false;
    }

    public void OnDestroy()
    {
        Destroy();
    }

    /// <summary>
    /// GUIメイン
    /// </summary>
    public void OnGUI()
    {
    }

    // 各情報を初期化してインスタンスを作る
    public void Reset()
    {
        // Removes any half-built placement helper left from the previous round before the stage is
        // rebuilt; DestroyObject ignores null.
        DestroyObject(_SelectingObject);
        _SelectingObject = null;
        _IndexPartsList = -1;

        // 配置部品リストの初期化
        _IndexPartsList = -1;
        // Only the reference is dropped here; CreateStage finds the old ball GameObject by name
        // and destroys it.
        _Ball = null;

        // ステージごとの設定を拾う
        if (StageNo >= Define.BONUS_STAGE_INDEX)
        {
            // Bonus stages are indexed from zero past BONUS_STAGE_INDEX. For example, StageNo =
            // BONUS_STAGE_INDEX + 2 selects the third entry of BonusStageData.Stage.
            _CurrentStage = BonusStageData.Stage[StageNo - Define.BONUS_STAGE_INDEX];
        }
        else
        {
            // Regular stages index StageData.Stage by StageNo itself, with no offset.
            _CurrentStage = StageData.Stage[StageNo];
        }

        //======================================

        // 部品ウィンドウが開いている場合は閉じる
        if (PartsPanelOperate.gameObject.activeSelf)
        {
            // Closes an open operate panel through its cancel path before the parts it may be
            // editing are rebuilt.
            PartsPanelOperate.OnCancel();
        }

        // Nulling _GoalComp makes CreateGoal take its first-build branch, which registers the goal
        // dummies in the new _Object list.
        _GoalComp = null;

        // SetObject must come before CreateStage: the stage blocks, switch dummies and goal
        // dummies that CreateStage registers go into the new list it creates.
        SetObject();
        CreateStage();
        // CreateTunnel skips tunnels already built, so their passed flags and look are reset here.
        ResetTunnel();
        // Rebuilds the Floor grid from the stage data and destroys floor tiles marked None. It
        // runs after CreateStage, which has already removed the tiles under switch blocks and the
        // goal.
        SetFloor();

        // Pushes a HistoryManager entry once the fresh layout exists.
        Singleton<HistoryManager>.Instance.Push();

        // Clearing _IsStart re-enables StartBall and the menu buttons, which IsEnableButton gates
        // on it.
        _IsStart = false;
    }

    /// <summary>
    /// Idle state. It is the end of the chain once setup, the fade-in and any tutorials have been
    /// handed off.
    /// </summary>
    private void UpdateWait()
    {
    }

    /// <summary>
    /// First state; it runs for a single frame. It logs the play start and the game screen, then
    /// chooses the next state by whether a Hint dialog is assigned and whether the stage is a bonus
    /// stage.
    /// </summary>
    private void UpdateCreateAnswer()
    {
        //======================================
        // 解析ログ ゲーム画面に遷移

        // イベント送信(プレイ開始)
        Analytics.Instance.SendEvent(
            "Play",
            "play",
            Define.StageName(StageNo));

        Analytics.Instance.SendScreen("Game");

        //======================================

        if (Hint == null)
        {
            // With no Hint dialog there is no answer to wait for, so UpdateWaitAnswer fades in on
            // the next frame.
            _Update = UpdateWaitAnswer;
        }
        else
        {
            // ヒント用 画面を真っ黒にしてから答え設定
            if (FadeManager.Instance.GetFade() != FadeManager.Fade.FadeOut)
            {
                // Blacks out at once (duration 0) unless the screen is already faded out, so the
                // stage stays hidden until a later BlackIn.
                FadeManager.Instance.BlackOut(0f, null);
            }

            // Bonus stages skip the hint answer: they fade in, run the tutorial and go straight to
            // idle. They never reach UpdateCheckTutorial, so gimmick tutorials are not checked for
            // them.
            if (IsBonusStage)
            {
                // BGM再生
                SoundManager.Instance.PlayBgm(0.5f);

                // The tutorial run and the header ad wait until the 0.5 s fade-in has finished.
                FadeManager.Instance.BlackIn(0.5f, () =>
                {
                    TutorialManager.Instance.Run();
                    Advertising.ShowAdGenHeader();
                });
                _Update = UpdateWait;
            }
            else
            {
                // Clear data is loaded before Hint.OnStart; UpdateWaitAnswer then polls
                // Hint.AnswerTex each frame until it is set.
                ClearData.Load();
                this.Hint.OnStart();
                _Update = UpdateWaitAnswer;
            }
        }
    }

    /// <summary>
    /// Waiting state. Without a Hint it fades in at once. With one, it polls each frame until
    /// AnswerTex is set, then resets the stage, fades in and moves to the tutorial check.
    /// </summary>
    private void UpdateWaitAnswer()
    {
        if (Hint == null)
        {
            // BGM再生
            SoundManager.Instance.PlayBgm(0.5f);

            FadeManager.Instance.BlackIn(0.5f, () =>
            {
                TutorialManager.Instance.Run();
                Advertising.ShowAdGenHeader();
            });
            // The no-hint path goes straight to the gimmick tutorial check.
            _Update = UpdateCheckTutorial;
        }
        else
        {
            // ヒントに答えが設定されたら、準備完了の黒背景を解除してゲームを開始する
            if (Hint.AnswerTex != null)
            {
                // The stage is rebuilt once more after the answer exists and before the fade-in
                // reveals it, so play starts from a fresh layout.
                Reset();

                SoundManager.Instance.PlayBgm(0.5f);

                FadeManager.Instance.BlackIn(0.5f, () =>
                {
                    TutorialManager.Instance.Run();
                    Advertising.ShowAdGenHeader();
                });
                // From here on the state changes only through UpdateCheckTutorial.
                _Update = UpdateCheckTutorial;
            }
        }
    }

    /// <summary>
    /// Runs for one frame. It defaults to idle, and if StageNo appears in GIMMICK_TUTORIAL_STAGE_NO
    /// with that tutorial not yet seen, it opens the tutorial, marks it seen and waits for it to
    /// close.
    /// </summary>
    private void UpdateCheckTutorial()
    {
        // お試しギミックが追加された場合には
        // 追加でチュートリアルを始める必要がある
        _Update = UpdateWait;

        // Index i into GIMMICK_TUTORIAL_STAGE_NO also indexes Config.IsGimmickTutorial and is
        // passed to GimmickTutorial.OnOpen, so the two arrays must line up entry for entry.
        for (int i = 0; i < Define.GIMMICK_TUTORIAL_STAGE_NO.Length; ++i)
        {
            if (Define.GIMMICK_TUTORIAL_STAGE_NO[i] == StageNo)
            {
                if (Singleton<SaveManager>.Instance.Config.IsGimmickTutorial[i] == false)
                {
                    GimmickTutorial.OnOpen(i);
                    _Update = UpdateWaitGimmickTutorial;

                    // The seen flag is set in the in-memory config only; no Save call follows
                    // here.
                    Singleton<SaveManager>.Instance.Config.IsGimmickTutorial[i] = true;
                }

                // Only the first entry matching this stage is considered; a tutorial already seen
                // also ends the search.
                break;
            }
        }
    }

    private void UpdateWaitGimmickTutorial()
    {
        // The gimmick tutorial counts as closed as soon as its GameObject is inactive.
        if (GimmickTutorial.gameObject.activeSelf == false)
        {
            _Update = UpdateWait;
        }
    }

    // ステージ作成
    private void CreateStage()
    {
        StageAsset.StageData setting_data = _CurrentStage;

        // 配置部品リストの初期化
        PartsList = new List<PartsData>();
        // PartsList gets new PartsData objects that copy only num and parts, so placing and
        // erasing change these copies and the counts in the stage asset stay untouched.
        foreach (var parts in _CurrentStage.Parts)
        {
            PartsData val = new PartsData();
            val.num = parts.num;
            val.parts = parts.parts;

            PartsList.Add(val);
        }

        //======================================
        // すでに作ってある情報を削除

        // ボール
        GameObject erase_ball = GameObject.Find(Define.GO_NAME_BALL);
        // Leftovers from an earlier build are found by name and removed. DestroyObject renames
        // them first, so the Find calls later in this same rebuild no longer match them.
        DestroyObject(erase_ball);

        GameObject erase_left = GameObject.Find(Define.GO_PATH_START_LEFT);
        DestroyObject(erase_left);
        GameObject erase_right = GameObject.Find(Define.GO_PATH_START_RIGHT);
        DestroyObject(erase_right);

        GameObject erase_goal = GameObject.Find(Define.GO_PATH_GOAL);
        DestroyObject(erase_goal);

        GameObject erase_dummy = GameObject.Find(Define.GO_NAME_PARTS_DUMMY);
        DestroyObject(erase_dummy);

        GameObject erase_fixed = GameObject.Find(Define.GO_NAME_PARTS_FIXED);
        DestroyObject(erase_fixed);

        //======================================

        // スタートと壁

        GameObject start_prefab = (GameObject)Resources.Load(Define.PATH_PREFAB_START);
        // Height steps are half a unit each, so the start sits at Start.y * 0.5; for example,
        // Start.y = 3 gives 1.5. The position becomes a local offset once it is parented below.
        GameObject start = GameObject.Instantiate(
            start_prefab,
            new Vector3(setting_data.Start.x, setting_data.Start.y * 0.5f, -0.1f),
            Quaternion.identity) as GameObject;
        start.name = Define.GO_NAME_START;

        var start_ctrl = start.GetComponent<StartController>();
        if (start_ctrl != null)
        {
            start_ctrl.Height = setting_data.Start.y;
        }

        // A left start sits in the left wall. The wall pieces covering its height are removed to
        // open the hole the ball comes through.
        if (setting_data.Start.left)
        {
            // 左
            string path_wall;

            // Height y maps to wall piece y / 2, and an odd y also removes the piece above. For
            // example, y = 3 removes pieces 1 and 2, while y = 4 removes only piece 2.
            path_wall = string.Format(Define.GO_PATH_WALL_LEFT, setting_data.Start.x, setting_data.Start.y / 2);
            GameObject wall = GameObject.Find(path_wall);
            if (wall != null)
            {
                DestroyObject(wall);
            }

            // 奇数
            if (setting_data.Start.y % 2 == 1)
            {
                path_wall = string.Format(Define.GO_PATH_WALL_LEFT, setting_data.Start.x, setting_data.Start.y / 2 + 1);
                wall = GameObject.Find(path_wall);
                if (wall != null)
                {
                    DestroyObject(wall);
                }
            }

            wall = GameObject.Find(Define.GO_PATH_ROOT_WALL_LEFT);

            // worldPositionStays false keeps the Instantiate position as a local offset from the
            // left wall root.
            start.transform.SetParent(wall.transform, false);

            // The ball starts half a unit into column Start.x, at the start height and a quarter
            // unit in front of the wall root. It heads Down into the board.
            _PosBall = wall.transform.position +
                       new Vector3(setting_data.Start.x + 0.5f,
                                   setting_data.Start.y * 0.5f,
                                   0.25f);
            _DirBall = Define.Direction.Down;
        }
        else
        {
            // 右
            string path_wall;

            path_wall = string.Format(Define.GO_PATH_WALL_RIGHT, setting_data.Start.x, setting_data.Start.y / 2);
            GameObject wall = GameObject.Find(path_wall);
            if (wall != null)
            {
                DestroyObject(wall);
            }

            // 奇数
            if (setting_data.Start.y % 2 == 1)
            {
                path_wall = string.Format(Define.GO_PATH_WALL_RIGHT, setting_data.Start.x, setting_data.Start.y / 2 + 1);
                wall = GameObject.Find(path_wall);
                if (wall != null)
                {
                    DestroyObject(wall);
                }
            }

            wall = GameObject.Find(Define.GO_PATH_ROOT_WALL_RIGHT);

            start.transform.SetParent(wall.transform, false);

            // On the right wall the column axis is z and runs backwards. For example, Start.x = 2
            // puts the ball at z offset -2.5 from the wall root, heading Left.
            _PosBall = wall.transform.position +
                       new Vector3(0.25f,
                                   setting_data.Start.y * 0.5f,
                                   -setting_data.Start.x - 0.5f);
            _DirBall = Define.Direction.Left;
        }

        // ステージ情報の配置
        if (setting_data.StageParts != null && setting_data.StageParts.Length > 0)
        {
            // Stage blocks are registered before the goal, so they are already in _Object when
            // CreateGoal adds its own entries.
            CreateStageObject();
        }

        // トンネルの作成
        if (setting_data.Tunnel != null && setting_data.Tunnel.Length > 0)
        {
            // Tunnels are built before CreateGoal, which reads the stage's Tunnel count to decide
            // whether the goal gate starts closed.
            CreateTunnel();
        }

        // ゴールの作成
        CreateGoal();

        // ボールの作成
        CreateBall();

        //======================================
        // 親を作成

        // 配置パーツダミー
        new GameObject(Define.GO_NAME_PARTS_DUMMY);

        // 配置パーツ
        GameObject fixed_parts = new GameObject(Define.GO_NAME_PARTS_FIXED);

        // 部品の移動/削除
        GameObject replace = (GameObject)Resources.Load(Define.PATH_PREFAB_REPLACE_CTRL);
        // The move/delete controller is parented under the fixed-parts root. _Replace caches its
        // component for EnableReplace and OnDelete.
        GameObject replace_ctrl = GameObject.Instantiate(replace,
            Vector3.zero,
            Quaternion.identity) as GameObject;
        replace_ctrl.name = Define.GO_NAME_REPLACE_CONTROLLER;

        _Replace = replace_ctrl.GetComponent<PartsReplaceControler>();
        _Replace.transform.parent = fixed_parts.transform;
    }

    /// <summary>
    /// 床情報を作成
    /// </summary>
    private void SetFloor()
    {
        // Floor is indexed [x, y] with x below FLOOR_X and y below FLOOR_Y; IsFloor reports any
        // cell outside that range as having no floor.
        Floor = new Define.Floor[Define.FLOOR_X, Define.FLOOR_Y];

        StageAsset.StageData setting_data = _CurrentStage;
        // The default mode starts with every cell floored and removes the listed cells. Insert
        // mode starts empty and adds floor only at the listed cells.
        if (setting_data.FloorSetMode != StageAsset.FloorSetMode.Insert)
        {
            //======================================
            // 全位置に床を設定
            for (int y = 0; y < Define.FLOOR_Y; ++y)
            {
                for (int x = 0; x < Define.FLOOR_X; ++x)
                {
                    Floor[x, y] = Define.Floor.Normal;
                }
            }

            //======================================
            // 床がない位置を設定
            foreach (var stage_floor in setting_data.Floor)
            {
                // Each listed cell must lie inside the grid.
                Floor[stage_floor.x, stage_floor.y] = Define.Floor.None;
            }
        }
        else
        {
            //======================================
            // 全位置を床なしに設定
            for (int y = 0; y < Define.FLOOR_Y; ++y)
            {
                for (int x = 0; x < Define.FLOOR_X; ++x)
                {
                    Floor[x, y] = Define.Floor.None;
                }
            }

            //======================================
            // 床がある位置を設定
            foreach (var stage_floor in setting_data.Floor)
            {
                Floor[stage_floor.x, stage_floor.y] = Define.Floor.Normal;
            }
        }

        // ゴール位置は床を表示しない
        if (setting_data.Goal.h <= 0)
        {
            // A goal at height 0 or below takes over its cell as Floor.Goal. That is not None, so
            // IsFloor still reports floor there and the loop below leaves the cell alone.
            Floor[setting_data.Goal.x, setting_data.Goal.y] = Define.Floor.Goal;
        }

        // 床がない箇所は床を削除
        for (int y = 0; y < Define.FLOOR_Y; ++y)
        {
            for (int x = 0; x < Define.FLOOR_X; ++x)
            {
                if (Floor[x, y] == Define.Floor.None)
                {
                    // Tiles are found by the scene path that GO_PATH_FLOOR builds from x and y.
                    string path_erase = string.Format(Define.GO_PATH_FLOOR, x, y);
                    GameObject erase_floor = GameObject.Find(path_erase);
                    if (erase_floor != null)
                    {
                        DestroyObject(erase_floor);
                    }
                }
            }
        }
    }

    /// <summary>
    /// ボール作成
    /// </summary>
    private void CreateBall()
    {
        StageAsset.StageData setting_data = _CurrentStage;

        // Uses _PosBall and _DirBall as CreateStage left them. RestartBall calls this again later
        // and relies on those values still holding the stage start.
        GameObject ball_prefab = (GameObject)Resources.Load(Define.PATH_PREFAB_BALL);
        GameObject obj = GameObject.Instantiate(ball_prefab, _PosBall,
            Quaternion.identity) as GameObject;
        obj.name = Define.GO_NAME_BALL;

        _Ball = obj.GetComponent<Ball>();
        _Ball.Dir = _DirBall;

        // The ball's grid coordinates lie just outside the board: a left start uses row y =
        // FLOOR_Y, and a right start uses column x = FLOOR_X.
        if (setting_data.Start.left)
        {
            _Ball.X = setting_data.Start.x;
            _Ball.Y = Define.FLOOR_Y;
            _Ball.H = setting_data.Start.y;
        }
        else
        {
            _Ball.X = Define.FLOOR_X;
            // Right-wall columns count backwards along y. Start.x = 0 maps to y = FLOOR_Y - 1, and
            // Start.x = 2 maps to y = FLOOR_Y - 3. IsTunnel uses the same mapping.
            _Ball.Y = Define.FLOOR_Y - setting_data.Start.x - 1;
            _Ball.H = setting_data.Start.y;
        }
    }

    /// <summary>
    /// ゴール作成
    /// </summary>
    private void CreateGoal()
    {
        StageAsset.StageData setting_data = _CurrentStage;

        // True only on the first build after Reset nulled _GoalComp. RestartBall calls CreateGoal
        // with _GoalComp still set, which takes the re-registration branch below.
        bool add_completed = _GoalComp == null;

        // ゴールを削除
        GameObject erase = GameObject.Find(Define.GO_PATH_GOAL);
        DestroyObject(erase);

        // The goal sits at column Goal.x, at height Goal.h * 0.5 and at row Goal.y on the z axis.
        Vector3 goal_pos = new Vector3(
            setting_data.Goal.x,
            setting_data.Goal.h * 0.5f,
            setting_data.Goal.y);

        GameObject goal_prefab = null;

        // A switch goal uses its own prefab, which also carries a PartsSwitchBlock that is
        // registered below.
        if (setting_data.Goal.IsSwitch)
        {
            goal_prefab = (GameObject)Resources.Load(Define.PATH_PREFAB_STAGE_SWITCH_GOAL);
        }
        else
        {
            goal_prefab = (GameObject)Resources.Load(Define.PATH_PREFAB_GOAL);
        }

        GameObject floor = GameObject.Find(Define.GO_PATH_ROOT_FLOOR);
        
        // ゴールと同じ場所の床を削除する
        string path_floor = string.Format(Define.GO_PATH_FLOOR, setting_data.Goal.x, setting_data.Goal.y);
        // The floor tile under the goal is removed whatever the goal height, so the goal never
        // shows a tile beneath it.
        GameObject floor_goal = GameObject.Find(path_floor);
        if (floor_goal != null)
        {
            DestroyObject(floor_goal);
        }

        // The goal is parented to the floor root with its position kept as a local offset, like
        // the start on the wall.
        GameObject goal = GameObject.Instantiate(goal_prefab,
            goal_pos,
            Quaternion.identity) as GameObject;
        goal.name = "goal";

        goal.transform.SetParent(floor.transform, false);

        // 取得しておく
        _GoalComp = goal.GetComponent<PartsGoal>();
        // The goal's grid cell is recorded on its component. This SetData is not passed to
        // AddObject here; GetGoal finds the goal from the stage's goal coordinates.
        _GoalComp.Set(setting_data.Goal.x, setting_data.Goal.y, setting_data.Goal.h);
        _GoalComp.SetData.Parts = Define.Parts.Goal;

        // ゴールを追加
        if (add_completed)
        {
            // A switch goal also enters its switch block into _Object, so the grid sees a part at
            // the goal cell.
            if (setting_data.Goal.IsSwitch)
            {
                PartsSwitchBlock switch_block = goal.GetComponent<PartsSwitchBlock>();
                switch_block.Set(setting_data.Goal.x, setting_data.Goal.y, setting_data.Goal.h);
                switch_block.SetData.IsStageObject = true;
                AddObject(switch_block.SetData);
            }

            // ゴールのダミー親の作成
            GameObject goal_parent = GameObject.Find(Define.GO_NAME_STAGE + "/" + Define.GO_NAME_GOAL_DUMMY);
            // The dummy parent from any earlier build is removed first, so goal dummies are not
            // duplicated in the scene.
            DestroyObject(goal_parent);
            GameObject stage_objs = GameObject.Find(Define.GO_NAME_STAGE);
            goal_parent = new GameObject();
            goal_parent.name = Define.GO_NAME_GOAL_DUMMY;
            goal_parent.transform.parent = stage_objs.transform;

            // ゴールのダミー作成
            GameObject goal_dummy_prefab = (GameObject)Resources.Load(Define.PATH_PREFAB_GOAL_DUMMY);
            // One invisible dummy per height step below the goal fills heights h - 1 down to 0, so
            // the column under a raised goal counts as occupied. For example, Goal.h = 3 adds
            // dummies at 2, 1 and 0, and Goal.h = 0 adds none.
            for (int i = setting_data.Goal.h - 1; i >= 0; --i)
            {
                GameObject dummy = GameObject.Instantiate(goal_dummy_prefab,
                    new Vector3(goal_pos.x, i * 0.5f, goal_pos.z),
                    Quaternion.identity) as GameObject;
                dummy.transform.parent = goal_parent.transform;

                PartsGoalDummy part = dummy.GetComponent<PartsGoalDummy>();
                part.Set(setting_data.Goal.x, setting_data.Goal.y, i);

                // 指定以外の情報を上書きしておく
                part.SetData.Parts = Define.Parts.Goal;
                // Dummies are flagged as stage objects and dummies, so they can be told apart from
                // the goal and from placed parts.
                part.SetData.IsDummy = true;
                part.SetData.IsStageObject = true;

                // ロジックにゴールダミーを追加しておく
                AddObject(part.SetData);
            }
        }
        else
        {
            // On a rebuild the goal dummies are still in _Object and are left as they are; only a
            // switch goal's entries are replaced.
            if (setting_data.Goal.IsSwitch)
            {
                PartsSwitchBlock switch_block = _GoalComp.GetComponent<PartsSwitchBlock>();
                if (switch_block)
                {
                    // The old goal's entries (the block and its upper level) make way for the new one.
                    RemoveObject(GetParts(setting_data.Goal.x, setting_data.Goal.y, setting_data.Goal.h));
                    RemoveObject(GetParts(setting_data.Goal.x, setting_data.Goal.y, setting_data.Goal.h + 1));
                    // The switch block is re-registered at the goal cell after its old entries
                    // have been removed, so AddObject does not reject it as a duplicate.
                    switch_block.Set(setting_data.Goal.x, setting_data.Goal.y, setting_data.Goal.h);
                    switch_block.SetData.IsStageObject = true;
                    AddObject(switch_block.SetData);
                }
            }
        }

        // ゲート開閉コントローラー
        Transform gate = goal.transform.FindChild("gate");
        // A goal with a gate child starts closed when the stage has tunnels and open otherwise. A
        // goal without a gate leaves _OpenedGoal unchanged.
        if (gate != null)
        {
            _GoalAnimation = gate.GetComponent<Animation>();
            if (setting_data.Tunnel.Length > 0)
            {
                // The gate stays shut until SetTunnelPos has seen every tunnel passed.
                EnableGoal(false);
            }
            else
            {
                EnableGoal(true);
            }
        }
    }

    /// <summary>
    /// トンネル作成
    /// </summary>
    private void CreateTunnel()
    {
        if (_Tunnel != null)
        {
            // ゲーム中に作るとデータを追加してしまうのでガードしておく
            return;
        }

        // Stage data is read only once per Reset cycle here, because the guard above returns while
        // _Tunnel is set.
        StageAsset.StageData setting_data = _CurrentStage;

        // Tunnel id 0 uses the first prefab and every other id uses the second.
        GameObject tunnel0 = (GameObject)Resources.Load(Define.PATH_PREFAB_TUNNEL0);
        GameObject tunnel1 = (GameObject)Resources.Load(Define.PATH_PREFAB_TUNNEL1);

        // 容器にしておく
        _Tunnel = new TunnelData[setting_data.Tunnel.Length];

        // i walks setting_data.Tunnel in order, so _Tunnel[k] always describes
        // setting_data.Tunnel[k].
        int i = 0;

        foreach (var tunnel in setting_data.Tunnel)
        {
            GameObject tunnel_clone;
            // Both prefabs are placed at column tunnel.x and height tunnel.y * 0.5 before being
            // parented to their wall.
            if (tunnel.id == 0)
            {
                tunnel_clone = GameObject.Instantiate(tunnel0,
                    new Vector3(tunnel.x, tunnel.y * 0.5f, 0.0f),
                    Quaternion.identity) as GameObject;
                tunnel_clone.name = Define.GO_NAME_PARTS_TUNNEL0;
            }
            else
            {
                tunnel_clone = GameObject.Instantiate(tunnel1,
                    new Vector3(tunnel.x, tunnel.y * 0.5f, 0.0f),
                    Quaternion.identity) as GameObject;
                tunnel_clone.name = Define.GO_NAME_PARTS_TUNNEL1;
            }

            if (tunnel.left)
            {
                // 左
                string path_wall;

                // Same wall-piece mapping as the start: piece tunnel.y / 2, plus the piece above
                // for odd heights.
                path_wall = string.Format(Define.GO_PATH_WALL_LEFT, tunnel.x, tunnel.y / 2);
                GameObject wall = GameObject.Find(path_wall);
                if (wall != null)
                {
                    DestroyObject(wall);
                }

                // 奇数
                if (tunnel.y % 2 == 1)
                {
                    path_wall = string.Format(Define.GO_PATH_WALL_LEFT, tunnel.x, tunnel.y / 2 + 1);
                    wall = GameObject.Find(path_wall);
                    if (wall != null)
                    {
                        DestroyObject(wall);
                    }
                }

                wall = GameObject.Find(Define.GO_PATH_ROOT_WALL_LEFT);
                // The tunnel is parented to the left wall root, and its position is kept as a
                // local offset.
                tunnel_clone.transform.SetParent(wall.transform, false);
            }
            else
            {
                // 右
                string path_wall;

                path_wall = string.Format(Define.GO_PATH_WALL_RIGHT, tunnel.x, tunnel.y / 2);
                GameObject wall = GameObject.Find(path_wall);
                if (wall != null)
                {
                    DestroyObject(wall);
                }

                // 奇数
                if (tunnel.y % 2 == 1)
                {
                    path_wall = string.Format(Define.GO_PATH_WALL_RIGHT, tunnel.x, tunnel.y / 2 + 1);
                    wall = GameObject.Find(path_wall);
                    if (wall != null)
                    {
                        DestroyObject(wall);
                    }
                }

                wall = GameObject.Find(Define.GO_PATH_ROOT_WALL_RIGHT);
                // The tunnel is parented to the right wall root, and its position is kept as a
                // local offset.
                tunnel_clone.transform.SetParent(wall.transform, false);
            }

            // Each tunnel prefab must have a mesh/plate child with a Renderer; the plate's
            // material is what changes when the tunnel is passed.
            Transform mesh = tunnel_clone.transform.FindChild("mesh");
            Transform plate = mesh.transform.FindChild("plate");
            Renderer plate_rend = plate.GetComponent<Renderer>();

            _Tunnel[i] = new TunnelData();
            // Renderer.material gives this renderer its own material instance, so dimming or
            // brightening one plate does not affect other objects that use the same asset.
            _Tunnel[i].Mat = plate_rend.material;
            _Tunnel[i].BaseColor = plate_rend.material.color;

            // The unpassed look is half the base colour with emission at a tenth. SetTunnelPos
            // raises both to full, and ResetTunnel restores these values.
            plate_rend.material.color = _Tunnel[i].BaseColor * 0.5f;
            plate_rend.material.EnableKeyword("_EMISSION");
            plate_rend.material.SetColor("_EmissionColor", _Tunnel[i].BaseColor * 0.1f);

            // Id links the runtime entry to its pair; SetTunnelPos brightens every entry whose Id
            // matches the tunnel entered.
            _Tunnel[i].Id = tunnel.id;

            ++i;

            var tunnel_ctrl = tunnel_clone.GetComponent<StartController>();
            if (tunnel_ctrl != null)
            {
                // Tunnels reuse the start's controller and get their height the same way.
                tunnel_ctrl.Height = tunnel.y;
            }
        }
    }

    /// <summary>
    /// 部品情報の作成
    /// </summary>
    private void CreateStageObject()
    {
        StageAsset.StageData setting_data = _CurrentStage;

        // Also guards direct calls; CreateStage checks the same condition before calling.
        if (setting_data.StageParts == null ||
            setting_data.StageParts.Length <= 0)
        {
            return;
        }

        // The SET container hangs under the stage root, so it can be found by path on the next
        // build.
        GameObject stage_objs = GameObject.Find(Define.GO_NAME_STAGE);

        // 前に作ったものは削除
        GameObject stage = GameObject.Find(Define.GO_NAME_STAGE + "/" + Define.GO_NAME_SET);
        // Rebuilding drops the previous SET container together with all the stage blocks under it.
        DestroyObject(stage);

        stage = new GameObject();
        stage.name = Define.GO_NAME_SET;
        stage.transform.parent = stage_objs.transform;

        foreach (var stage_data in setting_data.StageParts)
        {
            // xx, yy and hh all negative mark a single cell. Otherwise the entry fills the box
            // from (x, y, h) to (xx, yy, hh), inclusive on every axis.
            if (stage_data.xx < 0 &&
                stage_data.yy < 0 &&
                stage_data.hh < 0)
            {
                CreateStageObjectSub(
                    stage_data.x, stage_data.y, stage_data.h, stage_data.Parts,
                    stage);
            }
            else
            {
                for (int x = stage_data.x; x <= stage_data.xx; ++x)
                {
                    for (int y = stage_data.y; y <= stage_data.yy; ++y)
                    {
                        // Height steps by 2 because each block also takes h + 1 through
                        // AddObject's upper dummy. For example, h = 0 and hh = 4 place blocks at
                        // heights 0, 2 and 4.
                        for (int h = stage_data.h; h <= stage_data.hh; h += 2)
                        {
                            CreateStageObjectSub(
                                x, y, h, stage_data.Parts,
                                stage);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// 部品情報の作成
    /// </summary>
    private void CreateStageObjectSub(
        int x, int y, int h, Define.Parts parts,
        GameObject stage)
    {
        GameObject obj_src = null;
        // parts_center keeps the requested kind, because a Switch is recorded as Block below but
        // still needs its switch-only handling afterwards.
        Define.Parts parts_center = parts;

        // Only Block and Switch load a prefab; other kinds fall through and nothing is created.
        switch (parts)
        {
            case Define.Parts.Block:
                obj_src = (GameObject)Resources.Load(Define.PATH_PREFAB_STAGE_BLOCK);
                break;

            case Define.Parts.Switch:
                obj_src = (GameObject)Resources.Load(Define.PATH_PREFAB_STAGE_SWITCH);
                // Switch blocks are logged in _Object as Block, so the grid, AddObject's upper
                // dummy and GetPartsFromSetObject all treat them as blocks.
                parts = Define.Parts.Block;
                break;

            default:
                break;
        }

        if (obj_src != null)
        {
            GameObject obj = GameObject.Instantiate(obj_src,
                new Vector3(x, h * 0.5f, y),
                Quaternion.identity) as GameObject;

            // The new object is parented under SET whether or not it has a PartsBase component.
            if (obj != null)
            {
                PartsBase comp = obj.GetComponent<PartsBase>();

                if (comp != null)
                {
                    comp.Set(x, y, h);

                    comp.SetData.Parts = parts;
                    comp.SetData.IsStageObject = true;
                    // AddObject also adds the block's upper dummy at h + 1.
                    AddObject(comp.SetData);
                }

                obj.transform.parent = stage.transform;
            }

            // The extra floor and column handling applies only to switch blocks.
            if (parts_center == Define.Parts.Switch)
            {
                // スイッチブロックの真下の床を削除
                string path_floor = string.Format(Define.GO_PATH_FLOOR, x, y);
                GameObject erase_floor = GameObject.Find(path_floor);
                if (erase_floor != null)
                {
                    DestroyObject(erase_floor);
                }

                // h未満に見えない配置を追加しておくことで
                // 下部も設置済みと判定される
                for (int ch = h - 1; ch >= 0; --ch)
                {
                    // Dummies fill every height below the switch block and share its GameObject.
                    // They go straight into _Object, so AddObject's occupancy check and
                    // IsChangedObject are not involved.
                    SetData set_data = new SetData(
                        x, y, ch,
                        parts,
                        Define.Direction.Down);
                    set_data.Object = obj;
                    set_data.IsStageObject = true;
                    set_data.IsDummy = true;

                    _Object.Add(set_data);
                }
            }
        }
    }

    //############################
    /// <summary>
    /// '配置'データリストの初期化
    /// </summary>
    private void SetObject()
    {
        // A new list per Reset drops every earlier entry, stage objects and placed parts alike.
        _Object = new List<SetData>();
    }

    //############################
    // 部品リストで指定された部品の設置操作を作る
    private void CreateCheckPartsObject(PartsData obj)
    {
        // 未所持の部品なら追加しない
        if (obj.num <= 0)
        {
            // A kind with no stock gets no helper, and any earlier helper is kept.
            return;
        }

        GameObject dummy = GameObject.Find(Define.GO_NAME_PARTS_DUMMY);
        // The helper is an empty GameObject under the parts-dummy root; the placement component
        // added below does the work.
        GameObject selecting = new GameObject();

        // 作りかけの部品が存在していたら削除
        DestroyObject(_SelectingObject);
        // Only one helper exists at a time: the previous one is destroyed before this one becomes
        // _SelectingObject.
        _SelectingObject = selecting;

        selecting.transform.parent = dummy.transform;

        // The cases differ only in the component type; all of them reset the direction and wire
        // the same stock callbacks.
        switch (obj.parts)
        {
            case Define.Parts.HalfSlope:
                CheckPartsBase half_slope = selecting.AddComponent<CheckPartsHalfSlope>();
                if (half_slope != null)
                {
                    // The direction resets to Down whenever a kind is picked. OnGetDirection reads
                    // obj.Dir on each call, so later changes to the PartsData direction apply at
                    // once.
                    obj.Dir = Define.Direction.Down;

                    // Stock bookkeeping: placing decrements obj.num and erasing gives it back. For
                    // example, num 2 drops to 1 after one placement and returns to 2 when that
                    // part is erased.
                    half_slope.OnPutObject = () =>
                    {
                        --obj.num;
                    };
                    half_slope.OnEraseObject = () =>
                    {
                        ++obj.num;
                    };
                    half_slope.OnGetDirection = () => obj.Dir;
                }
                break;

            case Define.Parts.HalfBlock:
                CheckPartsBase half_block = selecting.AddComponent<CheckPartsHalfBlock>();
                if (half_block != null)
                {
                    obj.Dir = Define.Direction.Down;

                    half_block.OnPutObject = () =>
                    {
                        --obj.num;
                    };
                    half_block.OnEraseObject = () =>
                    {
                        ++obj.num;
                    };
                    half_block.OnGetDirection = () => obj.Dir;
                }
                break;

            case Define.Parts.Arrow:
                CheckPartsBase arrow = selecting.AddComponent<CheckPartsArrow>();
                if (arrow != null)
                {
                    obj.Dir = Define.Direction.Down;

                    arrow.OnPutObject = () =>
                    {
                        --obj.num;
                    };
                    arrow.OnEraseObject = () =>
                    {
                        ++obj.num;
                    };
                    arrow.OnGetDirection = () => obj.Dir;
                }
                break;

            case Define.Parts.Slope:
                CheckPartsBase slope = selecting.AddComponent<CheckPartsSlope>();
                if (slope != null)
                {
                    obj.Dir = Define.Direction.Down;

                    slope.OnPutObject = () =>
                    {
                        --obj.num;
                    };
                    slope.OnEraseObject = () =>
                    {
                        ++obj.num;
                    };
                    slope.OnGetDirection = () => obj.Dir;
                }
                break;

            case Define.Parts.Block:
                CheckPartsBase block = selecting.AddComponent<CheckPartsBlock>();
                if (block != null)
                {
                    obj.Dir = Define.Direction.Down;

                    block.OnPutObject = () =>
                    {
                        --obj.num;
                    };
                    block.OnEraseObject = () =>
                    {
                        ++obj.num;
                    };
                    block.OnGetDirection = () => obj.Dir;
                }
                break;

            case Define.Parts.Elevator:
                CheckPartsBase elevator = selecting.AddComponent<CheckPartsElevator>();
                if (elevator != null)
                {
                    obj.Dir = Define.Direction.Down;

                    elevator.OnPutObject = () =>
                    {
                        --obj.num;
                    };
                    elevator.OnEraseObject = () =>
                    {
                        ++obj.num;
                    };
                    elevator.OnGetDirection = () => obj.Dir;
                }
                break;

            // Dash parts use the conveyor placement component.
            case Define.Parts.Dash:
                CheckPartsBase conveyor = selecting.AddComponent<CheckPartsConveyor>();
                if (conveyor != null)
                {
                    obj.Dir = Define.Direction.Down;

                    conveyor.OnPutObject = () =>
                    {
                        --obj.num;
                    };
                    conveyor.OnEraseObject = () =>
                    {
                        ++obj.num;
                    };
                    conveyor.OnGetDirection = () => obj.Dir;
                }
                break;

            case Define.Parts.LightBlock:
                CheckPartsBase light_block = selecting.AddComponent<CheckPartsLightBlock>();
                if (light_block != null)
                {
                    obj.Dir = Define.Direction.Down;

                    light_block.OnPutObject = () =>
                    {
                        --obj.num;
                    };
                    light_block.OnEraseObject = () =>
                    {
                        ++obj.num;
                    };
                    light_block.OnGetDirection = () => obj.Dir;
                }
                break;

            case Define.Parts.Bridge:
                CheckPartsBase bridge = selecting.AddComponent<CheckPartsBridge>();
                if (bridge != null)
                {
                    obj.Dir = Define.Direction.Down;

                    bridge.OnPutObject = () =>
                    {
                        --obj.num;
                    };
                    bridge.OnEraseObject = () =>
                    {
                        ++obj.num;
                    };
                    bridge.OnGetDirection = () => obj.Dir;
                }
                break;

            case Define.Parts.Switch:
                CheckPartsBase switcher = selecting.AddComponent<CheckPartsSwitch>();
                if (switcher != null)
                {
                    obj.Dir = Define.Direction.Down;

                    switcher.OnPutObject = () =>
                    {
                        --obj.num;
                    };
                    switcher.OnEraseObject = () =>
                    {
                        ++obj.num;
                    };
                    switcher.OnGetDirection = () => obj.Dir;
                }
                break;

            // Kinds not listed get an empty helper with no placement component.
            default:
                break;
        }

        // The move/delete controller is enabled again once a new placement helper exists.
        EnableReplace = true;
    }
    
    
    /// <summary>
    /// Builds a helper for moving a part that is already placed. The direction and the placement
    /// check come from the caller, and stock is tied to the first PartsList entry of the same kind.
    /// Unlike CreateCheckPartsObject, it neither checks stock nor resets the direction, and
    /// EnableReplace is left as it is.
    /// </summary>
    public void ReplaceCheckPartsObject(PartsBase parts,
                                        System.Func<Define.Direction> onGetDirection,
                                        System.Func<int, int, int, bool> checkEnableSet)
    {
        GameObject dummy = GameObject.Find(Define.GO_NAME_PARTS_DUMMY);
        GameObject selecting = new GameObject();

        // 作りかけの部品が存在していたら削除
        DestroyObject(_SelectingObject);
        _SelectingObject = selecting;

        selecting.transform.parent = dummy.transform;

        switch (parts.GetParts)
        {
            case Define.Parts.HalfSlope:
                CheckPartsBase half_slope = selecting.AddComponent<CheckPartsHalfSlope>();
                if (half_slope != null)
                {
                    // The wrapper asks the caller for the direction on every query, so the moved
                    // part keeps whatever direction the caller reports.
                    half_slope.OnGetDirection = () => { return onGetDirection(); };
                    half_slope.CheckEnableSet = checkEnableSet;

                    // _IndexPartsList is pointed at the matching PartsList entry, so SelectParts
                    // and PartsPanelData report the part being moved.
                    var obj = Singleton<GameManager>.Instance.PartsList.Where(q => q.parts == Define.Parts.HalfSlope).First();
                    if (obj != null)
                    {
                        _IndexPartsList = Singleton<GameManager>.Instance.PartsList.IndexOf(obj);

                        half_slope.OnPutObject = () =>
                        {
                            --obj.num;
                        };
                        half_slope.OnEraseObject = () =>
                        {
                            ++obj.num;
                        };
                    }
                }
                break;

            case Define.Parts.HalfBlock:
                CheckPartsBase half_block = selecting.AddComponent<CheckPartsHalfBlock>();
                if (half_block != null)
                {
                    half_block.OnGetDirection = () => { return onGetDirection(); };
                    half_block.CheckEnableSet = checkEnableSet;

                    var obj = Singleton<GameManager>.Instance.PartsList.Where(q => q.parts == Define.Parts.HalfBlock).First();
                    if (obj != null)
                    {
                        _IndexPartsList = Singleton<GameManager>.Instance.PartsList.IndexOf(obj);

                        half_block.OnPutObject = () =>
                        {
                            --obj.num;
                        };
                        half_block.OnEraseObject = () =>
                        {
                            ++obj.num;
                        };
                    }
                }
                break;

            case Define.Parts.Arrow:
                CheckPartsBase arrow = selecting.AddComponent<CheckPartsArrow>();
                if (arrow != null)
                {
                    arrow.OnGetDirection = () => { return onGetDirection(); };
                    arrow.CheckEnableSet = checkEnableSet;

                    var obj = Singleton<GameManager>.Instance.PartsList.Where(q => q.parts == Define.Parts.Arrow).First();
                    if (obj != null)
                    {
                        _IndexPartsList = Singleton<GameManager>.Instance.PartsList.IndexOf(obj);

                        arrow.OnPutObject = () =>
                        {
                            --obj.num;
                        };
                        arrow.OnEraseObject = () =>
                        {
                            ++obj.num;
                        };
                    }
                }
                break;

            case Define.Parts.Slope:
                CheckPartsBase slope = selecting.AddComponent<CheckPartsSlope>();
                if (slope != null)
                {
                    slope.OnGetDirection = () => { return onGetDirection(); };
                    slope.CheckEnableSet = checkEnableSet;

                    var obj = Singleton<GameManager>.Instance.PartsList.Where(q => q.parts == Define.Parts.Slope).First();
                    if (obj != null)
                    {
                        _IndexPartsList = Singleton<GameManager>.Instance.PartsList.IndexOf(obj);

                        slope.OnPutObject = () =>
                        {
                            --obj.num;
                        };
                        slope.OnEraseObject = () =>
                        {
                            ++obj.num;
                        };
                    }
                }
                break;

            case Define.Parts.Block:
                CheckPartsBase block = selecting.AddComponent<CheckPartsBlock>();
                if (block != null)
                {
                    block.OnGetDirection = () => { return onGetDirection(); };
                    block.CheckEnableSet = checkEnableSet;

                    var obj = Singleton<GameManager>.Instance.PartsList.Where(q => q.parts == Define.Parts.Block).First();
                    if (obj != null)
                    {
                        _IndexPartsList = Singleton<GameManager>.Instance.PartsList.IndexOf(obj);

                        block.OnPutObject = () =>
                        {
                            --obj.num;
                        };
                        block.OnEraseObject = () =>
                        {
                            ++obj.num;
                        };
                    }
                }
                break;

            case Define.Parts.Elevator:
                CheckPartsBase elevator = selecting.AddComponent<CheckPartsElevator>();
                if (elevator != null)
                {
                    elevator.OnGetDirection = () => { return onGetDirection(); };
                    elevator.CheckEnableSet = checkEnableSet;

                    var obj = Singleton<GameManager>.Instance.PartsList.Where(q => q.parts == Define.Parts.Elevator).First();
                    if (obj != null)
                    {
                        _IndexPartsList = Singleton<GameManager>.Instance.PartsList.IndexOf(obj);

                        elevator.OnPutObject = () =>
                        {
                            --obj.num;
                        };
                        elevator.OnEraseObject = () =>
                        {
                            ++obj.num;
                        };
                    }
                }
                break;

            case Define.Parts.Dash:
                CheckPartsBase conveyor = selecting.AddComponent<CheckPartsConveyor>();
                if (conveyor != null)
                {
                    conveyor.OnGetDirection = () => { return onGetDirection(); };
                    conveyor.CheckEnableSet = checkEnableSet;

                    var obj = Singleton<GameManager>.Instance.PartsList.Where(q => q.parts == Define.Parts.Dash).First();
                    if (obj != null)
                    {
                        _IndexPartsList = Singleton<GameManager>.Instance.PartsList.IndexOf(obj);

                        conveyor.OnPutObject = () =>
                        {
                            --obj.num;
                        };
                        conveyor.OnEraseObject = () =>
                        {
                            ++obj.num;
                        };
                    }
                }
                break;

            case Define.Parts.LightBlock:
                CheckPartsBase light_block = selecting.AddComponent<CheckPartsLightBlock>();
                if (light_block != null)
                {
                    light_block.OnGetDirection = () => { return onGetDirection(); };
                    light_block.CheckEnableSet = checkEnableSet;

                    var obj = Singleton<GameManager>.Instance.PartsList.Where(q => q.parts == Define.Parts.LightBlock).First();
                    if (obj != null)
                    {
                        _IndexPartsList = Singleton<GameManager>.Instance.PartsList.IndexOf(obj);

                        light_block.OnPutObject = () =>
                        {
                            --obj.num;
                        };
                        light_block.OnEraseObject = () =>
                        {
                            ++obj.num;
                        };
                    }
                }
                break;

            case Define.Parts.Bridge:
                CheckPartsBase bridge = selecting.AddComponent<CheckPartsBridge>();
                if (bridge != null)
                {
                    bridge.OnGetDirection = () => { return onGetDirection(); };
                    bridge.CheckEnableSet = checkEnableSet;

                    var obj = Singleton<GameManager>.Instance.PartsList.Where(q => q.parts == Define.Parts.Bridge).First();
                    if (obj != null)
                    {
                        _IndexPartsList = Singleton<GameManager>.Instance.PartsList.IndexOf(obj);

                        bridge.OnPutObject = () =>
                        {
                            --obj.num;
                        };
                        bridge.OnEraseObject = () =>
                        {
                            ++obj.num;
                        };
                    }
                }
                break;

            case Define.Parts.Switch:
                CheckPartsBase switcher = selecting.AddComponent<CheckPartsSwitch>();
                if (switcher != null)
                {
                    switcher.OnGetDirection = () => { return onGetDirection(); };
                    switcher.CheckEnableSet = checkEnableSet;

                    var obj = Singleton<GameManager>.Instance.PartsList.Where(q => q.parts == Define.Parts.Switch).First();
                    if (obj != null)
                    {
                        _IndexPartsList = Singleton<GameManager>.Instance.PartsList.IndexOf(obj);

                        switcher.OnPutObject = () =>
                        {
                            --obj.num;
                        };
                        switcher.OnEraseObject = () =>
                        {
                            ++obj.num;
                        };
                    }
                }
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// 配置Setすること
    /// </summary>
    public void AddObject(SetData data)
    {
        // A cell holds at most one entry. Adding to an occupied cell logs an error and drops the
        // data, including any upper dummy it would have added.
        if (IsSetObject(data.x, data.y, data.h))
        {
            Debug.LogError("GameManager.SetObject() 既におかれています");
            return;
        }

        _Object.Add(data);
        // Flags the change for this frame; LateUpdate clears it.
        IsChangedObject = true;

        // 高さ2のパーツは上段にダミーを追加
        switch (data.Parts)
        {
            // Slope, Block and Elevator fill two height steps: the entry at h plus a dummy at h +
            // 1 that shares the GameObject, direction and stage flag. For example, a Block at (2,
            // 3, 0) occupies (2, 3, 0) and (2, 3, 1).
            case Define.Parts.Slope:
            case Define.Parts.Block:
            case Define.Parts.Elevator:
                SetData next_data = new SetData(
                    data.x,
                    data.y,
                    data.h + 1,
                    data.Parts,
                    data.Dir);
                next_data.Object = data.Object;
                next_data.IsStageObject = data.IsStageObject;
                next_data.IsDummy = true;

                // The upper dummy is added without an occupancy check of its own.
                _Object.Add(next_data);
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// 指定した位置に設置しているオブジェクトを削除
    /// </summary>
    public bool RemoveObject(int x, int y, int h)
    {
        // Returns whether an entry was found and removed at this exact cell.
        bool is_remove = false;

        // Only the first entry at the cell is removed and its GameObject destroyed. Entries at
        // other heights that share that GameObject are separate list items and are not touched
        // here.
        var objs = _Object.Where(q => q.x == x && q.y == y && q.h == h);

        if (objs != null &&
            objs.Count() > 0)
        {
            var comp = objs.First();
            // The shared GameObject goes away, but the entry object itself is only taken out of
            // the list.
            DestroyObject(comp.Object);
            comp.Object = null;

            _Object.Remove(comp);

            is_remove = true;
            IsChangedObject = true;
        }

        return is_remove;
    }

    /// <summary>
    /// 指定したパーツオブジェクトを削除
    /// </summary>
    public void RemoveObject(SetData set)
    {
        // Removes the entry only and leaves its GameObject alone. A null argument, as GetParts
        // returns for an empty cell, finds nothing to remove, though IsChangedObject is still set.
        _Object.Remove(set);
        IsChangedObject = true;
    }

    /// <summary>
    /// 指定した位置に設置しているか判定
    /// </summary>
    public bool IsSetObject(int x, int y, int h)
    {
        // Dummy entries count as well, so the cells under switch blocks and raised goals and the
        // top halves of two-high parts all report occupied.
        var objs = _Object.Where(q => q.x == x && q.y == y && q.h == h);

        if (objs != null &&
            objs.Count() > 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// 指定した位置に設置しているパーツを返す
    /// </summary>
    public Define.Parts GetPartsFromSetObject(int x, int y, int h)
    {
        // Returns the kind of the first entry at the cell, or Parts.None when the cell is empty; a
        // switch block reports Block.
        var objs = _Object.Where(q => q.x == x && q.y == y && q.h == h);

        if (objs != null &&
            objs.Count() > 0)
        {
            return objs.First().Parts;
        }

        return Define.Parts.None;
    }

    /// <summary>
    /// 指定した位置に設置しているデータを返す
    /// </summary>
    public SetData GetParts(int x, int y, int h)
    {
        // Returns the first entry at the cell, or null when it is empty; CreateGoal passes this
        // straight to RemoveObject.
        var objs = _Object.Where(q => q.x == x && q.y == y && q.h == h);

        if (objs != null &&
            objs.Count() > 0)
        {
            return objs.First();
        }

        return null;
    }

    /// <summary>
    /// 指定した位置にゴールが置かれているか判定
    /// </summary>
    public PartsGoal GetGoal(int x, int y, int h)
    {
        // Matches the stage's goal cell only while the goal is open, so a closed gate makes the
        // goal cell return null.
        StageAsset.StageData setting_data = _CurrentStage;

        if (setting_data.Goal.x == x &&
            setting_data.Goal.y == y &&
            setting_data.Goal.h == h &&
            _OpenedGoal)
        {
            return _GoalComp;
        }
        else
        {
            // A switch goal is also reported at its switch block's recorded cell, whether or not
            // the gate is open.
            if (setting_data.Goal.IsSwitch)
            {
                PartsSwitchBlock switch_block = _GoalComp.GetComponent<PartsSwitchBlock>();
                if (switch_block != null &&
                    switch_block.SetData != null &&
                    x == switch_block.SetData.x &&
                    y == switch_block.SetData.y &&
                    h == switch_block.SetData.h)
                {
                    return _GoalComp;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// 指定した位置に床があるか判定
    /// </summary>
    public bool IsFloor(int x, int y)
    {
        // Coordinates outside the array raise IndexOutOfRangeException, which is mapped to no
        // floor. For example, IsFloor(-1, 0) and IsFloor(FLOOR_X, 0) are both false.
        try
        {
            // 床がないと判定
            return Floor[x, y] != Define.Floor.None;
        }
        catch (System.IndexOutOfRangeException)
        {
            // 例外で来るのは範囲外なので、ここで来たらfalse
            return false;
        }
    }

    /// <summary>
    /// 指定した位置にトンネルがあるか判定
    /// </summary>
    /// <returns>トンネルのインデックス</returns>
    public int IsTunnel(int x, int y, int h)
    {
        // Tunnels are matched in the ball's off-board coordinates: a left tunnel at (tunnel.x,
        // FLOOR_Y, tunnel.y) and a right one at (FLOOR_X, FLOOR_Y - tunnel.x - 1, tunnel.y). The
        // result is the index into setting_data.Tunnel, or -1 when nothing matches.
        int index = -1;
        int incr = 0;

        StageAsset.StageData setting_data = _CurrentStage;

        foreach (var tunnel in setting_data.Tunnel)
        {
            if (tunnel.left)
            {
                if (tunnel.x == x &&
                    Define.FLOOR_Y == y &&
                    tunnel.y == h)
                {
                    // The first match wins; incr counts entries in stage order.
                    index = incr;
                    break;
                }
            }
            else
            {
                // Same backwards mapping as CreateBall: tunnel.x = 2 matches y = FLOOR_Y - 3.
                if (x == Define.FLOOR_X &&
                   tunnel.x ==  Define.FLOOR_Y - y - 1 &&
                   tunnel.y == h)
                {
                    index = incr;
                    break;
                }
            }

            ++incr;
        }

        return index;
    }

    /// <summary>
    /// 指定したトンネルに合わせてボールを移動させる
    /// </summary>
    public void SetTunnelPos(int index, Ball ball)
    {
        // Moves the ball to the other tunnel with the same id. The exit is the first entry whose
        // id matches and which is not the entry tunnel itself.
        StageAsset.StageData setting_data = _CurrentStage;

        StageAsset.TunnelData start = setting_data.Tunnel[index];
        foreach (var tunnel in setting_data.Tunnel)
        {
            // start != tunnel excludes the entry tunnel, so an id that appears only once finds no
            // exit and the ball stays where it is.
            if (start.id == tunnel.id &&
                start != tunnel)
            {
                if (tunnel.left)
                {
                    ball.X = tunnel.x;
                    ball.Y = Define.FLOOR_Y;
                    // H and NextH are both set to the exit height so the ball's current and next
                    // height agree at the exit.
                    ball.H = ball.NextH = tunnel.y;
                    // World position is half a unit into the column and one unit beyond the board
                    // edge (z = FLOOR_Y + 1), heading Down into the board.
                    ball.transform.position = new Vector3(
                        tunnel.x + 0.5f,
                        tunnel.y * 0.5f,
                        Define.FLOOR_Y + 1.0f);
                    ball.Dir = Define.Direction.Down;
                }
                else
                {
                    ball.X = Define.FLOOR_X;
                    ball.Y = Define.FLOOR_Y - tunnel.x - 1;
                    ball.H = ball.NextH = tunnel.y;
                    // The right-side exit sits one unit beyond FLOOR_X on x, half a unit into row
                    // ball.Y on z, heading Left.
                    ball.transform.position = new Vector3(
                        Define.FLOOR_X + 1.0f,
                        tunnel.y * 0.5f,
                        ball.Y + 0.5f);
                    ball.Dir = Define.Direction.Left;
                }

                // トンネルに入ったらフラグを立てて、演出を強める
                foreach (var tt in _Tunnel)
                {
                    // Both ends of a pair share the id, so both plates brighten to full colour and
                    // emission on the first pass; later passes change nothing.
                    if (tt.Id == start.id)
                    {
                        if (tt.Flag == false)
                        {
                            tt.Flag = true;

                            tt.Mat.color = tt.BaseColor;
                            tt.Mat.SetColor("_EmissionColor", tt.BaseColor);
                        }
                    }
                }

                // Only the first exit found is used.
                break;
            }
        }

        // トンネルを通過済みか判定
        if(_OpenedGoal == false)
        {
            // The goal opens once every entry in _Tunnel has its Flag set. For example, with two
            // pairs, passing through only one pair leaves the other unset and the gate stays shut.
            bool not_passed = false;

            foreach( var tt in _Tunnel)
            {
                if (tt.Flag == false)
                {
                    not_passed = true;
                    break;
                }
            }

            if (not_passed == false)
            {
                // Opens the goal by playing the gate animation; EnableGoal instead hides the gate
                // object outright.
                _GoalAnimation.Play();
                _OpenedGoal = true;

                CreateGoalLoopEffect();
            }
        }
    }

    /// <summary>
    /// 指定したトンネルの位置を返す
    /// </summary>
    public void GetTunnelPos(int index, out int x, out int y, out int h, out bool left)
    {
        // Same exit search as SetTunnelPos, without moving anything. When no exit exists, x, y and
        // h stay 0 and left stays false.
        StageAsset.StageData setting_data = _CurrentStage;

        StageAsset.TunnelData start = setting_data.Tunnel[index];
        x = y = h = 0;
        left = false;
        foreach (var tunnel in setting_data.Tunnel)
        {
            if (start.id == tunnel.id &&
                start != tunnel)
            {
                if (tunnel.left)
                {
                    x = tunnel.x;
                    y = Define.FLOOR_Y;
                    h = tunnel.y;

                    left = true;
                }
                else
                {
                    x = Define.FLOOR_X;
                    y = Define.FLOOR_Y - tunnel.x - 1;
                    h = tunnel.y;

                    left = false;
                }
                break;
            }
        }
    }

    /// <summary>
    /// Open adds the loop effect and hides the gate object; closed shows it. _OpenedGoal follows
    /// the flag, and GetGoal and SetTunnelPos both read it.
    /// </summary>
    private void EnableGoal(bool flag)
    {
        if (flag)
        {
            CreateGoalLoopEffect();
        }

        _OpenedGoal = flag;

        // Gate On/Off
        Transform gate = _GoalComp.transform.FindChild("gate");
        gate.gameObject.SetActive(!flag);
    }

    /// <summary>
    /// トンネルのステージ用データリセット
    /// </summary>
    private void ResetTunnel()
    {
        // Stages without tunnels never fill _Tunnel, so there is nothing to reset.
        if (_Tunnel == null)
        {
            return;
        }

        foreach (var t in _Tunnel)
        {
            t.Flag = false;
            // Restores the unpassed look that CreateTunnel set: half colour and a tenth of
            // emission.
            t.Mat.color = t.BaseColor * 0.5f;
            t.Mat.SetColor("_EmissionColor", t.BaseColor * 0.1f);
        }
    }

    /// <summary>
    /// Scans every column from height -STAGE_H up to STAGE_H - 1. In each column only the first
    /// stage Block found is handled: Restart is called if it has a PartsSwitchBlock, then the
    /// column scan stops.
    /// </summary>
    private void ResetSwitchBlock()
    {
        for (int x = 0; x < Define.FLOOR_X; ++x)
        {
            for (int y = 0; y < Define.FLOOR_Y; ++y)
            {
                for (int h = -Define.STAGE_H; h < Define.STAGE_H; ++h)
                {
                    // Dummy entries below a switch block share its GameObject, so the first one
                    // found already reaches the block's component.
                    GameManager.SetData data = Singleton<GameManager>.Instance.GetParts(x, y, h);
                    if (data == null) continue;

                    if (data.Parts == Define.Parts.Block &&
                        data.IsStageObject)
                    {
                        PartsSwitchBlock block = data.Object.GetComponent<PartsSwitchBlock>();
                        if (block != null)
                        {
                            block.Restart();
                        }
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// ボール開始合図
    /// </summary>
    public void StartBall()
    {
        // Ignored while a run is in progress, so a second press does not launch the ball again.
        if (_IsStart)
        {
            return;
        }

        //======================================

        if (PartsPanelOperate.gameObject.activeSelf)
        {
            // 部品ウィンドウのCancelハンドラが回ると
            // 部品が消えてしまうため、Decideハンドラを呼ぶ
            PartsPanelOperate.OnDecide();
        }

        //======================================

        if (_Ball != null)
        {
            // _IsStart is set only when a ball exists. It blocks StartBall and the buttons gated
            // by IsEnableButton until RestartBall or Reset clears it.
            _IsStart = true;
            _Ball.StartBall();
        }
    }

    /// <summary>
    /// 削除操作開始
    /// </summary>
    private void Erase()
    {
        // Delete mode needs the fixed-parts root; without it nothing happens.
        GameObject fixed_parts = GameObject.Find(Define.GO_NAME_PARTS_FIXED);
        if (fixed_parts != null)
        {
            // The move/replace controller is switched off while the delete controller is active;
            // OnDelete switches it back on when delete mode ends.
            EnableReplace = false;

            GameObject delete = (GameObject)Resources.Load(Define.PATH_PREFAB_DELETE_CTRL);
            // The delete controller becomes _SelectingObject, and OnDelete compares that against
            // the object found at GO_PATH_DELETE_CTRL to toggle the mode.
            _SelectingObject = GameObject.Instantiate(delete,
                Vector3.zero,
                Quaternion.identity) as GameObject;
            _SelectingObject.name = Define.GO_NAME_DELETE_CONTROLLER;
            _SelectingObject.transform.parent = fixed_parts.transform;
        }
    }

    //##############################################
    // ボールを作り直し、配置パーツ・ゴール・トンネルを初期状態に戻す
    public void RestartBall()
    {
        // ボール再作成(全情報リセット)
        DestroyObject(_Ball.gameObject);
        // The ball is rebuilt from _PosBall and _DirBall, which CreateStage set, so it returns to
        // the stage start.
        CreateBall();

        GameObject fixed_parts = GameObject.Find(Define.GO_NAME_PARTS_FIXED);
        // Each child of the fixed-parts root that has a PartsBase gets Reset and then Restart;
        // children without one are skipped.
        for (int i = 0; i < fixed_parts.transform.childCount; ++i)
        {
            GameObject child = fixed_parts.transform.GetChild(i).gameObject;

            var parts = child.GetComponent<PartsBase>();
            if (parts != null)
            {
                parts.Reset();
                parts.Restart();
            }
        }

        // CreateGoal runs with _GoalComp already set, so it rebuilds the goal and gate without
        // adding a second set of goal dummies.
        CreateGoal();

        // Tunnel flags and plates go back to unpassed, and the gate state comes from CreateGoal
        // above.
        ResetTunnel();
        ResetSwitchBlock();

        EnableReplace = true;

        // Clearing _IsStart allows the next StartBall and re-enables the buttons.
        _IsStart = false;
    }

    /// <summary>
    /// 指定したオブジェクトを削除
    /// </summary>
    void DestroyObject(GameObject obj)
    {
        // Null is ignored, so callers can pass Find results or cleared fields directly.
        if (obj != null)
        {
            // 削除してもしばらく生き残って
            // nullにならないオブジェクトも存在するみたいなので
            // 名前を変更してから削除して、他箇所では名前比較で削除済み判定にする
            obj.name += "_delete";

            Destroy(obj);
        }
    }

    /// <summary>
    /// 次に進むステージ番号
    /// </summary>
    [System.NonSerialized]
    public static int NextStageNo = -1;

    /// <summary>
    /// ステージを１つ移動して開始
    /// </summary>
    public void NextStage()
    {
        Singleton<SoundManager>.Instance.PlaySe(SoundManager.Se.Decide);
        Singleton<SoundManager>.Instance.StopBgm(0.5f);
        Advertising.HideAdGenHeader();
		Advertising.HideAdGenRect();

        // イベント送信(終了時)
        Analytics.Instance.Disconnect();

        // NextStageNo is set only after the fade-out, then the scene reloads and Awake reads it.
        // It wraps past MAX_STAGE to 1, so from MAX_STAGE the next stage is 1.
        FadeManager.Instance.BlackOut(0.5f, () =>
            {
                NextStageNo = StageNo + 1;
                if (NextStageNo > Define.MAX_STAGE)
                {
                    NextStageNo = 1;
                }

                UnityEngine.SceneManagement.SceneManager.LoadScene("game");
            }
        );
    }

    /// <summary>
    /// ステージを１つ戻して開始
    /// </summary>
    public void PrevStage()
    {
        Singleton<SoundManager>.Instance.PlaySe(SoundManager.Se.Decide);
        Singleton<SoundManager>.Instance.StopBgm(0.5f);
        Advertising.HideAdGenHeader();
		Advertising.HideAdGenRect();

        // イベント送信(終了時)
        Analytics.Instance.Disconnect();

        FadeManager.Instance.BlackOut(0.5f, () =>
            {
                // Below 1 it wraps to MAX_STAGE, so from stage 1 the previous stage is MAX_STAGE.
                NextStageNo = StageNo - 1;
                if (NextStageNo <= 0)
                {
                    NextStageNo = Define.MAX_STAGE;
                }

                UnityEngine.SceneManagement.SceneManager.LoadScene("game");
            }
        );
    }

    /// <summary>
    /// 指定したステージへ移動
    /// </summary>
    private void Jump()
    {
        // Reloads the game scene with NextStageNo set to the current StageNo.
        Singleton<SoundManager>.Instance.StopBgm(0.5f);
        Advertising.HideAdGenHeader();
		Advertising.HideAdGenRect();

        // イベント送信(終了時)
        Analytics.Instance.Disconnect();

        FadeManager.Instance.BlackOut(0.5f, () =>
            {
                NextStageNo = StageNo;
                UnityEngine.SceneManagement.SceneManager.LoadScene("game");
            }
        );
    }

    /// <summary>
    /// Registers a part that already exists and charges it to the first PartsList entry of its
    /// kind: stock drops by one now, and OnEraseObject gives it back. With no matching entry,
    /// nothing is charged and the part is not added.
    /// </summary>
    public void AddObjectForce(PartsBase comp)
    {
        foreach (var parts in Singleton<GameManager>.Instance.PartsList)
        {
            if (parts.parts == comp.SetData.Parts)
            {
                --parts.num;
                comp.OnEraseObject = () =>
                {
                    ++parts.num;
                };

                AddObject(comp.SetData);
                break;
            }
        }
    }

    /// <summary>
    /// ゴールのループエフェクトを作成
    /// </summary>
    private void CreateGoalLoopEffect()
    {
        // Each call instantiates another effect, parented to the goal at its local origin.
        GameObject effect_prefab = (GameObject)Resources.Load(Define.EFT_GOAL_LOOP);
        GameObject effect = GameObject.Instantiate(effect_prefab,
            Vector3.zero,
            Quaternion.identity) as GameObject;
        effect.transform.SetParent(_GoalComp.transform, false);
    }

    /// <summary>
    /// パーツ情報を取得
    /// </summary>
    public void GetPartsInfo(Define.Parts parts, out int num)
    {
        // num stays 0 when the kind is not in PartsList.
        num = 0;

        foreach (var parts_obj in Singleton<GameManager>.Instance.PartsList)
        {
            if (parts_obj.parts == parts)
            {
                num = parts_obj.num;
                break;
            }
        }
    }

    /// <summary>
    /// 実行中のパーツ
    /// </summary>
    public Define.Parts SelectParts
    {
        get
        {
            // Any exception, including the one from index -1 when nothing is selected, maps to
            // Parts.None.
            try
            {
                return Singleton<GameManager>.Instance.PartsList[_IndexPartsList].parts;
            }
            catch
            {
                return Define.Parts.None;
            }
        }
    }

    /// <summary>
    /// 実行中のパーツのデータ
    /// </summary>
    public PartsData PartsPanelData
    {
        get
        {
            // Any exception, including the one from index -1, maps to null.
            try
            {
                return Singleton<GameManager>.Instance.PartsList[_IndexPartsList];
            }
            catch
            {
                return null;
            }
        }
    }

    /// <summary>
    /// パーツパネルで選ばれたパーツの設置を開始
    /// </summary>
    /// <param name="parts">選ばれたパーツ</param>
    public void OnPartsPanel(Define.Parts parts)
    {
        // Picking the kind that is already selected keeps the current helper; any other kind
        // builds a new helper and moves the selection to it.
        var obj = Singleton<GameManager>.Instance.PartsList.Where(q => q.parts == parts).First();
        if (_IndexPartsList == Singleton<GameManager>.Instance.PartsList.IndexOf(obj))
        {
            // 既に選ばれているパーツなら何もしない
        }
        else
        {
            CreateCheckPartsObject(obj);
            _IndexPartsList = Singleton<GameManager>.Instance.PartsList.IndexOf(obj);
        }
    }

    /// <summary>
    /// 現在設置中のパーツの判定
    /// </summary>
    public bool IsSelectingParts(Define.Parts parts)
    {
        // -1 means no part is selected.
        if (_IndexPartsList < 0)
        {
            return false;
        }

        var data = Singleton<GameManager>.Instance.PartsList[_IndexPartsList];
        return data.parts == parts;
    }

    /// <summary>
    /// 階層選択中のデータを消す
    /// </summary>
    public void DisableSelectingParts ()
    {
        // Clears the selection together with its helper.
        _IndexPartsList = -1;
        // _SelectingObject still refers to the destroyed object. Once Unity has destroyed it,
        // Unity's overloaded == makes it compare equal to null, which UpdatePartsPanel checks.
        DestroyObject(_SelectingObject);
    }

    /// <summary>
    /// パーツウィンドウから呼ばれた場合、操作中のパーツが消えていたら自動で作り直す
    /// </summary>
    public void UpdatePartsPanel(Define.Parts parts)
    {
        // Rebuilds the helper only when the selection still points at this kind and the helper is
        // gone.
        if( _IndexPartsList >= 0 &&
            Singleton<GameManager>.Instance.PartsList[_IndexPartsList].parts == parts &&
            _SelectingObject == null )
        {
            CreateCheckPartsObject(Singleton<GameManager>.Instance.PartsList[_IndexPartsList]);
        }
    }

    //============================================
    // ここから：メニュー

    /// <summary>
    /// ゲーム開始
    /// </summary>
    public void OnStart()
    {
        // Both guards must pass: the fade state and IsEnableButton, which needs no run in progress
        // and IsGUI off.
        if (FadeManager.Instance.IsTransition == false)
            return;

        if (IsEnableButton == false)
            return;

        // During a tutorial the button only completes a step that is waiting for the Start button;
        // the ball is not launched here.
        if (TutorialManager.Instance.IsTutorial)
        {
            if (TutorialManager.Instance.CurrentCmd == TutorialCommand.Cmd.TapButton &&
                (TutorialCommand.Button)TutorialManager.Instance.CurrentParam == TutorialCommand.Button.Start)
            {
                TutorialManager.Instance.IsEndAction = true;
            }
        }
        else
        {
            // Drops any helper and the selection before launching, so no placement helper is left
            // active during a run.
            SoundManager.Instance.PlaySe(SoundManager.Se.Decide);

            // 作りかけの部品が存在していたら削除
            DestroyObject(_SelectingObject);
            _SelectingObject = null;
            _IndexPartsList = -1;

            // StartBall also commits an open operate panel before launching.
            StartBall();
        }
    }

    /// <summary>
    /// 削除
    /// </summary>
    public void OnDelete()
    {
        // Toggles delete mode. If the current helper is the delete controller, it is removed and
        // the replace controller re-enabled. Otherwise any helper is removed and Erase opens
        // delete mode.
        bool is_erase = false;

        if (_SelectingObject != null)
        {
            GameObject erase = GameObject.Find(Define.GO_PATH_DELETE_CTRL);
            // Scene objects are compared by reference with the object found at the delete
            // controller's path.
            if (_SelectingObject == erase)
            {
                is_erase = true;

                if (_Replace != null)
                {
                    _Replace.enabled = true;
                }
            }
        }

        // 作りかけの部品が存在していたら削除
        DestroyObject(_SelectingObject);
        _SelectingObject = null;
        _IndexPartsList = -1;

        if (is_erase == false)
        {
            Erase();
        }
    }

    /// <summary>
    /// ステージ選択に戻る
    /// </summary>
    public void OnReturn()
    {
        // Same fade guard as OnStart, though IsEnableButton is not checked here.
        if (FadeManager.Instance.IsTransition == false)
            return;

        SoundManager.Instance.PlaySe(SoundManager.Se.Cancel);
        SoundManager.Instance.StopBgm(0.5f);
        Advertising.HideAdGenHeader();

        // イベント送信(終了時)
        Analytics.Instance.Disconnect();

        // チュートリアルの終了時は広告を見せない
        if (TutorialManager.Instance.IsTutorial == false)
        {
            Advertising.ShowInterstitial();
        }

        // The stage-select scene loads after the 0.5 s fade-out.
        FadeManager.Instance.BlackOut(0.5f, () =>
            {
                UnityEngine.SceneManagement.SceneManager.LoadScene("stage_select");
            }
        );
    }

    /// <summary>
    /// 成功報告ウィンドウ
    /// </summary>
    public void OnClearWindow()
    {
        // Runs as a coroutine so ExecPopup can wait for the review dialog before showing the
        // release popup.
        StartCoroutine(ExecPopup());
    }

    /// <summary>
    /// ウィンドウ表示機能をまとめて制御する
    ///  次ステージ解放→レビュー→ボーナス解放
    /// </summary>
    IEnumerator ExecPopup()
    {
        // データ更新・解析ログ送信などの前に
        // ここで情報を拾う
        int bonus4 = 4;  // ボーナスステージ5個目
        int clear_num = 0;  // レビュークリア数

        bool is_release31 = Singleton<SaveManager>.Instance.Stage[31].IsReleased;
        bool is_clear_bonus4 = Singleton<SaveManager>.Instance.BonusStage[bonus4].IsClear;

        // open_popup is captured by the dialog callbacks; the wait loop below ends when either
        // button clears it.
        bool open_popup = false;

        // シーケンスの途中でクリア数を取得しなおすので匿名化しておく
        System.Func<int> GetClearNumFirstReview = () =>
        {
            // Counts cleared stages 1 to 20 inclusive; stage 0 and stages above 20 are not
            // counted.
            int clear_num_tmp = 0;
            for (int i = 1; i <= 20; ++i)
            {
                if (Singleton<SaveManager>.Instance.Stage[i].IsClear)
                {
                    ++clear_num_tmp;
                }
            }
            return clear_num_tmp;
        };

        //-----------------

        clear_num = GetClearNumFirstReview();

        //===================

        int release_start;
        // ClearStage reports the range of stages it released. A negative start means none was
        // released, and a valid start with a negative end selects the bonus text below.
        int release_end;

        // データ更新
        Singleton<SaveManager>.Instance.ClearStage(StageNo,
            out release_start,
            out release_end);

        //======================================
        // 解析ログ クリア時のみ送信

        if (_IsClearAnalytics == false)
        {
            // The flag belongs to this instance and Reset leaves it alone, so replays in the same
            // scene after OnReset send the clear event only once.
            _IsClearAnalytics = true;

            // イベント送信(クリア)
            Analytics.Instance.SendEvent(
                "Clear",
                "clear",
                Define.StageName(StageNo));
        }

        // The clear dialog opens before any review or release popup.
        ClearObject.OnOpen();

        //-----------------

        // ステージクリア用のポップアップ
        if (Singleton<SaveManager>.Instance.Config.IsReview == false)
        {
            // 確認する→クリアしたステージに基づいて表示するレビューを決める
            //   判定用を除くクリアステージ数が6→7だった場合にPopup_01
            //          ステージ31を解放済みで、解放を確認したら    → Popup_02
            //          ボーナスステージ5個目をクリアしたらPopup_03 → Popup_03
            int index = -1;
            // Only the change from 6 to 7 counts: clear_num is read before ClearStage and the
            // lambda counts again after it. For example, clearing a seventh stage among 1 to 20
            // gives 6 and then 7, while replaying an already cleared stage gives 7 and 7.
            if (StageNo <= 20 &&
                clear_num == 6 && GetClearNumFirstReview() == 7)
            {
                index = 0;
            }
            else if (!is_release31 && Singleton<SaveManager>.Instance.Stage[31].IsReleased)
            {
                index = 1;
            }
            else if (!is_clear_bonus4 && Singleton<SaveManager>.Instance.BonusStage[bonus4].IsClear)
            {
                index = 2;
            }

            // index picks a row of TEXT_REVIEW, and its three columns fill the dialog's first
            // three arguments.
            if (index >= 0)
            {
                open_popup = true;
                Review.OnOpen(
                        Define.TEXT_REVIEW[index, 0],
                        Define.TEXT_REVIEW[index, 1],
                        Define.TEXT_REVIEW[index, 2],
                        () =>
                        {
                            // Accepting opens the review page and saves IsReview as true, so the
                            // review popup is not offered again.
                            Plugins.ShowReviewPage();

                            Singleton<SaveManager>.Instance.Config.IsReview = true;
                            Singleton<SaveManager>.Instance.Save();

                            open_popup = false;
                        },
                        () =>
                        {
                            open_popup = false;
                        });
            }
        }

        // Polls once per frame at the end of the frame until a review button is pressed. When no
        // review popup opened, open_popup is false and the loop is skipped.
        while (open_popup)
        {
            yield return new WaitForEndOfFrame();
        }
        
        // 解放したステージが２つ以上ある場合とそうでない場合で
        // 解放ダイアログの文章が変わるため分離してある
        if (release_start >= 0 && release_end >= 0)
        {
            string text = Define.TEXT_POPUP_STAGE_RELEASE;
            // A release start of 81 or more uses the other release text; both formats receive
            // release_start and release_end.
            if (release_start >= 81)
            {
                text = Define.TEXT_POPUP_STAGE_ONLY_RELEASE;
            }

            ReleaseStagePopup.OnOpen(
                string.Format(text, release_start, release_end),
                "OK",
                string.Empty,
                null,
                null
            );
        }
        else if (release_start >= 0 && release_end < 0)
        {
            // A release with no end value shows the bonus release text, which takes no format
            // arguments.
            ReleaseStagePopup.OnOpen(
                Define.TEXT_POPUP_BONUS_RELEASE,
                "OK",
                string.Empty,
                null,
                null
            );
        }
    }
    
    /// <summary>
    /// 失敗報告ウィンドウ
    /// </summary>
    public void OnFailed()
    {
        // During a tutorial a failure only completes the current step, and the failed dialog is
        // not shown.
        if (TutorialManager.Instance.IsTutorial)
        {
            TutorialManager.Instance.IsEndAction = true;
        }
        else
        {
            FailedObject.OnOpen();
        }
    }

    // クリアウィンドウから呼ばれる関数群
    /// <summary>
    /// ステージをやり直す
    /// </summary>
    public void OnReset()
    {
        // Unlike OnStart, only IsGUI blocks it, so a reset also works while a ball run is in
        // progress; Reset clears _IsStart.
        if (Singleton<GameManager>.Instance.IsGUI)
        {
            return;
        }

        SoundManager.Instance.PlaySe(SoundManager.Se.Decide);

        Reset();
    }


    /// <summary>
    /// Write-only; it does nothing until CreateStage has created the replace controller.
    /// </summary>
    public bool EnableReplace
    {
        set
        {
            if (_Replace != null)
            {
                _Replace.enabled = value;
            }
        }
    }

    /// <summary>
    /// ボタン操作可能判定
    /// </summary>
    public bool IsEnableButton
    {
        get
        {
            // Buttons work only before the ball starts and while IsGUI is off.
            return _IsStart == false && IsGUI == false;
        }
    }

    /// <summary>
    /// 設置情報用クラス
    /// </summary>
    public class SetData
    {
        /// <summary>
        /// 配置座標
        /// </summary>
        public int x, y, h;

        /// <summary>
        /// 配置された向き
        /// </summary>
        public Define.Direction Dir;

        /// <summary>
        /// 配置されているパーツ
        /// </summary>
        public Define.Parts Parts;

        /// <summary>
        /// 設定した見た目オブジェクト
        /// </summary>
        public GameObject Object;

        /// <summary>
        /// ステージに最初から配置されているオブジェクトか
        /// </summary>
        public bool IsStageObject;

        /// <summary>
        /// 表示上のみで、データ上存在しないオブジェクト
        /// </summary>
        public bool IsDummy;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SetData()
        {
            // Object is left null by both constructors; callers attach the GameObject after
            // construction.
            x = y = h = 0;

            Dir = Define.Direction.Down;
            Parts = Define.Parts.None;

            IsStageObject = false;
            IsDummy = false;
        }

        /// <summary>
        /// コンストラクタ(初期値設定)
        /// </summary>
        public SetData(int x, int y, int h,
            Define.Parts parts,
            Define.Direction dir)
        {
            // This constructor leaves IsStageObject, IsDummy and Object at their defaults (false,
            // false and null), so callers set them afterwards.
            this.x = x;
            this.y = y;
            this.h = h;

            Dir = dir;
            Parts = parts;
        }
    }

    /// <summary>
    /// One PartsList entry: a part kind, its current direction, and num, the stock still available
    /// to place.
    /// </summary>
    public class PartsData
    {
        public Define.Parts parts;
        public Define.Direction Dir;
        /// <summary>
        /// The placement callbacks change num: each placement subtracts one and each erase adds one
        /// back.
        /// </summary>
        public int num = 1;

        public PartsData()
        {
            parts = Define.Parts.HalfSlope;
            num = 1;
            Dir = Define.Direction.Down;
        }
    }

    /// <summary>
    /// Runtime state for one built tunnel. Mat is the plate's material instance, BaseColor its
    /// original colour, and Id the pair it belongs to.
    /// </summary>
    public class TunnelData
    {
        public Material Mat;
        public Color BaseColor;
        /// <summary>
        /// Flag marks the tunnel as passed; SetTunnelPos sets it and ResetTunnel clears it.
        /// </summary>
        public bool Flag;
        public int Id;

        public TunnelData()
        {
            Mat = null;
            BaseColor = Color.white;
            Flag = false;
            Id = 0;
        }
    }
}
