using System;
using System.IO;
using System.Linq;
using ULTRAKILLPlus;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One play session as the example runs it: a player holding the revolver in slot 1, the given P,
/// an optional config file, then the plug-in added as the loader does. Dispose unloads it all.
/// </summary>
sealed class Session : IDisposable
{
    const string ConfigPath = "BepInEx/config/parody.ultrakill.plus.cfg";
    public GunControl Gun { get; private set; }
    GameObject player;
    readonly GameObject loader;
    readonly StringWriter log = new StringWriter();
    readonly TextWriter console = Console.Out;

    public Session(int money = 0, string config = null)
    {
        GameProgressSaver.AddMoney(money - GameProgressSaver.GetMoney());
        Time.timeScale = 1f;
        if (config != null) { Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath)); File.WriteAllText(ConfigPath, config); }
        Console.SetOut(log);
        Spawn();
        loader = new GameObject("Loader");
        loader.AddComponent<Plugin>();
        Wait(0.1f);
    }

    public string Log => log.ToString();
    public string[] Screen => EngineHost.LastScreen.ToArray();
    public void Wait(float seconds) { for (float t = 0f; t < seconds - 0.001f; t += 0.1f) EngineHost.RunFrame(0.1f); }
    public void Enter() { EngineHost.Press(KeyCode.Return); Wait(0.1f); }
    /// <summary>Clicks the first button whose text starts with <paramref name="text"/>, after the
    /// line <paramref name="after"/> when one is given, then draws the screen once more.</summary>
    public void Click(string text, string after = null)
    {
        var lines = Screen.ToList();
        int from = after == null ? 0 : lines.IndexOf(after);
        string button = lines.Skip(from).First(l => l.StartsWith("[") && l.Substring(l.IndexOf(']') + 2).StartsWith(text));
        EngineHost.Click(int.Parse(button.Substring(1, button.IndexOf(']') - 1)));
        Wait(0.2f);
    }
    public void Buy(string plan) => Click("", plan);
    /// <summary>The plan's status line: "ACTIVE mm:ss" or "EXPIRED".</summary>
    public string Status(string plan) => Screen[Array.IndexOf(Screen, plan) + 3];
    public int Slot(int slot) { Gun.SwitchWeapon(slot, 0, false, false, false); return Gun.currentSlotIndex; }
    /// <summary>An enemy appears, then play runs long enough for the plug-in's next boss check.</summary>
    public GameObject Enemy(string name, bool active = true)
    {
        var enemy = new GameObject(name);
        enemy.SetActive(active);
        enemy.AddComponent<EnemyIdentifier>();
        Wait(2.5f);
        return enemy;
    }
    /// <summary>The level ends: the player and its gun are destroyed.</summary>
    public void EndLevel() => Object.Destroy(player);
    /// <summary>A level starts: a new player holding the revolver in slot 1.</summary>
    public void Spawn()
    {
        player = new GameObject("Player");
        Gun = player.AddComponent<GunControl>();
        Gun.slot1.Add(new GameObject("Revolver"));
        Gun.currentSlotIndex = 1;
        Gun.currentWeapon = Gun.slot1[0];
    }
    public void Unload() => Object.Destroy(loader);

    public void Dispose()
    {
        Unload();
        Object.Destroy(player);
        foreach (var enemy in Object.FindObjectsOfType(typeof(EnemyIdentifier))) Object.Destroy(((Component)enemy).gameObject);
        Console.SetOut(console);
        if (File.Exists(ConfigPath)) File.Delete(ConfigPath);
    }
}
