// Test helper: the game as the host starts it, with the save file in a folder of the test run's own.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Play
{
    public static readonly string SaveDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);

    static Play()
    {
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", SaveDir);
    }

    /// <summary>Starts the game at its title, with no save file unless keepSave.</summary>
    public static Host Start(bool keepSave = false)
    {
        Directory.CreateDirectory(SaveDir);
        if (!keepSave) File.Delete(Path.Combine(SaveDir, "savedata.bin"));
        var host = new Host();
        host.Start();
        return host;
    }

    public static void Do(this Host host, params string[] commands)
    {
        foreach (var c in commands) host.Run(c);
    }

    /// <summary>The save data as written to the save file.</summary>
    public static SaveManager.SaveData SaveFile() => JsonUtility.FromJson<SaveManager.SaveData>(File.ReadAllText(Define.SAVE_FILE));

    public static int Count(string line) => Engine.Log.Count(l => l == line);

    public static bool Logged(string start) => Engine.Log.Any(l => l != null && l.StartsWith(start));
}

public static class Game
{
    public static GameManager Manager => UnityEngine.Object.FindObjectOfType<GameManager>();

    /// <summary>Opens the game scene at a world or bonus stage, as stage select does, and waits for the fade-in.</summary>
    public static void Open(int no)
    {
        GameManager.NextStageNo = no;
        UnityEngine.SceneManagement.SceneManager.LoadScene("game");
        Host.Frames(60);
    }

    /// <summary>The bonus stages' answers, which the game does not ship.</summary>
    public static ClearAsset BonusAnswers => JsonUtility.FromJson<ClearAsset>(System.IO.File.ReadAllText("bonus_clear.json"));

    /// <summary>Puts the answer's parts, as ClearAsset.Load does.</summary>
    public static void PutAnswer(ClearAsset.ClearData answer)
    {
        var fixedParts = GameObject.Find(Define.GO_NAME_PARTS_FIXED);
        foreach (var p in answer.Parts)
        {
            var comp = PartsBase.Create(p.Parts, p.x, p.y, p.h, p.Dir);
            comp.transform.SetParent(fixedParts.transform, true);
            Manager.AddObjectForce(comp);
        }
        Host.Frames(1);
    }

    /// <summary>Starts the ball and runs until the clear or the failed dialog opens; true on clear.</summary>
    public static bool Roll(int seconds = 8)
    {
        Manager.StartBall();
        for (var i = 0; i < seconds * 60; i++)
        {
            Host.Frames(1);
            if (Manager.ClearObject.gameObject.activeSelf) return true;
            if (Manager.FailedObject.gameObject.activeSelf) return false;
        }
        throw new System.TimeoutException("the ball neither cleared nor failed");
    }
}

public static class Scene
{
    public static GameObject Find(string path) => GameObject.Find(path);

    public static bool Active(string path) => GameObject.Find(path) != null;

    public static string Text(string path) => GameObject.Find(path).GetComponent<UnityEngine.UI.Text>().text;

    public static bool Interactable(string path)
    {
        var b = GameObject.Find(path).GetComponent<UnityEngine.UI.Button>();
        return b.interactable && b.enabled;
    }

    /// <summary>From the title through stage select into a world, as a player goes.</summary>
    public static void ToWorld(Host host, int world)
    {
        host.Do("click Title/Start", "wait 2");
        Game.Open(world);
    }

    public static void SaveTutorialsDone()
    {
        var save = Singleton<SaveManager>.Instance;
        save.Config.IsTutorial1 = save.Config.IsTutorial2 = true;
        save.Save();
    }
}

public static class Board
{
    /// <summary>A part put as a player's decided part.</summary>
    public static void Put(Define.Parts kind, int x, int y, int h, Define.Direction dir)
    {
        var comp = PartsBase.Create(kind, x, y, h, dir);
        comp.transform.SetParent(GameObject.Find(Define.GO_NAME_PARTS_FIXED).transform, true);
        Game.Manager.AddObject(comp.SetData);
        Host.Frames(1);
    }

    /// <summary>Starts the ball and lists the cells and directions "x,y,hD" it is in, in turn, until a dialog opens.</summary>
    public static string Trace()
    {
        Game.Manager.StartBall();
        var cells = new System.Collections.Generic.List<string>();
        for (var i = 0; i < 600 && !Game.Manager.ClearObject.gameObject.activeSelf && !Game.Manager.FailedObject.gameObject.activeSelf; i++)
        {
            var ball = UnityEngine.Object.FindObjectOfType<Ball>();
            var cell = ball.X + "," + ball.Y + "," + ball.H + ball.Dir.ToString()[0];
            if (cells.Count == 0 || cells[cells.Count - 1] != cell) cells.Add(cell);
            Host.Frames(1);
        }
        return string.Join(" ", cells) + (Game.Manager.ClearObject.gameObject.activeSelf ? " clear" : " failed");
    }
}

public static class Hierarchy
{
    public static T GetComponentInChildrenOf<T>(this GameObject go) where T : class
    {
        foreach (Transform child in go.transform)
        {
            var c = child.gameObject.GetComponent<T>() ?? child.gameObject.GetComponentInChildrenOf<T>();
            if (c != null) return c;
        }
        return null;
    }
}
