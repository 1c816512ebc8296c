/*
 * Rolls a ball across the grid one cell at a time. StartBall plans the first move. Each Update
 * adds speed times frame time to a progress value and interpolates between the planned start and
 * end positions. Whenever progress passes 1, Arrive lands the ball on the cell, applies the part
 * there, and Plan picks the next cell and height from the GameManager's parts, tunnels and goals.
 * With nothing holding it, the ball falls one height step at a time until something supports it.
 * Reaching a goal, falling below height 0 or losing all speed stops it and reports to the
 * GameManager.
 */
using UnityEngine;

/// <summary>
/// ボール：マスごとに進み先を決めて転がる
/// </summary>
public class Ball : MonoBehaviour
{
    /// <summary>
    /// 今いるマスと高さ、向かっている高さ
    /// </summary>
    public int X, Y, H, NextH;

    public Define.Direction Dir;

    private bool _IsRolling;
    private bool _IsFalling;
    private bool _IsBounce;
    private float _Speed;
    private float _Accel;
    private float _FallSpeed;
    /// <summary>
    /// This is the fraction of the current one-cell move already covered. Any excess over 1 carries
    /// into the next cell.
    /// </summary>
    private float _Progress;
    private Vector3 _From;
    private Vector3 _To;
    private int _ToX, _ToY;
    private bool _IsTurn;
    /// <summary>
    /// The turn is applied when the ball arrives, so the move into an elevator keeps the old
    /// direction.
    /// </summary>
    private Define.Direction _TurnDir;
    /// <summary>
    /// Set by Plan when the next cell is an open goal. Arrive then ends the roll there.
    /// </summary>
    private PartsGoal _Goal;

    public void StartBall()
    {
        _Speed = Define.BALL_DEFAULT_SPEED;
        NextH = H;
        _IsRolling = true;
        // _IsRolling is set first so that Update moves the ball along the move Plan sets up.
        Plan(true);
    }

    private void Update()
    {
        if (!_IsRolling)
        {
            return;
        }

        if (_IsFalling)
        {
            Fall();
            return;
        }

        // Speed is clamped between 0 and the maximum, and a ball whose speed reaches 0 is lost.
        _Speed = Mathf.Clamp(_Speed + _Accel * Time.deltaTime, 0f, Define.MAX_BALL_SPPED);
        if (_Speed <= 0f)
        {
            Lost();
            return;
        }

        // 1マス進むごとに次を決める
        _Progress += _Speed * Time.deltaTime;
        // Several cells can pass in one frame. For example, progress 0.8 plus speed 3 times dt 0.2
        // gives 1.4, so the ball arrives once and keeps 0.4. The loop stops as soon as Arrive ends
        // the roll or starts a fall.
        while (_IsRolling && !_IsFalling && _Progress >= 1f)
        {
            _Progress -= 1f;
            Arrive();
        }

        if (_IsRolling && !_IsFalling)
        {
            // After a bounce _From equals _To, so the ball waits in place for that cell's worth of
            // progress.
            transform.position = _From + (_To - _From) * _Progress;
        }
    }

    /// <summary>
    /// マスに着いた：部品の効果、支えが無ければ落下、あれば次へ
    /// </summary>
    private void Arrive()
    {
        X = _ToX;
        Y = _ToY;
        H = NextH;
        transform.position = _To;

        // Checked before the turn and the part's effect, so neither applies on the goal cell.
        if (_Goal != null)
        {
            Goal();
            return;
        }

        if (_IsTurn)
        {
            Dir = _TurnDir;
        }

        // After a bounce the ball arrives back on a cell it already landed on, so the effect is
        // not applied again.
        if (!_IsBounce)
        {
            Effect();
        }

        if (!IsHeld(X, Y, H))
        {
            // Plan is skipped, and the following Updates run Fall instead.
            _IsFalling = true;
            _FallSpeed = 0f;
            return;
        }

        Plan(true);
    }

