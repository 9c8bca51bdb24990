// Stand-in for the game (Assembly-CSharp.dll), not the game itself: only the classes and members
// that the plug-in finds by reflection. P is kept in memory; the weapons are plain objects.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class GameProgressSaver
{
    static int money;
    public static int GetMoney() => money;
    /// <summary>A negative amount takes P away.</summary>
    public static void AddMoney(int amount) { money += amount; }
}

public class GunControl : MonoBehaviour
{
    public int currentSlotIndex;
    public List<GameObject> slot1 = new List<GameObject>();
    public GameObject currentWeapon;

    // Not inlined, so that the plug-in's Harmony prefixes hold wherever these are called from.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SwitchWeapon(int targetSlotIndex, int variation, bool quiet, bool force, bool instant) { currentSlotIndex = targetSlotIndex; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ForceWeapon(GameObject weapon, bool quiet) { currentWeapon = weapon; }
}

public class EnemyIdentifier : MonoBehaviour { }
