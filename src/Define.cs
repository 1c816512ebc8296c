/*
 * Holds the game's shared constants: enums for layers, directions, floors, parts and stage colors;
 * resource paths for prefabs, materials, effects and textures; object names and hierarchy paths;
 * ball physics values; UI text; and share strings. Many paths and strings are built during class
 * initialization by joining earlier fields, so the static initializers depend on their textual
 * order. A few static helpers flip a direction, turn a stage number into a World or Bonus name,
 * and convert between dp and px. The conversions use Dpi, the only field not marked readonly.
 */
using UnityEngine;

/// <summary>
/// 定数・列挙を格納する
/// </summary>
public class Define
{
    /// <summary>
    /// Put has no explicit value, so it takes 9, one past Selecting.
    /// </summary>
    public enum Layer
    {
        Selecting = 8,
        Put,
    }

    /// <summary>
    /// Opposites sit two apart: Down 0 and Up 2, Left 1 and Right 3. Max equals 4, the count of
    /// real directions.
    /// </summary>
    public enum Direction
    {
        Down,
        Left,
        Up,
        Right,
        Max,
    }

    /// <summary>
    /// None takes 0, so a default ElevatorDirection means no direction; Max is 3.
    /// </summary>
    public enum ElevatorDirection
    {
        None,
        Up,
        Down,
        Max,
    }

    public enum Floor
    {
        None,
        Normal,
        Goal,
    }

    /// <summary>
    /// None is -1 so that HalfSlope starts at 0 and the real parts run from 0 to 11; Max is 12,
    /// their count.
    /// </summary>
    public enum Parts
    {
        None = -1,
        HalfSlope,
        HalfBlock,
        Slope,
        Block,
        Arrow,
        Elevator,
        Dash,
        Bridge,
        LightBlock,
        Switch,
        Goal,
        LightBridge,        
        Max,
    }

    /// <summary>
    /// Max is 8, and each of the three PathStage arrays below holds eight entries in this same
    /// color order, so a StageColor value can index them.
    /// </summary>
    public enum StageColor
    {
        White,
        Blue,
        Green,
        YellowGreen,
        Orange,
        Red,
        Pink,
        Navy,
        Max,
    }

    /// <summary>
    /// 方向を反転する
    /// </summary>
    public static Direction ReverseDirection(Direction dir)
    {
        // Down is the fallback: Max, or any value outside the four cases, comes back as Down.
        var drt = Direction.Down;

        // Each case maps a direction to the one two steps away in the enum, e.g. Left (1) becomes
        // Right (3).
        switch (dir)
        {
            case Direction.Down:
                drt = Direction.Up;
                break;

            case Direction.Up:
                drt = Direction.Down;
                break;

            case Direction.Right:
                drt = Direction.Left;
                break;

            case Direction.Left:
                drt = Direction.Right;
                break;
        }

        return drt;
    }

    /// <summary>
    /// ステージ番号から戻す
    /// </summary>
    public static string StageName(int no)
    {
        var result = string.Empty;

        // Numbers from BONUS_STAGE_INDEX up are bonus stages counted from zero: 1000 gives Bonus0
        // and 1003 gives Bonus3.
        if (no >= BONUS_STAGE_INDEX)
        {
            result = string.Format("{0}{1}", "Bonus", no - BONUS_STAGE_INDEX);
        }
        else
        {
            // Anything below, negatives included, keeps its number as it is, so 12 gives World12
            // and -1 gives World-1.
            result = string.Format("{0}{1}", "World", no);
        }

        return result;
    }

    /// <summary>
    /// Dpi is a mutable static that starts at 1, so until something sets it the result is just dp
    /// rounded. Adding 0.5 before the int cast rounds non-negative results to the nearest integer:
    /// at Dpi 2, dp 3.3 gives 7.1 and then 7. The cast truncates toward zero, so for a negative
    /// product the 0.5 lifts it instead: -1.2 at Dpi 1 gives -0.7 and then 0.
    /// </summary>
    public static int dp2px(double dp)
    {
        var px = (int)(dp * Dpi + 0.5);

        return px;
    }