    /// <summary>
    /// 乗った部品の効果：矢印・コンベアは向き、スイッチはスイッチブロックを開く
    /// </summary>
    private void Effect()
    {
        var data = Singleton<GameManager>.Instance.GetParts(X, Y, H);
        if (data == null)
        {
            return;
        }

        switch (data.Parts)
        {
            case Define.Parts.Arrow:
            case Define.Parts.Dash:
                Dir = data.Dir;
                break;

            case Define.Parts.Switch:
                // Every PartsSwitchBlock in the scene has Open called, whatever its position.
                foreach (var block in FindObjectsOfType<PartsSwitchBlock>())
                {
                    block.Open();
                }
                break;
        }
    }

    /// <summary>
    /// 次のマスを決める
    /// </summary>
    private void Plan(bool tunnel)
    {
        var gm = Singleton<GameManager>.Instance;
        var here = gm.GetParts(X, Y, H);

        // A dash accelerates the ball, and anything else applies the default deceleration. Slopes
        // below may override this.
        _Accel = here != null && here.Parts == Define.Parts.Dash ? Define.CONVEYOR_ACCELERATION : Define.BALL_DECELERATION;
        _IsTurn = false;
        _IsBounce = false;
        _Goal = null;
        NextH = H;

        int nx = X, ny = Y;
        Step(Dir, ref nx, ref ny);

        // 壁：トンネルがあれば対になるトンネルへ、無ければ跳ね返る
        if (nx >= Define.FLOOR_X || ny >= Define.FLOOR_Y)
        {
            // gm.IsTunnel returns an index, which is used only when it is 0 or more.
            var index = gm.IsTunnel(nx, ny, H);
            if (index >= 0 && tunnel)
            {
                // Plan runs once more with tunnel false, so that second plan cannot take another
                // tunnel and the recursion is at most one level deep.
                gm.SetTunnelPos(index, this);
                Plan(false);
            }
            else
            {
                Bounce();
            }
            return;
        }

        var goal = gm.GetGoal(nx, ny, H);
        // A goal shut behind a closed switch block is treated like any other cell.
        if (goal != null && !IsShut(goal))
        {
            _Goal = goal;
            MoveTo(nx, ny);
            return;
        }

        var data = gm.GetParts(nx, ny, H);
        var below = gm.GetParts(nx, ny, H - 1);
        var reverse = Define.ReverseDirection(Dir);
        // Climbing: a half slope facing the travel direction raises the ball 1 step, and the main
        // piece of a slope raises it 2. A non-dummy elevator lifts it 2 and turns it. Any other
        // solid part bounces it back.
        if (data != null && IsSolid(data))
        {
            if (data.Parts == Define.Parts.HalfSlope && data.Dir == Dir)
            {
                NextH = H + 1;
                _Accel = Define.HALF_SLOPE_DECELERATION;
            }
            else if (data.Parts == Define.Parts.Slope && !data.IsDummy && data.Dir == Dir)
            {
                NextH = H + 2;
                _Accel = Define.SLOPE_DECELERATION;
            }
            else if (data.Parts == Define.Parts.Elevator && !data.IsDummy)
            {
                // 下から入ると上へ運ばれる
                NextH = H + 2;
                Turn(data.Dir);
            }
            else
            {
                Bounce();
                return;
            }
        }
        else if (below != null && below.Parts == Define.Parts.HalfSlope && below.Dir == reverse)
        {
            NextH = H - 1;
            _Accel = Define.HALF_SLOPE_ACCELERATION;
        }
        else if (below != null && below.Parts == Define.Parts.Slope && below.IsDummy && below.Dir == reverse)
        {
            NextH = H - 2;
            _Accel = Define.SLOPE_ACCELERATION;
        }
        else if (below != null && below.Parts == Define.Parts.Elevator && below.IsDummy)
        {
            // 上に乗ると下へ運ばれる
            NextH = H - 2;
            Turn(below.Dir);
        }

        MoveTo(nx, ny);
    }

    private void MoveTo(int x, int y)
    {
        _ToX = x;
        _ToY = y;
        _From = transform.position;
        // Grid y maps to world z, and each height step is 0.5. Cell (2, 3) at height 2 is at (2.5,
        // 1, 3.5).
        _To = new Vector3(x + 0.5f, NextH * 0.5f, y + 0.5f);
    }

