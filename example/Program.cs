// The start: does the mod loader's part (adds the Plugin component) and the player's part (one
// command a line from standard input), on the stand-ins in stubs/. One frame runs after each command.
using System;
using System.Globalization;
using ULTRAKILLPlus;
using UnityEngine;
using Object = UnityEngine.Object;

const float Frame = 0.1f;
var player = new GameObject("Player");
var gun = Arm(player);
var loader = new GameObject("BepInEx_Manager");
loader.AddComponent<Plugin>();

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    string arg = words.Length > 1 ? words[1] : "";
    float seconds = Frame;
    switch (words[0])
    {
        case "enter": EngineHost.Press(KeyCode.Return); break;
        case "click": EngineHost.Click(int.Parse(arg)); break;
        case "screen": break;
        case "slot": gun.SwitchWeapon(int.Parse(arg), 0, false, false, false); break;
        case "force": gun.ForceWeapon(new GameObject(arg), false); break;
        case "wait": seconds = float.Parse(arg, CultureInfo.InvariantCulture); break;
        case "pause": Time.timeScale = 0f; break;
        case "resume": Time.timeScale = 1f; break;
        case "money": GameProgressSaver.AddMoney(int.Parse(arg)); break;
        case "boss": new GameObject("Boss").AddComponent<EnemyIdentifier>(); break;
        case "level": Object.Destroy(player); player = new GameObject("Player"); gun = Arm(player); break;
        case "clear": foreach (var enemy in Object.FindObjectsOfType(typeof(EnemyIdentifier))) Object.Destroy(((Component)enemy).gameObject); break;
        default: Console.WriteLine("commands: enter, click N, screen, slot N, force NAME, wait S, pause, resume, money N, boss, clear, level"); continue;
    }
    for (float passed = 0f; passed < seconds - 0.001f; passed += Frame) EngineHost.RunFrame(Frame);
    if (words[0] == "screen") foreach (string drawn in EngineHost.LastScreen) Console.WriteLine(drawn);
    if (words[0] == "slot") Console.WriteLine("held slot: " + gun.currentSlotIndex);
    if (words[0] == "force") Console.WriteLine("held weapon: " + gun.currentWeapon?.name);
    if (words[0] == "money") Console.WriteLine("P: " + GameProgressSaver.GetMoney());
}
Object.Destroy(loader);
Console.WriteLine("plug-in unloaded");

// The level's player: its gun holds the revolver in slot 1. A new level destroys it and makes another.
static GunControl Arm(GameObject player)
{
    var gun = player.AddComponent<GunControl>();
    gun.slot1.Add(new GameObject("Revolver"));
    gun.currentSlotIndex = 1;
    gun.currentWeapon = gun.slot1[0];
    return gun;
}