    /// <summary>
    /// Subtracts 0.5 and then divides by Dpi without rounding, so px 7 at Dpi 2 gives 3.25. If Dpi
    /// is 0, the float division gives infinity or NaN rather than throwing.
    /// </summary>
    public static float px2dp(float px)
    {
        var dp = (px - 0.5f) / Dpi;

        return dp;
    }

    /// <summary>
    /// Application.persistentDataPath is Unity's per-application writable folder, and the save file
    /// sits directly inside it.
    /// </summary>
    public static readonly string SAVE_FILE = Application.persistentDataPath + "/savedata.bin";
    public static readonly string VERSION = "1.0";

    /// <summary>
    /// Indexed by StageColor: index 0 is White and index 7 is Navy.
    /// </summary>
    public static readonly string[] PathStageMaterial =
    {
        "material/stage/wall_white",
        "material/stage/wall_blue",
        "material/stage/wall_grn",
        "material/stage/wall_ygrn",
        "material/stage/wall_org",
        "material/stage/wall_red",
        "material/stage/wall_pink",
        "material/stage/wall_navy",
    };

    /// <summary>
    /// Same eight-color order as PathStageMaterial.
    /// </summary>
    public static readonly string[] PathStageArrowTex =
    {
        "material/stage/ana_arw_white",
        "material/stage/ana_arw_blue",
        "material/stage/ana_arw_grn",
        "material/stage/ana_arw_ygrn",
        "material/stage/ana_arw_org",
        "material/stage/ana_arw_red",
        "material/stage/ana_arw_pink",
        "material/stage/ana_arw_navy",
    };

    /// <summary>
    /// Same eight-color order as PathStageMaterial.
    /// </summary>
    public static readonly string[] PathStageConveyorTex =
    {
        "material/stage/tex_conv_white",
        "material/stage/tex_conv_blue",
        "material/stage/tex_conv_grn",
        "material/stage/tex_conv_ygrn",
        "material/stage/tex_conv_org",
        "material/stage/tex_conv_red",
        "material/stage/tex_conv_pink",
        "material/stage/tex_conv_navy",
    };

    public static readonly int FLOOR_X = 6;
    public static readonly int FLOOR_Y = 6;

    public static readonly int STAGE_H = 14;

    // ゲームオブジェクト名
    public static readonly string GO_NAME_BALL = "ball";
    public static readonly string GO_NAME_START = "start";
    public static readonly string GO_NAME_STAGE = "stage";
    public static readonly string GO_NAME_SET = "set";
    public static readonly string GO_NAME_GOAL_DUMMY = "goal_dummy";
    public static readonly string GO_NAME_PARTS_DUMMY = "parts_dummy";
    public static readonly string GO_NAME_PARTS_FIXED = "parts_fixed";
    public static readonly string GO_NAME_PARTS_TUNNEL0 = "tunnel0";
    public static readonly string GO_NAME_PARTS_TUNNEL1 = "tunnel1";
    public static readonly string GO_NAME_PARTS_LIGHT_BRIDGE = "parts_light_bridge";
    public static readonly string GO_NAME_DELETE_CONTROLLER = "delete_controller";
    public static readonly string GO_NAME_REPLACE_CONTROLLER = "replace_controller";