    private void Turn(Define.Direction dir)
    {
        _IsTurn = true;
        _TurnDir = dir;
    }

    /// <summary>
    /// 跳ね返り：向きを変えてこのマスに戻る
    /// </summary>
    private void Bounce()
    {
        // The ball turns around and stays on this cell. The next Arrive lands it here again before
        // it moves on.
        Dir = Define.ReverseDirection(Dir);
        _IsBounce = true;
        _ToX = X;
        _ToY = Y;
        _From = _To = transform.position;
    }

    private void Fall()
    {
        _FallSpeed += Define.BALL_GRAVITY * Time.deltaTime;
        var pos = transform.position;
        pos.y += _FallSpeed * Time.deltaTime;

        // 1段下がるごとに支えを見る
        while (pos.y <= (H - 1) * 0.5f)
        {
            --H;
            NextH = H;
            if (H < 0)
            {
                transform.position = pos;
                Lost();
                return;
            }

            if (IsHeld(X, Y, H))
            {
                // The ball snaps to the supporting height and applies the part it landed on before
                // planning again.
                pos.y = H * 0.5f;
                transform.position = pos;
                _IsFalling = false;
                Effect();
                Plan(true);
                return;
            }
        }

        transform.position = pos;
    }

    private void Goal()
    {
        _IsRolling = false;

        var effect = (GameObject)Resources.Load(Define.EFT_GOAL);
        Instantiate(effect, transform.position, Quaternion.identity);

        Singleton<GameManager>.Instance.OnClearWindow();
    }

    private void Lost()
    {
        _IsRolling = false;

        var effect = (GameObject)Resources.Load(Define.EFT_BALL_FAILED);
        Instantiate(effect, transform.position, Quaternion.identity);
        // The failure effect appears at the ball's position, and the ball takes the failure
        // material.
        GetComponent<Renderer>().material = Resources.Load<Material>(Define.MAT_BALL_FAILED);

        Singleton<GameManager>.Instance.OnFailed();
    }

    /// <summary>
    /// 床、下の固い部品の上、同じ高さの橋の上なら支えられる
    /// </summary>
    public static bool IsHeld(int x, int y, int h)
    {
        var gm = Singleton<GameManager>.Instance;
        // The floor only supports at height 0, and only where IsFloor allows.
        if (h == 0 && gm.IsFloor(x, y))
        {
            return true;
        }

        var below = gm.GetParts(x, y, h - 1);
        if (below != null && IsSolid(below))
        {
            return true;
        }

        var here = gm.GetParts(x, y, h);
        // A bridge supports at its own height, not from below.
        return here != null && here.Parts == Define.Parts.Bridge;
    }

    /// <summary>
    /// 矢印・コンベア・スイッチ・橋は平たいので上を転がる。開いたスイッチブロックは止めない
    /// </summary>
    public static bool IsSolid(GameManager.SetData data)
    {
        switch (data.Parts)
        {
            case Define.Parts.Arrow:
            case Define.Parts.Dash:
            case Define.Parts.Switch:
            case Define.Parts.Bridge:
                return false;
        }

        // Parts other than the flat ones block unless their object carries an open
        // PartsSwitchBlock; a part with no object counts as solid.
        var block = data.Object != null ? data.Object.GetComponent<PartsSwitchBlock>() : null;
        return block == null || !block.IsOpen;
    }

    private static bool IsShut(PartsGoal goal)
    {
        var block = goal.GetComponent<PartsSwitchBlock>();
        // Plain goals, which have no switch block, are never shut.
        return block != null && !block.IsOpen;
    }

    public static void Step(Define.Direction dir, ref int x, ref int y)
    {
        // Up increases y and Right increases x. A direction not listed leaves the cell unchanged.
        switch (dir)
        {
            case Define.Direction.Down: --y; break;
            case Define.Direction.Up: ++y; break;
            case Define.Direction.Left: --x; break;
            case Define.Direction.Right: ++x; break;
        }
    }
}
