/*
 * Each test builds a Session, which resets P, writes any config file, spawns a player holding the
 * revolver, adds the plug-in and runs one frame. The test then drives it with keys, clicks, slot
 * switches, enemies and waits. It asserts on the captured console log, the drawn screen lines, the
 * game's P and the gun's slot or weapon. Dispose unloads the plug-in and destroys the player and
 * enemies so the static engine state is fresh for the next test.
 */
using HarmonyLib;
using UnityEngine;
using Xunit;

public class PluginTests
{
    [Fact]
    public void Load_BindsPatchesAndLogsTheLoadedLine()
    {
        using var s = new Session();
        Assert.Contains("weapon patches installed", s.Log);
        Assert.Contains("loaded. Enter opens the menu. P integration: True", s.Log);
    }

    [Fact]
    public void Menu_OpensWithEnter_ClosesWithEnterXAndCloseMenu()
    {
        using var s = new Session();
        Assert.DoesNotContain("SUBSCRIPTION PLANS", s.Screen);
        s.Enter();
        // Status reads the line three below each plan's name, so this checks that all three plans
        // start expired.
        Assert.Equal(new[] { "EXPIRED", "EXPIRED", "EXPIRED" }, new[] { s.Status("SHOTGUN+"), s.Status("PREMIUM+"), s.Status("DELUXE+") });
        Assert.Contains("Ad-free swapping window: 00:00", s.Screen);
        Assert.Contains("BOSS SURCHARGE: ALWAYS ENABLED", s.Screen);
        s.Click("X");
        Assert.DoesNotContain("SUBSCRIPTION PLANS", s.Screen);
        s.Enter();
        s.Click("CLOSE MENU");
        Assert.DoesNotContain("SUBSCRIPTION PLANS", s.Screen);
        s.Enter();
        s.Enter();
        Assert.DoesNotContain("SUBSCRIPTION PLANS", s.Screen);
    }

    [Fact]
    public void Balance_IsTheGamesP()
    {
        using var s = new Session(5000);
        s.Enter();
        Assert.Contains("5,000 P", s.Screen);
    }

    [Fact]
    public void Purchase_TakesThePriceAndStartsThePlan()
    {
        using var s = new Session(5000);
        s.Enter();
        s.Buy("PREMIUM+");
        // 5000 − 3001 shows PREMIUM+ costs 1999 P; 09:59 follows because the click's 0.2 s of
        // frames have already run on the new plan.
        Assert.Equal(3001, GameProgressSaver.GetMoney());
        Assert.Equal("ACTIVE 09:59", s.Status("PREMIUM+"));
        Assert.Contains("PURCHASE COMPLETE", s.Log);
        Assert.Contains("[3] RENEW SUBSCRIPTION", s.Screen);
    }

    [Fact]
    public void Purchase_Rules_TooLittleP_Renewal_ConfigPrice_NotDuringAnAd()
    {
        // The config sets SHOTGUN+ to 10 P and plan length to 100 s; 998 P is below PREMIUM+'s
        // 1999.
        using var s = new Session(998, "[Prices]\nShotgun = 10\n# a comment\n[Timers]\nSubscriptionSeconds = 100\n");
        s.Enter();
        s.Buy("PREMIUM+");
        Assert.Equal(998, GameProgressSaver.GetMoney());
        Assert.Equal("EXPIRED", s.Status("PREMIUM+"));
        Assert.Contains("INSUFFICIENT P", s.Log);

        s.Buy("SHOTGUN+");
        Assert.Equal(988, GameProgressSaver.GetMoney());
        s.Wait(50f);
        // Renewing at 50 s resets the time to 100 s minus the click's 0.2 s, giving 01:39 rather
        // than a sum. It charges 10 more, leaving 978.
        s.Buy("SHOTGUN+");
        Assert.Equal("ACTIVE 01:39", s.Status("SHOTGUN+"));

        s.Click("WATCH A FAKE");
        s.Buy("SHOTGUN+");
        // Still 978 after the renewal's charge: the buy during the ad took nothing.
        Assert.Equal(978, GameProgressSaver.GetMoney());
    }

    [Fact]
    public void SlotLock_SkipsLockedSwitchesWithANotice()
    {
        using var s = new Session(5000);
        Assert.Equal(1, s.Slot(2));
        Assert.Contains("WEAPON LOCKED", s.Log);
    }