    // プレハブパス
    public static readonly string PATH_PREFAB_ROOT = "prefab/";
    /// <summary>
    /// Prefab paths reuse the GO_NAME values, so this one is prefab/start, and renaming an object
    /// name also changes which prefab is loaded. Static initializers run in textual order. If this
    /// field were moved above a field it joins, it would read that field as null and lose that part
    /// of the path.
    /// </summary>
    public static readonly string PATH_PREFAB_START = PATH_PREFAB_ROOT + GO_NAME_START;
    public static readonly string PATH_PREFAB_GOAL = PATH_PREFAB_ROOT + "goal";
    public static readonly string PATH_PREFAB_BALL = PATH_PREFAB_ROOT + GO_NAME_BALL;
    public static readonly string PATH_PREFAB_REPLACE_CTRL = PATH_PREFAB_ROOT + GO_NAME_REPLACE_CONTROLLER;
    public static readonly string PATH_PREFAB_DELETE_CTRL = PATH_PREFAB_ROOT + GO_NAME_DELETE_CONTROLLER;
    public static readonly string PATH_PREFAB_PARTS_HALF_BLOCK = PATH_PREFAB_ROOT + "parts_half_block";
    public static readonly string PATH_PREFAB_PARTS_BLOCK = PATH_PREFAB_ROOT + "parts_block";
    public static readonly string PATH_PREFAB_PARTS_HALF_SLOPE = PATH_PREFAB_ROOT + "parts_half_slope";
    public static readonly string PATH_PREFAB_PARTS_SLOPE = PATH_PREFAB_ROOT + "parts_slope";
    public static readonly string PATH_PREFAB_PARTS_ARROW = PATH_PREFAB_ROOT + "parts_arrow";
    public static readonly string PATH_PREFAB_PARTS_BRIDGE = PATH_PREFAB_ROOT + "parts_bridge";
    public static readonly string PATH_PREFAB_PARTS_SWITCH = PATH_PREFAB_ROOT + "parts_switch";
    public static readonly string PATH_PREFAB_PARTS_ELEVATOR_BASE = PATH_PREFAB_ROOT + "parts_elevator_base";
    public static readonly string PATH_PREFAB_PARTS_ELEVATOR_UPPER = PATH_PREFAB_ROOT + "parts_elevator_upper";
    public static readonly string PATH_PREFAB_PARTS_CONVEYOR = PATH_PREFAB_ROOT + "parts_conveyor";
    public static readonly string PATH_PREFAB_PARTS_LIGHT_BLOCK = PATH_PREFAB_ROOT + "parts_light_block";
    public static readonly string PATH_PREFAB_PARTS_LIGHT_BRIDGE = PATH_PREFAB_ROOT + GO_NAME_PARTS_LIGHT_BRIDGE;
    public static readonly string PATH_PREFAB_GOAL_DUMMY = PATH_PREFAB_ROOT + GO_NAME_GOAL_DUMMY;
    public static readonly string PATH_PREFAB_TUNNEL0 = PATH_PREFAB_ROOT + GO_NAME_PARTS_TUNNEL0;
    public static readonly string PATH_PREFAB_TUNNEL1 = PATH_PREFAB_ROOT + GO_NAME_PARTS_TUNNEL1;

    public static readonly string PATH_PREFAB_STAGE_BLOCK = PATH_PREFAB_ROOT + "stage_block";
    public static readonly string PATH_PREFAB_STAGE_SWITCH = PATH_PREFAB_ROOT + "stage_switch";
    public static readonly string PATH_PREFAB_STAGE_SWITCH_GOAL = PATH_PREFAB_ROOT + "stage_switch_goal";

    /// <summary>
    /// These two panel paths live under ui/prefab, not under PATH_PREFAB_ROOT.
    /// </summary>
    public static readonly string PATH_PREFAB_PANEL_STAGE = "ui/prefab/panel_stage";
    public static readonly string PATH_PREFAB_PANEL_STAGE_BONUS = "ui/prefab/panel_stage_bonus";
    // チュートリアル用
    public static readonly string PATH_PREFAB_TUTORIAL_FLOOR = PATH_PREFAB_ROOT + "tutorial/tutorial_floor";
    public static readonly string PATH_PREFAB_TUTORIAL_BLOCK = PATH_PREFAB_ROOT + "tutorial/tutorial_block";

    // ゲームオブジェクトパス
    public static readonly string GO_PATH_START_LEFT = GO_NAME_STAGE + "/wall_left/" + GO_NAME_START;
    public static readonly string GO_PATH_START_RIGHT = GO_NAME_STAGE + "/wall_right/" + GO_NAME_START;
    /// <summary>
    /// The two format arguments are joined with no separator: Y 2 and Z 3 give
    /// stage/wall_left/wall23.
    /// </summary>
    public static readonly string GO_PATH_WALL_LEFT = GO_NAME_STAGE + "/wall_left/wall{0}{1}";      // 第一引数：Y、第二引数：Z
    public static readonly string GO_PATH_WALL_RIGHT = GO_NAME_STAGE + "/wall_right/wall{0}{1}";     // 第一引数：Y、第二引数：Z
    public static readonly string GO_PATH_ROOT_WALL_LEFT = GO_NAME_STAGE + "/wall_left";
    public static readonly string GO_PATH_ROOT_WALL_RIGHT = GO_NAME_STAGE + "/wall_right";
    public static readonly string GO_PATH_GOAL = GO_NAME_STAGE + "/floor/goal";
    /// <summary>
    /// Here X comes first, then Z: X 4 and Z 0 give stage/floor/Floor_normal40.
    /// </summary>
    public static readonly string GO_PATH_FLOOR = GO_NAME_STAGE + "/floor/Floor_normal{0}{1}";       // 第一引数：X、第二引数：Z
    public static readonly string GO_PATH_ROOT_FLOOR = GO_NAME_STAGE + "/floor";
    /// <summary>
    /// These resolve to parts_fixed/delete_controller and parts_fixed/replace_controller, which
    /// puts both controllers under the parts_fixed object.
    /// </summary>
    public static readonly string GO_PATH_DELETE_CTRL = GO_NAME_PARTS_FIXED + "/" + GO_NAME_DELETE_CONTROLLER;
    public static readonly string GO_PATH_REPLACE_CTRL = GO_NAME_PARTS_FIXED + "/" + GO_NAME_REPLACE_CONTROLLER;

