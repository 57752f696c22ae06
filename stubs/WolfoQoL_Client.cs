// Working replacement for the two methods of Wolfo's QoL that the plug-in patches, each shaped as the patches expect.
using System;
using System.Runtime.CompilerServices;
using RoR2;
using UnityEngine;

namespace WolfoQoL_Client
{
    public static class VisualsMisc
    {
        // Whether a target glows for a body in Sale Star range.
        public static Func<CharacterBody, GameObject, bool> saleStarGlow;
        public static void BiggerSaleStarRange() => saleStarGlow = (body, target) =>
        {
            var purchase = target.GetComponent<PurchaseInteraction>();
            return purchase && purchase.saleStarCompatible
                && body.inventory.GetItemCountEffective(DLC2Content.Items.LowerPricedChests) > 0;
        };
    }
}

namespace WolfoQoL_Client.Reminders
{
    public static class Reminders_Treasure
    {
        // Kept out of line so a caller always reaches the patched body.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void KeyReminderUpdater_Host(Action<PurchaseInteraction, Interactor> orig, PurchaseInteraction self, Interactor activator)
        {
            int saleStars = activator.GetComponent<CharacterBody>().inventory.GetItemCountEffective(DLC2Content.Items.LowerPricedChests);
            orig(self, activator);
            if (saleStars > 0)
            {
                Console.WriteLine($"Reminder: {saleStars} Sale Star(s) spent.");
            }
        }
    }
}