    [Fact]
    public void SlotLock_Rules_FreeSlots_HigherPlanCoversLower()
    {
        using var s = new Session(5000);
        // Slots 0, 1 and 6 are free without a plan. Under PREMIUM+, slot 5 stays locked, so the
        // switch leaves the gun on 4.
        Assert.Equal(new[] { 0, 1, 6 }, new[] { s.Slot(0), s.Slot(1), s.Slot(6) });
        s.Enter();
        s.Buy("PREMIUM+");
        Assert.Equal(new[] { 2, 3, 4, 4 }, new[] { s.Slot(2), s.Slot(3), s.Slot(4), s.Slot(5) });
        s.Buy("DELUXE+");
        Assert.Equal(5, s.Slot(5));
    }

    [Fact]
    public void ForcedWeapon_TierComesFromTheName()
    {
        using var s = new Session(5000);
        s.Gun.ForceWeapon(new GameObject("Pistol of nothing"), false);
        Assert.Equal("Pistol of nothing", s.Gun.currentWeapon.name);
        s.Enter();
        s.Buy("PREMIUM+");
        s.Gun.ForceWeapon(new GameObject("Railcannon"), false);
        s.Gun.ForceWeapon(new GameObject("RocketLauncher"), false);
        // Under PREMIUM+ a Railcannon is accepted but a RocketLauncher is refused, so the
        // Railcannon stays held.
        Assert.Equal("Railcannon", s.Gun.currentWeapon.name);
    }

    [Fact]
    public void PlanTime_RunsDuringPlayOnly_AndExpiryReturnsToSlot1()
    {
        using var s = new Session(5000);
        s.Enter();
        s.Buy("SHOTGUN+");
        s.Slot(2);
        Time.timeScale = 0f;
        // With timeScale at 0, these 700 s don't count against the plan.
        s.Wait(700f);
        Time.timeScale = 1f;
        s.Click("WATCH A FAKE");
        s.Wait(4f);
        // 0.2 + 4 s of the 5 s ad have passed and the plan still shows 09:59, so plan time stops
        // while the ad runs.
        Assert.Equal("ACTIVE 09:59", s.Status("SHOTGUN+"));
        Assert.Equal(2, s.Gun.currentSlotIndex);
        // About 0.8 s of ad remain, then the plan's 599.8 s run out well within 605 s.
        s.Wait(605f);
        Assert.Equal("EXPIRED", s.Status("SHOTGUN+"));
        Assert.Equal(1, s.Gun.currentSlotIndex);
        Assert.Contains("SUBSCRIPTION EXPIRED. REVOLVER TIER RESTORED.", s.Log);
    }

    [Fact]
    public void PlanTime_StopsBetweenLevels_AndTheNextLevelsGunIsChecked()
    {
        using var s = new Session(5000);
        s.Enter();
        s.Buy("SHOTGUN+");
        s.EndLevel();
        // With no player in the level, these 700 s don't count.
        s.Wait(700f);
        Assert.Equal("ACTIVE 09:59", s.Status("SHOTGUN+"));
        s.Spawn();
        s.Slot(2);
        // The second level's gun, switched to slot 2 under the plan, is sent back to slot 1 at
        // expiry.
        s.Wait(600f);
        Assert.Equal(1, s.Gun.currentSlotIndex);
    }

    [Fact]
    public void Ad_CountsDownInUnscaledTime_ThenOpensTheSwapWindow()
    {
        using var s = new Session();
        s.Enter();
        s.Click("WATCH A FAKE 5 SECOND AD");
        Assert.Contains(s.Screen, l => l.EndsWith("AD ENDS IN 5 SECONDS"));
        Time.timeScale = 0f;
        // The ad finishes although timeScale is 0, so it runs on unscaled time.
        s.Wait(5f);
        Assert.Contains("AD COMPLETE", s.Log);
        Assert.DoesNotContain(s.Screen, l => l.Contains("AD ENDS IN"));
        Assert.Contains("Ad-free swapping window: 00:30", s.Screen);
    }

