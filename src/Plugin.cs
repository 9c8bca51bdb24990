/*
 * Runs a parody "subscription" layer over the game: weapon slots 2 to 5 stay locked unless a timed
 * plan bought with the game's own P currency, or a post-ad swap window, is active. Awake binds
 * config and finds the game's GunControl and GameProgressSaver types by reflection, then installs
 * Harmony prefixes that veto weapon switches the current access level does not allow. Update
 * drives all timers, boss detection and correction of the held weapon, while OnGUI draws the shop
 * window, notices and fake ads. Purchases read and deduct P through reflected static methods and
 * grant a plan only after the new balance is confirmed.
 */
using BepInEx;
using BepInEx.Configuration;
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;
using HarmonyLib;

namespace ULTRAKILLPlus
{
    [BepInPlugin("parody.ultrakill.plus","ULTRAKILL+","0.1.0")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// The bool entries are forced to true by LockCorporateSettings after binding, so the saved
        /// file values for them are overwritten at each load.
        /// </summary>
        private ConfigEntry<bool> enabled, ads, bossChaos, damageLimit;
        private ConfigEntry<int> shotgunPrice, premiumPrice, deluxePrice, duration, adSeconds, swapWindow, upgradePrice;
        private bool menu, adShowing, damagePrompt, damageUsed, wasBoss;
        /// <summary>
        /// The plan timers and swapLeft are in scaled gameplay seconds; adLeft and noticeLeft count
        /// down in unscaled seconds so they still run while the game is paused.
        /// </summary>
        private float shotgunLeft, premiumLeft, deluxeLeft, adLeft, swapLeft, noticeLeft, lastBossCheck;
        private Type progressType, gunType;
        private UnityEngine.Object gun;
        private string notice = "Welcome to ULTRAKILL+. All charges are imaginary dollars paid in real game P.";
        private Rect window = new Rect(35f, 35f, 490f, 565f);
        /// <summary>
        /// Static handle the Harmony prefixes use to reach this instance, since prefixes must be
        /// static; it is null before Awake and after OnDestroy, and the prefixes then let every
        /// call through.
        /// </summary>
        private static Plugin activePlugin;
        private Harmony weaponHarmony;
        /// <summary>
        /// Set only around the plugin's own SwitchWeapon call so the prefixes do not block the
        /// corrective switch back to slot 1.
        /// </summary>
        private bool changingWeapon;
        private int? lastBalance;
        /// <summary>
        /// Starts at -1, which no access level equals, so the first CheckHeldWeapon after a reset
        /// always inspects the held weapon.
        /// </summary>
        private int previousAccess = -1;

        private int AccessLevel()
        {
            // With the plugin off, full access is reported so nothing is locked.
            if (enabled == null || !enabled.Value) return 3;
            // The highest active plan wins, and the swap window after an ad opens every tier. Tiers
            // are checked top-down because buying a lower plan never changes a higher plan's timer.
            if (deluxeLeft > 0 || swapLeft > 0) return 3;
            if (premiumLeft > 0) return 2;
            if (shotgunLeft > 0) return 1;
            return 0;
        }

        /// <summary>
        /// Slots 0, 1 and 6 are always free; 2 needs SHOTGUN+ or better, 3 and 4 need PREMIUM+, 5
        /// needs DELUXE+. Any other index is allowed. Example: with only premiumLeft running,
        /// access is 2, so slot 4 passes and slot 5 is refused.
        /// </summary>
        private bool CanUseSlot(int slot)
        {
            if (slot <= 1 || slot == 6) return true;
            int access = AccessLevel();
            if (slot == 2) return access >= 1;
            if (slot == 3 || slot == 4) return access >= 2;
            if (slot == 5) return access >= 3;
            return true;
        }

        /// <summary>
        /// Harmony fills targetSlotIndex from the patched method's parameter of the same name;
        /// returning false skips the original SwitchWeapon, so the weapon does not change.
        /// </summary>
        private static bool SwitchPrefix(int targetSlotIndex)
        {
            Plugin plugin = activePlugin;
            if (plugin == null || plugin.changingWeapon || plugin.CanUseSlot(targetSlotIndex)) return true;
            // The notice is only set when none is showing, so holding a locked key does not
            // restart the five second notice every frame.
            if (plugin.noticeLeft <= 0) plugin.Notify("WEAPON LOCKED. PLEASE UPGRADE TO ULTRAKILL+.");
            return false;
        }

        /// <summary>
        /// Covers weapons selected by object rather than by slot: the slot is inferred from the
        /// lowercase GameObject name. The checks run in order, so a name with both "shotgun" and
        /// "rocket" counts as slot 2. Names that match nothing get slot 0 and always pass.
        /// </summary>
        private static bool ForcePrefix(object __instance, GameObject weapon)
        {
            Plugin plugin = activePlugin;
            if (plugin == null || plugin.changingWeapon || weapon == null) return true;
            string name = weapon.name.ToLowerInvariant();
            int slot = 0;
            if (name.Contains("shotgun") || name.Contains("jackhammer")) slot = 2;
            else if (name.Contains("nailgun") || name.Contains("sawblade") || name.Contains("sawgun")) slot = 3;
            else if (name.Contains("railcannon") || name.Contains("railgun")) slot = 4;
            else if (name.Contains("rocket")) slot = 5;
            if (slot == 0 || plugin.CanUseSlot(slot)) return true;
            if (plugin.noticeLeft <= 0) plugin.Notify("WEAPON LOCKED. PLEASE UPGRADE TO ULTRAKILL+.");
            return false;
        }

        /// <summary>
        /// Patches are skipped entirely when GunControl was not found in Awake, and each target
        /// method is patched independently, so one missing method leaves the other lock working.
        /// </summary>
        private void InstallWeaponPatches()
        {
            try
            {
                if (gunType == null)
                {
                    Logger.LogWarning("GunControl not found; weapon restrictions inactive.");
                    return;
                }
                weaponHarmony = new Harmony("parody.ultrakill.plus.weaponlocks");
                var switchMethod = AccessTools.Method(gunType, "SwitchWeapon");
                // ForceWeapon is looked up only by the exact (GameObject, bool) signature; another
                // overload would not be patched.
                var forceMethod = AccessTools.Method(gunType, "ForceWeapon", new Type[] { typeof(GameObject), typeof(bool) });
                BindingFlags flags = BindingFlags.Static | BindingFlags.NonPublic;
                if (switchMethod != null)
                    weaponHarmony.Patch(switchMethod, prefix: new HarmonyMethod(typeof(Plugin).GetMethod("SwitchPrefix", flags)));
                else
                    Logger.LogWarning("SwitchWeapon not found; restriction patch incomplete.");
                if (forceMethod != null)
                    weaponHarmony.Patch(forceMethod, prefix: new HarmonyMethod(typeof(Plugin).GetMethod("ForcePrefix", flags)));
                else
                    Logger.LogWarning("ForceWeapon not found; alternate weapon selection may bypass restrictions.");
                Logger.LogInfo("ULTRAKILL+  weapon patches installed.");
            }
            catch (Exception e) { Logger.LogError("Weapon patch failed: " + e); }
        }

        /// <summary>
        /// Only runs when the access level differs from the last seen one, so it acts once per plan
        /// change rather than every frame. If the slot in currentSlotIndex is no longer allowed and
        /// slot1 holds at least one weapon, it switches to slot 1 through reflection.
        /// </summary>
        private void CheckHeldWeapon()
        {
            if (gun == null || gunType == null) return;
            int access = AccessLevel();
            if (access == previousAccess) return;
            previousAccess = access;
            try
            {
                object currentObj = Member(gun, "currentSlotIndex");
                int current;
                if (currentObj is int c)
                {
                    current = c;
                    // A non-int currentSlotIndex, or a slot that is still allowed, ends the check;
                    // previousAccess is already updated, so it is not retried until access changes
                    // again.
                    if (CanUseSlot(current)) return;
                }
                else return;

                var slot1 = Member(gun, "slot1") as System.Collections.IList;
                if (slot1 == null || slot1.Count == 0) return;
                var switchMethod = AccessTools.Method(gunType, "SwitchWeapon");
                if (switchMethod == null) return;
                changingWeapon = true;
                // changingWeapon is raised first so SwitchPrefix lets this switch through; the
                // finally block lowers it even if Invoke throws.
                switchMethod.Invoke(gun, new object[] { 1, 0, false, false, false });
                if (noticeLeft <= 0) Notify("SUBSCRIPTION EXPIRED. REVOLVER TIER RESTORED.");
            }
            catch (Exception e) { Logger.LogWarning("Could not correct held weapon: " + e.Message); }
            finally { changingWeapon = false; }
        }

        /// <summary>
        /// Order matters here: entries must be bound before LockCorporateSettings writes them,
        /// gunType must be found before InstallWeaponPatches, and activePlugin must be set before
        /// any patched method can run.
        /// </summary>
        void Awake()
        {
            enabled = Config.Bind("General", "Enabled", true, "Master switch");
            ads = Config.Bind("Ads", "Enabled", true, "Show fictional advertisements");
            bossChaos = Config.Bind("Chaos", "EarlyExpiryOnBoss", false, "Optional early expiration on boss encounter");
            damageLimit = Config.Bind("Chaos", "DailyDamageLimit", false, "Optional once-per-level interruption");
            shotgunPrice = Config.Bind<int>("Prices","Shotgun",999,"P cost");
            premiumPrice = Config.Bind<int>("Prices","Premium",1999,"P cost");
            deluxePrice = Config.Bind<int>("Prices","Deluxe",2999,"P cost");
            upgradePrice = Config.Bind<int>("Prices","DamageLimitUpgrade",499,"P cost");
            duration = Config.Bind<int>("Timers","SubscriptionSeconds",600,"Active gameplay seconds");
            adSeconds = Config.Bind<int>("Timers","AdSeconds",5,"Fake advertisement seconds");
            swapWindow = Config.Bind<int>("Timers","SwapWindowSeconds",30,"Swap grace period after advertisement");
            LockCorporateSettings();
            progressType = FindType("GameProgressSaver");
            gunType = FindType("GunControl");
            activePlugin = this;
            InstallWeaponPatches();
            Logger.LogInfo("ULTRAKILL+  loaded. Enter opens the menu. P integration: " + (progressType!=null));
        }
        /// <summary>
        /// Looks only inside the assembly named Assembly-CSharp; returns null if it is not loaded
        /// or lacks the type.
        /// </summary>
        Type FindType(string name){ var a=AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x=>x.GetName().Name=="Assembly-CSharp"); return a==null?null:a.GetType(name); }
        /// <summary>
        /// Accepts either an instance or a Type; for a Type the member is read statically. Fields
        /// are tried before properties, and null comes back when neither exists, which callers
        /// cannot tell apart from a null value.
        /// </summary>
        object Member(object obj,string name)
        {
            if(obj==null)return null; Type t=obj as Type ?? obj.GetType();
            var f=t.GetField(name,BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Static|BindingFlags.Instance); if(f!=null)return f.GetValue(obj is Type?null:obj);
            var p=t.GetProperty(name,BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Static|BindingFlags.Instance); return p==null?null:p.GetValue(obj is Type?null:obj,null);
        }
        /// <summary>
        /// Tries every static method with the given name and argument count in turn; a method that
        /// throws is skipped and the next one tried. Null means no call succeeded or the method
        /// returned nothing.
        /// </summary>
        object InvokeStatic(Type t,string name,params object[] args)
        {
            if(t==null)return null;
            foreach(var m in t.GetMethods(BindingFlags.Public|BindingFlags.Static|BindingFlags.NonPublic).Where(m=>m.Name==name&&m.GetParameters().Length==args.Length))
                try{return m.Invoke(null,args);}catch{}
            return null;
        }
        /// <summary>
        /// GetMoney is tried before GetPoints, and only an int result counts as a balance; anything
        /// else yields null, which callers treat as "balance unknown".
        /// </summary>
        private int? Balance()
        {
            if (progressType == null) progressType = FindType("GameProgressSaver");
            foreach (string method in new[] { "GetMoney", "GetPoints" })
            {
                object value = InvokeStatic(progressType, method);
                if (value is int i) return i;
            }
            return null;
        }
        /// <summary>
        /// Grants nothing unless the balance is readable, large enough and, after AddMoney with a
        /// negative amount, exactly lower by that amount. Example: balance 1500, cost 999, so the
        /// re-read must be 501; any other value, or an unreadable one, returns false.
        /// </summary>
        private bool Spend(int amount)
        {
            if (amount < 0) return false;
            int? before = Balance();
            if (before == null) { Notify("P API not found: purchase cancelled safely."); return false; }
            if (before.Value < amount) { Notify("INSUFFICIENT P. TRY BEING RICHER."); return false; }
            // A zero price succeeds without calling AddMoney.
            if (amount == 0) return true;
            InvokeStatic(progressType, "AddMoney", -amount);
            int? after = Balance();
            if (after != null && after.Value == before.Value - amount) return true;
            Notify("P deduction not confirmed. No subscription granted.");
            return false;
        }
        /// <summary>
        /// Every notice stays up for five unscaled seconds and is also written to the log.
        /// </summary>
        void Notify(string s){notice=s;noticeLeft=5f;Logger.LogInfo(s);}
        /// <summary>
        /// Purchases are refused while an ad runs. A successful buy sets the tier timer to the full
        /// duration instead of adding to it, so renewing with 120 seconds left gives 600 again, not
        /// 720.
        /// </summary>
        void Buy(int cost,int tier)
        {
            if(!enabled.Value||adShowing)return;
            if (Spend(cost))
            {
                float seconds = Math.Max(1,duration.Value);
                if(tier==1)shotgunLeft=seconds;if(tier==2)premiumLeft=seconds;if(tier==3)deluxeLeft=seconds;
                Notify("PURCHASE COMPLETE. THANK YOU FOR YOUR P.");
            }
        }
        /// <summary>
        /// Counts as playing only while a GunControl exists and time is not stopped, so pausing
        /// freezes plan timers.
        /// </summary>
        bool Playing(){return gun!=null&&Time.timeScale>.01f;}
        void LockCorporateSettings()
        {
            enabled.Value = true;
            ads.Value = true;
            bossChaos.Value = true;
            damageLimit.Value = true;
        }
        void Update()
        {
            if(Input.GetKeyDown(KeyCode.Return))menu=!menu;
            // Enter toggles the menu even when the plugin is off; clearing previousAccess makes
            // the held weapon be re-checked once it is switched back on.
            if(!enabled.Value){ previousAccess=-1; return; }
            if(gunType==null)gunType=FindType("GunControl");
            // The gun reference becomes null when its object is destroyed, such as on a level
            // change, and the next one found resets the once-per-level damage prompt and forces a
            // weapon re-check.
            if(gun==null&&gunType!=null){try{gun=UnityEngine.Object.FindObjectOfType(gunType);damageUsed=false;previousAccess=-1;}catch{}}
            float raw=Time.unscaledDeltaTime; if(noticeLeft>0)noticeLeft-=raw;
            if(adShowing)
            {
                // When the ad ends, the swap window opens with at least one second, which lifts
                // AccessLevel to 3 until it runs out.
                adLeft-=raw; if(adLeft<=0){adShowing=false;swapLeft=Math.Max(1,swapWindow.Value);Notify("AD COMPLETE. ENJOY LIMITED FREEDOM.");}
                // Returning here freezes plan timers, boss checks and weapon correction for the
                // whole ad.
                return;
            }
            if(!Playing())return;
            float dt=Time.deltaTime;
            shotgunLeft=Math.Max(0f,shotgunLeft-dt);premiumLeft=Math.Max(0f,premiumLeft-dt);deluxeLeft=Math.Max(0f,deluxeLeft-dt);swapLeft=Math.Max(0f,swapLeft-dt);
            // Boss scanning searches every enemy object, so it is throttled to once per two
            // seconds of game time.
            if(Time.time-lastBossCheck>2f){lastBossCheck=Time.time;CheckBoss();}
            CheckHeldWeapon();
        }
        /// <summary>
        /// Treats any active EnemyIdentifier whose GameObject name contains "boss", in any case, as
        /// a boss. Effects fire only on the frame the state goes from no boss to boss, tracked by
        /// wasBoss, so a long fight triggers them once. Any exception leaves boss false.
        /// </summary>
        void CheckBoss()
        {
            bool boss=false;
            try
            {
                Type enemyType=FindType("EnemyIdentifier");
                if(enemyType!=null)
                {
                    var arr=UnityEngine.Object.FindObjectsOfType(enemyType);
                    foreach(var o in arr){Component c=o as Component;if(c!=null&&c.gameObject.activeInHierarchy&&c.gameObject.name.IndexOf("boss",StringComparison.OrdinalIgnoreCase)>=0){boss=true;break;}}
                }
            }catch{}
            if(boss&&!wasBoss)
            {
                if(bossChaos.Value){shotgunLeft=0;premiumLeft=0;deluxeLeft=0;Notify("BOSS SURCHARGE! ALL SUBSCRIPTIONS EXPIRED.");}
                // Fires once a level: damageUsed is cleared when a level's GunControl is found. It
                // opens the menu so the prompt is visible.
                if(damageLimit.Value&&!damageUsed){damagePrompt=true;damageUsed=true;menu=true;}
            }
            wasBoss=boss;
        }
        /// <summary>
        /// Tries currentWeapon, then currentGun, and names the result by its GameObject when it is
        /// a Component or GameObject, else by ToString; lowercase so the substring checks below
        /// match.
        /// </summary>
        string HeldName()
        {
            if(gun==null)return "";
            object cw=Member(gun,"currentWeapon")??Member(gun,"currentGun");Component c=cw as Component;if(c!=null)return c.gameObject.name.ToLowerInvariant();
            GameObject g=cw as GameObject;if(g!=null)return g.name.ToLowerInvariant();
            return cw!=null?cw.ToString().ToLowerInvariant():"";
        }
        /// <summary>
        /// Decides from the plan timers directly, not from AccessLevel, so the ad swap window does
        /// not count here. It looks for a SwitchWeapon overload taking one int and switches to slot
        /// 1, noting the missing plan either way.
        /// </summary>
        void EnforceHeld()
        {
            string n=HeldName();if(string.IsNullOrEmpty(n))return;
            string required=null;bool allowed=true;
            if(n.Contains("shotgun")||n.Contains("jackhammer")){required="SHOTGUN+";allowed=shotgunLeft>0||premiumLeft>0||deluxeLeft>0;}
            else if(n.Contains("nailgun")||n.Contains("sawblade")||n.Contains("sawgun")||n.Contains("railcannon")||n.Contains("railgun")){required="PREMIUM+";allowed=premiumLeft>0||deluxeLeft>0;}
            else if(n.Contains("rocket")){required="DELUXE+";allowed=deluxeLeft>0;}
            if(allowed||required==null)return;
            var method=gunType?.GetMethods(BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance)
                .FirstOrDefault(m=>m.Name=="SwitchWeapon" && m.GetParameters().Length==1 && m.GetParameters()[0].ParameterType==typeof(int));
            if(method==null){if(noticeLeft<=0)Notify("YOU DO NOT OWN "+required+" CURRENTLY");return;}
            try{method.Invoke(gun,new object[]{1}); if(noticeLeft<=0)Notify("YOU DO NOT OWN "+required+" CURRENTLY");}
            catch(Exception e){Logger.LogWarning("Weapon switch failed: "+e.Message);}
        }
        /// <summary>
        /// Opens the menu too, so the ad box and the shop are shown together; the ad lasts at least
        /// one second.
        /// </summary>
        void BeginAd(){if(!ads.Value){Notify("Ads disabled in config.");return;}adShowing=true;adLeft=Math.Max(1,adSeconds.Value);menu=true;}
        /// <summary>
        /// Builds a 1x1 texture used as a flat color background for GUI styles.
        /// </summary>
        Texture2D Solid(Color color){var tex=new Texture2D(1,1);tex.SetPixel(0,0,color);tex.Apply();return tex;}
        /// <summary>
        /// Built once, on the first call; it has to run inside OnGUI because Unity only allows
        /// GUI.skin to be read there.
        /// </summary>
        void SetupStyles()
        {
            if(panelStyle!=null)return;
            darkTexture=Solid(new Color(.065f,.045f,.055f,.98f));cardTexture=Solid(new Color(.15f,.09f,.105f,.98f));redTexture=Solid(new Color(.62f,.12f,.16f,1f));
            panelStyle=new GUIStyle(GUI.skin.box); panelStyle.normal.background=darkTexture;panelStyle.padding=new RectOffset(12,12,12,12);
            cardStyle=new GUIStyle(GUI.skin.box); cardStyle.normal.background=cardTexture;cardStyle.padding=new RectOffset(14,14,12,12);cardStyle.margin=new RectOffset(0,0,5,7);
            titleStyle=new GUIStyle(GUI.skin.label);titleStyle.fontSize=27;titleStyle.fontStyle=FontStyle.Bold;titleStyle.normal.textColor=new Color(1f,.24f,.28f);
            headerStyle=new GUIStyle(GUI.skin.label);headerStyle.fontSize=15;headerStyle.fontStyle=FontStyle.Bold;headerStyle.normal.textColor=Color.white;
            subtitleStyle=new GUIStyle(GUI.skin.label);subtitleStyle.fontSize=11;subtitleStyle.normal.textColor=new Color(.72f,.62f,.63f);
            textStyle=new GUIStyle(GUI.skin.label);textStyle.fontSize=13;textStyle.wordWrap=true;textStyle.normal.textColor=Color.white;
            smallStyle=new GUIStyle(textStyle);smallStyle.fontSize=11;smallStyle.normal.textColor=new Color(.75f,.68f,.69f);
            priceStyle=new GUIStyle(textStyle);priceStyle.fontSize=18;priceStyle.fontStyle=FontStyle.Bold;priceStyle.normal.textColor=new Color(1f,.32f,.34f);
            buttonStyle=new GUIStyle(GUI.skin.button);buttonStyle.normal.background=redTexture;buttonStyle.hover.background=redTexture;buttonStyle.active.background=redTexture;buttonStyle.normal.textColor=Color.white;buttonStyle.hover.textColor=Color.white;buttonStyle.active.textColor=Color.white;buttonStyle.fontSize=13;buttonStyle.fontStyle=FontStyle.Bold;buttonStyle.padding=new RectOffset(10,10,10,10);buttonStyle.margin=new RectOffset(0,0,7,5);
            noticeStyle=new GUIStyle(GUI.skin.box);noticeStyle.normal.background=cardTexture;noticeStyle.normal.textColor=Color.white;noticeStyle.fontSize=13;noticeStyle.wordWrap=true;noticeStyle.alignment=TextAnchor.MiddleCenter;
        }
        void SetupPremiumPopup()
        {
            if(premiumPopupTitle!=null)return;
            SetupStyles();
            premiumPopupTitle=new GUIStyle(GUI.skin.label);premiumPopupTitle.fontSize=23;premiumPopupTitle.fontStyle=FontStyle.Bold;premiumPopupTitle.alignment=TextAnchor.MiddleCenter;premiumPopupTitle.normal.textColor=Color.white;
            premiumPopupSmall=new GUIStyle(GUI.skin.label);premiumPopupSmall.fontSize=11;premiumPopupSmall.alignment=TextAnchor.MiddleCenter;premiumPopupSmall.normal.textColor=new Color(.78f,.72f,.72f);
        }
        /// <summary>
        /// Draws a fixed 270 by 104 box 15 pixels from the bottom-right corner on every GUI pass.
        /// Example: on a 1920 by 1080 screen the box starts at x 1635, y 961. It is skipped when
        /// the screen is narrower than 140 or shorter than 124.
        /// </summary>
        void DrawPremiumPopup()
        {
            SetupPremiumPopup();
            const float w = 270f, h = 104f;
            float boxW = Mathf.Min(w,Screen.width-20), boxH=h;
            if(boxW<120f||Screen.height<boxH+20f)return;
            Rect box=new Rect(Screen.width-boxW-15f,Screen.height-boxH-15f,boxW,boxH);
            GUI.Box(box,"",cardStyle);
            GUI.Label(new Rect(box.x+8f,box.y+9f,boxW-16f,22f),"ULTRAKILL+  ADVERTISEMENT",subtitleStyle);
            GUI.Label(new Rect(box.x+8f,box.y+32f,boxW-16f,38f),"BUY PREMIUM",premiumPopupTitle);
            GUI.Label(new Rect(box.x+8f,box.y+72f,boxW-16f,20f),"click enter to continue",premiumPopupSmall);
        }
        /// <summary>
        /// Removes only this plugin's Harmony patches, clears the static handle only if it still
        /// points here, and destroys the textures made by Solid.
        /// </summary>
        void OnDestroy(){if(weaponHarmony!=null)weaponHarmony.UnpatchAll(weaponHarmony.Id);if(activePlugin==this)activePlugin=null;if(darkTexture!=null)UnityEngine.Object.Destroy(darkTexture);if(cardTexture!=null)UnityEngine.Object.Destroy(cardTexture);if(redTexture!=null)UnityEngine.Object.Destroy(redTexture);}

