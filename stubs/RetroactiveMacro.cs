// Stand-in for the RetroactiveMacro mod: its Sale Star cost type, its ChangeSaleStar setting and its bridge to the quality mod.
using System.Collections.Generic;
using BepInEx.Configuration;
using RoR2;

namespace RetroactiveMacro
{
    public static class SaleStarCost
    {
        // Registered after the game's own cost types.
        public static CostTypeIndex SaleStar = CostTypeIndex.Count;
    }

    public static class RetroactiveMacro
    {
        public static ConfigEntry<bool> ChangeSaleStar = new(true);
    }

    public static class QualityCompat
    {
        public static bool enabled;
        // Each quality variant and the base equipment that it is made from.
        public static readonly Dictionary<EquipmentIndex, EquipmentIndex> baseOfVariant = new();
        public static EquipmentIndex GetBaseEquipmentIndex(EquipmentIndex index) => baseOfVariant.GetValueOrDefault(index, index);
    }
}