    [Fact]
    public void BossSurcharge_ExpiresEveryPlanOnTheFirstAppearance()
    {
        using var s = new Session(9000);
        s.Enter();
        s.Buy("SHOTGUN+");
        s.Buy("DELUXE+");
        s.Enemy("Arena_Boss");
        Assert.Equal(new[] { "EXPIRED", "EXPIRED" }, new[] { s.Status("SHOTGUN+"), s.Status("DELUXE+") });
        Assert.Contains("BOSS SURCHARGE! ALL SUBSCRIPTIONS EXPIRED.", s.Log);
    }

    [Fact]
    public void BossSurcharge_Rules_StayingBossInactiveBossAndPlainEnemy()
    {
        using var s = new Session(9000);
        // Neither an inactive boss nor an enemy without "boss" in its name expires the plan.
        s.Enemy("BigBOSS", active: false);
        s.Enemy("Filth");
        s.Enter();
        s.Buy("SHOTGUN+");
        s.Wait(3f);
        // 0.2 + 3 s run, 596.8 s left, shown as 09:56.
        Assert.Equal("ACTIVE 09:56", s.Status("SHOTGUN+"));

        s.Enemy("Boss");
        s.Buy("SHOTGUN+");
        s.Wait(5f);
        // The plan bought after Boss appeared loses only 5.2 s, so a boss that stays doesn't
        // expire plans again.
        Assert.Equal("ACTIVE 09:54", s.Status("SHOTGUN+"));
    }

    [Fact]
    public void DamageLimit_PromptOpensOnce_PaidOnlyWithEnoughP()
    {
        using var s = new Session(400);
        var boss = s.Enemy("Boss");
        Assert.Contains("DAMAGE LIMIT REACHED", s.Screen);
        // 400 P is below the 499 price, so the prompt stays; after adding 100, paying leaves 1.
        s.Click("PAY 499 P TO DISMISS");
        Assert.Contains("DAMAGE LIMIT REACHED", s.Screen);
        GameProgressSaver.AddMoney(100);
        s.Click("PAY 499 P TO DISMISS");
        Assert.DoesNotContain("DAMAGE LIMIT REACHED", s.Screen);
        Assert.Equal(1, GameProgressSaver.GetMoney());

        UnityEngine.Object.Destroy(boss);
        s.Wait(2.5f);
        s.Enemy("Boss");
        // A later boss doesn't bring the prompt back.
        Assert.DoesNotContain("DAMAGE LIMIT REACHED", s.Screen);
    }

    [Fact]
    public void DamageLimit_WatchingTheAdDismissesIt()
    {
        using var s = new Session();
        s.Enemy("Boss");
        s.Click("WATCH FREE FAKE AD TO DISMISS");
        Assert.DoesNotContain("DAMAGE LIMIT REACHED", s.Screen);
        Assert.Contains(s.Screen, l => l.Contains("AD ENDS IN"));
    }

    [Fact]
    public void Notices_ShowForFiveSeconds_AdvertStays()
    {
        using var s = new Session();
        s.Slot(2);
        s.Wait(4.8f);
        Assert.Contains("WEAPON LOCKED. PLEASE UPGRADE TO ULTRAKILL+.", s.Screen);
        // 4.8 s in, the notice still shows; at 5.1 s it is gone.
        s.Wait(0.3f);
        Assert.DoesNotContain("WEAPON LOCKED. PLEASE UPGRADE TO ULTRAKILL+.", s.Screen);
        Assert.Contains("BUY PREMIUM", s.Screen);
    }

    [Fact]
    public void Unload_RemovesOnlyThisPluginsPatches()
    {
        using var s = new Session();
        var other = new Harmony("another.mod");
        // This prefix returns false, which makes Harmony skip ForceWeapon, so the weapon can't
        // change while it holds.
        other.Patch(AccessTools.Method(typeof(GunControl), "ForceWeapon"), prefix: new HarmonyMethod(typeof(PluginTests), nameof(KeepWeapon)));
        try
        {
            s.Unload();
            // With this plug-in's patches gone, slot 2 is no longer locked, while the other mod's
            // prefix still keeps the revolver.
            Assert.Equal(2, s.Slot(2));
            s.Gun.ForceWeapon(new GameObject("Shotgun"), false);
            Assert.Equal("Revolver", s.Gun.currentWeapon.name);
        }
        finally { other.UnpatchAll(other.Id); }
    }

    static bool KeepWeapon() => false;
}
