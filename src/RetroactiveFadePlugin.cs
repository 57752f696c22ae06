/*
 * Hooks FadeObject.Start so every chest or terminal fade gets a Fader bound to it after the
 * original Start has run. It also tracks whether the first local user holds the price-lowering
 * DLC2 item or a usable multishop card, and keeps that in two static flags that Fader reads.
 * Whenever either flag changes, or the multishop setting changes, every Fader is asked to refresh.
 * The compatibility patches are applied only when that plugin is loaded.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using MonoMod.RuntimeDetour;
using RetroactiveMacro;
using RoR2;
using SSM24.FadeEmptyChests;
using System;

namespace RetroactiveFade
{
    [BepInDependency("com.SSM24.FadeEmptyChests", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("Onyx.RetroactiveMacro", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency(WolfoCompat.GUID, BepInDependency.DependencyFlags.SoftDependency)]
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class RetroactiveFadePlugin : BaseUnityPlugin
    {
        public const string PluginAuthor = "BriviTo";
        public const string PluginName = "RetroactiveFade";
        public const string PluginGUID = PluginAuthor + "." + PluginName;
        public const string PluginVersion = "1.2.0";

        internal static ManualLogSource log;

        internal static bool hasSaleStar;
        internal static bool hasCard;

        void Awake()
        {
            log = Logger;

            // The detour sends every FadeObject.Start call through FadeObject_Start, which has to
            // invoke orig itself for the original setup to happen.
            new Hook(
                AccessTools.Method(typeof(FadeObject), "Start"),
                new Action<Action<FadeObject>, FadeObject>(FadeObject_Start)
            );

            Inventory.onInventoryChangedGlobal += OnInventoryChanged;
            // Both flags are cleared without refreshing, so faders bound later in the new run
            // start out faded until the inventory reports otherwise.
            Run.onRunStartGlobal += (_) => hasSaleStar = hasCard = false;
            FadeEmptyChests.ShouldApplyToMultishops.SettingChanged += (_, _) => Fader.RefreshAll();

            if (WolfoCompat.Enabled)
            {
                WolfoCompat.Init();
            }
        }

        static void FadeObject_Start(Action<FadeObject> orig, FadeObject self)
        {
            // A further FadeObject on an object already bound is dropped and the existing fade refreshed.
            if (self.TryGetComponent<Fader>(out var fader) && fader.fade)
            {
                // Destroy only takes effect at the end of the frame, so the renderer list is
                // emptied first to leave the extra FadeObject nothing to act on in the meantime.
                self.renderers = Array.Empty<UnityEngine.Renderer>();
                UnityEngine.Object.Destroy(self);
                fader.Refresh();
                return;
            }

            orig(self);

            // A Fader that exists but has no fade yet is reused, so one object never gets a second
            // Fader.
            fader ??= self.gameObject.AddComponent<Fader>();
            fader.Bind(self);
        }

        static void OnInventoryChanged(Inventory inventory)
        {
            // Inventory changes from anyone but the first local user's master, or from before a
            // master exists, are ignored.
            var master = LocalUserManager.GetFirstLocalUser()?.cachedMaster;
            if (!master || master.inventory != inventory)
            {
                return;
            }

            bool saleStar = inventory.GetItemCountEffective(DLC2Content.Items.LowerPricedChests) > 0;
            bool card = HasCard(inventory);

            // When neither flag changed, the refresh is skipped, since every Fader would keep its
            // current target anyway.
            if (saleStar == hasSaleStar && card == hasCard)
            {
                return;
            }

            hasSaleStar = saleStar;
            hasCard = card;
            Fader.RefreshAll();
        }

        static bool HasCard(Inventory inventory)
        {
            var index = DLC1Content.Equipment.MultiShopCard.equipmentIndex;

            // Every slot is checked in every equipment set, so 2 slots with 2 sets means 4
            // locations.
            for (uint slot = 0; slot < inventory.GetEquipmentSlotCount(); slot++)
            {
                for (uint set = 0; set < inventory.GetEquipmentSetCount(); set++)
                {
                    var location = new EquipmentLocation { slot = slot, set = set };
                    var state = inventory.GetEquipment(ref location);

                    // With QualityCompat enabled, the index goes through its GetBaseEquipmentIndex
                    // before the comparison.
                    var equipment = QualityCompat.enabled
                        ? QualityCompat.GetBaseEquipmentIndex(state.equipmentIndex)
                        : state.equipmentIndex;

                    // For example, a card with 0 charges and 0.3 seconds left until recharge
                    // counts, but one with 0 charges and 2 seconds left does not.
                    if (equipment == index)
                    {
                        // A card counts if it has charges or is about to recharge.
                        if (state.charges > 0 || state.chargeFinishTime.timeUntil < 0.5f)
                        {
                            return true;
                        }
                    }
                }
            }

            // This is also reached when the inventory has no equipment slots.
            return false;
        }
    }
}