    // マテリアルパス
    public static readonly string MAT_PARTS_MOVING = "material/parts_moving";
    public static readonly string MAT_PARTS_PUT = "material/parts_put";
    public static readonly string MAT_BALL_FAILED = "material/ball_failed";

    // エフェクトパス
    public static readonly string EFT_BALL_FAILED = "prefab/effect/eff_dead";
    public static readonly string EFT_GOAL = "prefab/effect/eff_goal";
    public static readonly string EFT_GOAL_LOOP = "prefab/effect/eff_goal_loop";

    // テクスチャパス
    public static readonly string TEXTURE_BTN_FOOTER = "ui/game_btn_footer";
    public static readonly string TEXTURE_BTN_FOOTER_PUSH = "ui/game_btn_footer_push";
    public static readonly string TEXTURE_BTN_CLOSE = "ui/common_botn_cancel";
    public static readonly string TEXTURE_BTN_NEXTWORLD = "ui/popup_btn_next";
    public static readonly string TEXTURE_BTN_OK = "ui/game_btn_ctrl_ok";
    public static readonly string TEXTURE_TUTORIAL_ARROW_LEFT = "ui/game_bg_ctrl_tutorial01";
    public static readonly string TEXTURE_TUTORIAL_ARROW_UP = "ui/game_bg_ctrl_tutorial02";
    public static readonly string TEXTURE_TUTORIAL_ARROW_RIGHT = "ui/game_bg_ctrl_tutorial03";
    public static readonly string TEXTURE_TUTORIAL_ARROW_DOWN = "ui/game_bg_ctrl_tutorial04";

    public static readonly string PREFAB_TUTORIAL_NAVI = "ui/prefab/navi";
 
    /// <summary>
    /// Six stage numbers, the same count as GIMMICK_TUTORIAL_DESC and as the TEXTURE_TUTORIAL
    /// arrays below.
    /// </summary>
    public static readonly int[] GIMMICK_TUTORIAL_STAGE_NO = { 3, 11, 36, 46, 56, 66 };

    /// <summary>
    /// Each tutorial image list names image0 upward with no gaps, so its length is its image count;
    /// this one has eight.
    /// </summary>
    public static readonly string[] TEXTURE_TUTORIAL_ARROW =
    {
        "ui/tutorial/gimmick/arrow/image0",
        "ui/tutorial/gimmick/arrow/image1",
        "ui/tutorial/gimmick/arrow/image2",
        "ui/tutorial/gimmick/arrow/image3",
        "ui/tutorial/gimmick/arrow/image4",
        "ui/tutorial/gimmick/arrow/image5",
        "ui/tutorial/gimmick/arrow/image6",
        "ui/tutorial/gimmick/arrow/image7",

    };

    public static readonly string[] TEXTURE_TUTORIAL_BRIDGE =
    {
        "ui/tutorial/gimmick/bridge/image0",
        "ui/tutorial/gimmick/bridge/image1",
        "ui/tutorial/gimmick/bridge/image2",
        "ui/tutorial/gimmick/bridge/image3",
        "ui/tutorial/gimmick/bridge/image4",
        "ui/tutorial/gimmick/bridge/image5",
        "ui/tutorial/gimmick/bridge/image6",
    };