        void OnGUI()
        {
            SetupStyles();
            // A negative depth draws these elements in front of other GUI drawn at higher depth
            // values.
            GUI.depth=-100;
            DrawPremiumPopup();
            if(noticeLeft>0){float w=Mathf.Min(Screen.width-20f,560f);GUI.Box(new Rect(10f,Screen.height-65,w,52f),notice,noticeStyle);}
            if(adShowing)
            {
                float aw=Mathf.Min(Screen.width-20f,480f);
                GUI.Box(new Rect((Screen.width-aw)/2f,(Screen.height-170)/2f,aw,170),"ULTRAKILL+  SPONSORED INTERRUPTION\n\nBUY NOTHING. OWN NOTHING.\n\nAD ENDS IN "+Math.Ceiling(adLeft).ToString()+" SECONDS",noticeStyle);
            }
            if(!menu)return;
            float width=Mathf.Min(570f, Screen.width-20);
            float height=Mathf.Min(680f, Screen.height-20);
            if(width < 200f || height < 150f) return;
            // The window is resized to the screen each pass, then clamped so it cannot be dragged
            // off-screen; screens under 220 by 170 get no window.
            window.width=width;window.height=height;
            window.x=Mathf.Clamp(window.x,0,Screen.width-width);window.y=Mathf.Clamp(window.y,0,Screen.height-height);
            window=GUI.Window(938122,window,DrawWindow,"",panelStyle);
        }
        /// <summary>
        /// One plan card; the button calls Buy directly from the GUI pass, so a click while an ad
        /// runs does nothing.
        /// </summary>
        void SubscriptionCard(string name,string description,int cost,float remaining,int tier)
        {
            GUILayout.BeginVertical(cardStyle);
            GUILayout.Label(name,headerStyle);
            GUILayout.Label(description,smallStyle);
            GUILayout.BeginHorizontal();
            GUILayout.Label(cost.ToString("N0")+" P",priceStyle);
            GUILayout.FlexibleSpace();
            GUILayout.Label(remaining>0?"ACTIVE "+Format(remaining):"EXPIRED",smallStyle);
            GUILayout.EndHorizontal();
            if(GUILayout.Button(remaining>0?"RENEW SUBSCRIPTION":"PURCHASE LICENSE",buttonStyle))Buy(cost,tier);
            GUILayout.EndVertical();
        }
        private Vector2 scrollPosition;
        private GUIStyle panelStyle,cardStyle,titleStyle,subtitleStyle,textStyle,smallStyle,priceStyle,buttonStyle,noticeStyle,headerStyle,premiumPopupTitle,premiumPopupSmall;
        private Texture2D darkTexture,cardTexture,redTexture;
        void DrawWindow(int id)
        {
            GUI.Label(new Rect(18,8,350,38),"ULTRAKILL+",titleStyle);
            GUI.Label(new Rect(20,39,400,16),"CORPORATE GREED EDITION",subtitleStyle);
            if(GUI.Button(new Rect(window.width-47,12,30,30),"X",buttonStyle))menu=false;
            GUILayout.BeginArea(new Rect(15,63,window.width-30,window.height-78));
            scrollPosition=GUILayout.BeginScrollView(scrollPosition);
            GUILayout.Label("YOUR VIOLENCE. OUR REVENUE.",headerStyle);
            GUILayout.Space(7);
            GUILayout.BeginVertical(cardStyle);
            // Balance is read through reflection on every GUI pass the window is drawn.
            int? balance=Balance();
            GUILayout.Label("YOUR ACCOUNT BALANCE",smallStyle);
            GUILayout.Label(balance==null?"P BALANCE UNAVAILABLE":balance.Value.ToString("N0")+" P",priceStyle);
            GUILayout.Label("100 P = $1.00 (FICTIONAL CONVERSION ONLY)",smallStyle);
            GUILayout.EndVertical();GUILayout.Space(8);
            GUILayout.Label("SUBSCRIPTION PLANS",headerStyle);
            SubscriptionCard("SHOTGUN+","Your shotgun now requires a license. Obviously.",shotgunPrice.Value,shotgunLeft,1);
            SubscriptionCard("PREMIUM+","Premium weapon privileges for premium customers.",premiumPrice.Value,premiumLeft,2);
            SubscriptionCard("DELUXE+","The ultimate imaginary subscription.",deluxePrice.Value,deluxeLeft,3);
            GUILayout.Space(9);GUILayout.Label("SPONSORED CONTENT",headerStyle);
            GUILayout.BeginVertical(cardStyle);
            GUILayout.Label("FREE REVOLVER TIER: AD SUPPORTED",textStyle);
            GUILayout.Label("Ad-free swapping window: "+Format(swapLeft),smallStyle);
            if(GUILayout.Button("WATCH A FAKE "+adSeconds.Value.ToString()+" SECOND AD",buttonStyle))BeginAd();
            GUILayout.EndVertical();
            if(damagePrompt)
            {
                GUILayout.Space(8);GUILayout.Label("DAMAGE LIMIT REACHED",headerStyle);
                GUILayout.BeginVertical(cardStyle);
                GUILayout.Label("Congratulations! You have reached your fictional corporate damage allowance.",textStyle);
                // The && means Spend runs only on a click, and the prompt stays until the payment
                // is confirmed.
                if(GUILayout.Button("PAY "+upgradePrice.Value.ToString()+" P TO DISMISS",buttonStyle)&&Spend(upgradePrice.Value))damagePrompt=false;
                // This clears the prompt even when ads are disabled, since BeginAd then only shows
                // a notice.
                if(GUILayout.Button("WATCH FREE FAKE AD TO DISMISS",buttonStyle)){damagePrompt=false;BeginAd();}
                GUILayout.EndVertical();
            }
            GUILayout.Space(8);GUILayout.Label("CORPORATE SETTINGS",headerStyle);
            GUILayout.BeginVertical(cardStyle);
            GUILayout.Label("ULTRAKILL+: ALWAYS ENABLED",textStyle);
            GUILayout.Label("FAKE ADS: ALWAYS ENABLED",textStyle);
            GUILayout.Label("BOSS SURCHARGE: ALWAYS ENABLED",textStyle);
            GUILayout.Label("DAMAGE LIMIT: ALWAYS ENABLED",textStyle);
            GUILayout.EndVertical();
            GUILayout.Space(12);GUILayout.Label("ENTER: OPEN / CLOSE MENU",smallStyle);GUILayout.Label("NO REFUNDS. NO MERCY. NO REAL PAYMENTS.",smallStyle);
            GUILayout.Space(8);if(GUILayout.Button("CLOSE MENU",buttonStyle))menu=false;
            GUILayout.EndScrollView();
            GUILayout.EndArea();
            // The drag area is the header strip, stopping short of the close button so clicks on X
            // do not start a drag.
            GUI.DragWindow(new Rect(0,0,window.width-55,57));
        }
        /// <summary>
        /// Whole minutes and seconds, truncated: 75.9 gives "01:15" and 600 gives "10:00"; minutes
        /// above 99 show three digits.
        /// </summary>
        string Format(float s){int m=(int)(s/60);int sec=(int)(s%60);return m.ToString("00")+":"+sec.ToString("00");}
    }
}
