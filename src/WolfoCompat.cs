/*
 * Rewrites two methods of another plugin with IL hooks. The first is a Sale Star glow method,
 * which is made to also require that the object can be reopened. The second is a key reminder host
 * updater, whose stored Sale Star count is replaced by the amount the activator used. Patch logs a
 * warning and skips when reflection finds no target. Each manipulator logs a warning and leaves
 * the method unchanged when its IL pattern is not found.
 */
using HarmonyLib;
using Mono.Cecil.Cil;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using RetroactiveMacro;
using RoR2;
using System.Runtime.CompilerServices;
using WolfoQoL_Client;
using WolfoQoL_Client.Reminders;

namespace RetroactiveFade
{
    // Compatibility patches for Wolfo's QoL, applied only when it is loaded.
    internal static class WolfoCompat
    {
        public const string GUID = "Wolfo.WolfoQoL_Client";

        /// <summary>
        /// This checks the Chainloader's table of loaded plugins, so it can be called without
        /// touching any of that plugin's types.
        /// </summary>
        public static bool Enabled => BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey(GUID);

        /// <summary>
        /// Keeping Init from being inlined means the other plugin's types are only resolved when
        /// Init is actually called, which happens after Enabled has returned true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static void Init()
        {
            // Takes the first method in the nested type "<>c" whose name starts with
            // "<BiggerSaleStarRange>" and that has exactly two parameters.
            Patch(AccessTools.FirstMethod(
                AccessTools.Inner(typeof(VisualsMisc), "<>c"),
                m => m.Name.StartsWith("<BiggerSaleStarRange>") && m.GetParameters().Length == 2
            ), GlowOnlyOnReopenable);

            Patch(AccessTools.Method(
                typeof(Reminders_Treasure), "KeyReminderUpdater_Host"
            ), MessageOnlyWhenSpent);
        }

        static void Patch(System.Reflection.MethodInfo target, ILContext.Manipulator manipulator)
        {
            if (target == null)
            {
                RetroactiveFadePlugin.log.LogWarning(
                    $"Wolfo's QOL target for {manipulator.Method.Name} not found, skipping."
                );
                return;
            }

            new ILHook(target, manipulator);
        }

        static void GlowOnlyOnReopenable(ILContext il)
        {
            var c = new ILCursor(il);

            // Combines saleStarCompatible with whether the object can be reopened.
            int purchaseLoc = 0;
            // After a match, the cursor sits just past the saleStarCompatible load, so that bool
            // is on the stack, and purchaseLoc holds the local that supplied the
            // PurchaseInteraction.
            if (!c.TryGotoNext(MoveType.After,
                x => x.MatchLdloc(out purchaseLoc),
                x => x.MatchLdfld<PurchaseInteraction>(nameof(PurchaseInteraction.saleStarCompatible))))
            {
                RetroactiveFadePlugin.log.LogWarning(
                    $"{il.Method.Name}: IL match failed, Sale Star glow compat skipped."
                );
                return;
            }

            // The delegate takes the bool and the purchase and leaves a single bool where the
            // original value was. For example, with ChangeSaleStar on, a non-Sale-Star cost and no
            // roulette controller, the result is false.
            c.Emit(OpCodes.Ldloc, purchaseLoc);
            c.EmitDelegate<System.Func<bool, PurchaseInteraction, bool>>((bool compatible, PurchaseInteraction purchase) =>
                compatible && IsReopenable(purchase));
        }

        static void MessageOnlyWhenSpent(ILContext il)
        {
            var c = new ILCursor(il);

            int countLoc = 0;
            // Subtracts the activator's current Sale Star count from the stored count.
            if (!c.TryGotoNext(MoveType.After,
                x => x.MatchCallOrCallvirt<Inventory>(nameof(Inventory.GetItemCountEffective)),
                x => x.MatchStloc(out countLoc)) ||
                !c.TryGotoNext(MoveType.After,
                x => x.MatchCallOrCallvirt(out var m) && m.Name == "Invoke"))
            {
                RetroactiveFadePlugin.log.LogWarning(
                    $"{il.Method.Name}: IL match failed, Sale Star message compat skipped."
                );
                return;
            }

            // Argument slot 2 is treated as the activating Interactor. If the stored count is 3
            // and the activator now has 2, the local becomes 1.
            c.Emit(OpCodes.Ldloc, countLoc);
            c.Emit(OpCodes.Ldarg_2);
            c.EmitDelegate<System.Func<int, Interactor, int>>((int before, Interactor activator) =>
                before - activator.GetComponent<CharacterBody>()
                    .inventory.GetItemCountEffective(DLC2Content.Items.LowerPricedChests));
            // Writing back into the same local means any later code that reads countLoc sees the
            // difference, not the original count.
            c.Emit(OpCodes.Stloc, countLoc);
        }

        // Reopenable when the Sale Star change is off, the cost is Sale Star, or it is a roulette chest.
        static bool IsReopenable(PurchaseInteraction purchase) =>
            !RetroactiveMacro.RetroactiveMacro.ChangeSaleStar.Value
            || purchase.costType == SaleStarCost.SaleStar
            || purchase.GetComponent<RouletteChestController>() != null;
    }
}