    public static readonly string[] TEXTURE_TUTORIAL_ELEVATOR =
    {
        "ui/tutorial/gimmick/elevator/image0",
        "ui/tutorial/gimmick/elevator/image1",
        "ui/tutorial/gimmick/elevator/image2",
        "ui/tutorial/gimmick/elevator/image3",
        "ui/tutorial/gimmick/elevator/image4",
        "ui/tutorial/gimmick/elevator/image5",
        "ui/tutorial/gimmick/elevator/image6",
        "ui/tutorial/gimmick/elevator/image7",
        "ui/tutorial/gimmick/elevator/image8",
        "ui/tutorial/gimmick/elevator/image9",
    };

    public static readonly string[] TEXTURE_TUTORIAL_CONVEYOR =
    {
        "ui/tutorial/gimmick/conveyor/image0",
        "ui/tutorial/gimmick/conveyor/image1",
        "ui/tutorial/gimmick/conveyor/image2",
        "ui/tutorial/gimmick/conveyor/image3",
        "ui/tutorial/gimmick/conveyor/image4",
        "ui/tutorial/gimmick/conveyor/image5",
    };

    public static readonly string[] TEXTURE_TUTORIAL_SWITCH =
    {
        "ui/tutorial/gimmick/switch/image0",
        "ui/tutorial/gimmick/switch/image1",
        "ui/tutorial/gimmick/switch/image2",
        "ui/tutorial/gimmick/switch/image3",
        "ui/tutorial/gimmick/switch/image4",
        "ui/tutorial/gimmick/switch/image5",
        "ui/tutorial/gimmick/switch/image6",
    };

    public static readonly string[] TEXTURE_TUTORIAL_LIGHT_BLOCK =
    {
        "ui/tutorial/gimmick/block/image0",
        "ui/tutorial/gimmick/block/image1",
        "ui/tutorial/gimmick/block/image2",
        "ui/tutorial/gimmick/block/image3",
        "ui/tutorial/gimmick/block/image4",
        "ui/tutorial/gimmick/block/image5",
        "ui/tutorial/gimmick/block/image6",
    };

 
    /// <summary>
    /// Six descriptions, as many as there are TEXTURE_TUTORIAL arrays above.
    /// </summary>
    public static readonly string[] GIMMICK_TUTORIAL_DESC =
    {
        "Passing through the arrow will change your direction",
        "You can make bridge by combining pieces",
        "Entering will lead you to the exit.",
        "Pass through will make you accelerate.",
        "Press the switch to destroy the obstacle.",
        "This block allows you to make bridge between themselves.",
    };
 
    // ボールの速度
    public static readonly float BALL_DEFAULT_SPEED = 4f;
    /// <summary>
    /// Deceleration and gravity are stored as negative values and acceleration as positive ones;
    /// the slope pair and the half-slope pair each have equal magnitudes, 7.5 and 3.
    /// </summary>
    public static readonly float BALL_DECELERATION = -2f;
    public static readonly float BALL_GRAVITY = -10f;
    public static readonly float SLOPE_ACCELERATION = 7.5f;
    public static readonly float SLOPE_DECELERATION = -7.5f;
    public static readonly float HALF_SLOPE_ACCELERATION = 3f;
    public static readonly float HALF_SLOPE_DECELERATION = -3f;
    public static readonly float CONVEYOR_ACCELERATION = 10f;
    /// <summary>
    /// Top speed is five times BALL_DEFAULT_SPEED.
    /// </summary>
    public static readonly float MAX_BALL_SPPED = 20f;

    /// <summary>
    /// Reference resolution. Flick.IsTouchRange multiplies touch y by BASE_SCREEN_HEIGHT /
    /// Screen.height to map it onto this 1920-unit height.
    /// </summary>
    public static readonly float BASE_SCREEN_WIDTH = 1080.0f;
    public static readonly float BASE_SCREEN_HEIGHT = 1920.0f;

    public static readonly int MAX_STAGE = 100;
    public static readonly int MAX_BONUS_STAGE = 8;
    /// <summary>
    /// StageName treats any number at or above this as a bonus stage, so bonus numbering begins at
    /// 1000, well above MAX_STAGE.
    /// </summary>
    public static readonly int BONUS_STAGE_INDEX = 1000;

    public static readonly string PATH_NAME_SCREENSHOT = "ss.png";

    // テキスト
    public static readonly string STAGE_SELECT_TEXT_CONFIRM = "Challenge World {0} ?";
    public static readonly string BONUS_SELECT_TEXT_CONFIRM = "Challenge to Bonus game?";
    public static readonly string TEXT_NOW_LOADING = "Now Loading";
    public static readonly string TEXT_BONUS_TITLE = "BONUS";
    /// <summary>
    /// Needs three format arguments; string.Format throws FormatException if fewer are passed.
    /// </summary>
    public static readonly string TEXT_BONUS_RELEASE = "Defeat {0}-{1} out of {2} to unlock the stages.";
    public static readonly string TEXT_POPUP_STAGE_RELEASE = "Congratulations! New Bonus stage and new world has been unlocked.";
    public static readonly string TEXT_POPUP_BONUS_RELEASE = "Congratulations! New Bonus stage has been unlocked.";
    public static readonly string TEXT_POPUP_STAGE_ONLY_RELEASE = "Congratulations! New world has been unlocked";

    /// <summary>
    /// A 3 by 3 table: each row holds a prompt in column 0 and two button captions in columns 1 and
    /// 2.
    /// </summary>
    public static readonly string[,] TEXT_REVIEW = new string[,]
    {
        { "Thank you for playing our game. We will love to have your review comments. Please give us few second of your time to let us know what you think!", "Review", "Not Now"},
        { "Seems like you are very good at this. Further stage will be more difficult. If it doesn’t bother you, please give out some tips for beating the stage.", "Sure, why not", "Not this time"},
        { "Congratulation for clearing the bonus stage.  If you don`t mind, please give us a review for this app. ", "Hoping for more stages.", "not this time"},
    };

    // PACKAGE NAME
    public static readonly string PACKAGE_NAME = "us.app.blackhole";
    public static readonly string APP_NAME = "BLACK HOLE";
    /// <summary>
    /// Formatted from PACKAGE_NAME during class initialization, so PACKAGE_NAME must stay declared
    /// above it.
    /// </summary>
    public static readonly string PLAY_STORE_PATH = string.Format("https://play.google.com/store/apps/details?id={0}", PACKAGE_NAME);

    /// <summary>
    /// The share strings embed APP_NAME and PLAY_STORE_PATH at initialization, so both must stay
    /// declared before these lines.
    /// </summary>
    public static readonly string SHARE_TWITTER_COMMENT = string.Format("Can you defeat this game? Worlds most hardest physical game. {0}\n\n{1}\n\n#BLACKHOLE\n#physical game", APP_NAME, PLAY_STORE_PATH);
    public static readonly string SHARE_LINE_COMMENT = string.Format("Worlds most hardest physical game. {0} {1}", APP_NAME, PLAY_STORE_PATH);
    public static readonly string SHARE_FACEBOOK_COMMENT = string.Format("{0}", APP_NAME);
    public static readonly string SHARE_INSTAGRAM_COMMENT = string.Format("{0}\n{1}", APP_NAME, PLAY_STORE_PATH);

    // 広告
    public static readonly string MOPUB_ID_BANNER = "YOUR_MOPUB_BANNER_ID";
    public static readonly string MOPUB_ID_RECTANGLE = "YOUR_MOPUB_RECTANGLE_ID";
    public static readonly string MOPUB_ID_INTERSTITIAL = "YOUR_MOPUB_INTERSTITIAL_ID";
    public static readonly string MOPUB_ID_VIDEO = "YOUR_MOPUB_VIDEO_ID";
    public static readonly string ADCOLONY_APPID = "YOUR_ADCOLONY_APP_ID";
    public static readonly string ADCOLONY_ZONEID = "YOUR_ADCOLONY_ZONE_ID";

    // パーティトラック
    public static readonly int PARTY_TRACK_ID = 0;
    public static readonly string PARTY_TRACK_KEY = "YOUR_PARTY_TRACK_KEY";

    // GA
    public static readonly string GA_APP_NAME = "BLACK HOLE【Android】US版";
    public static readonly string GA_ID = "UA-XXXXXXXX-X";

    // DP、PX計算用変数
    public static float Dpi = 1.0f;
}
