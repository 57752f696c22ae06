// The example start: loads the plug-in as BepInEx does, plays a scene as the game does and prints what is drawn.
using RoR2;
using System;
using UnityEngine;
using WolfoQoL_Client;
using WolfoQoL_Client.Reminders;

Scene.LoadPlugins();
var scene = new Scene();
var saleStar = DLC2Content.Items.LowerPricedChests;
var time = 0f;
// Brightness is read from the red channel, since each material starts white and FadeObject scales
// red, green and blue alike.
string Drawn(Renderer model) => $"alpha={model.material.color.a:0.000} brightness={model.material.color.r:0.000}";

void Step(string what, int frames)
{
    Console.WriteLine(what);
    for (int i = 0; i < frames; i++)
    {
        // Frames run one at a time rather than through Scene.Frames so that every 0.1 s step can
        // be printed.
        PlayerLoop.Frame(Scene.Frame);
        time += Scene.Frame;
        Console.WriteLine($"  t={time:0.0}s Sale Star chest {Drawn(scene.saleStarModel)} | money chest {Drawn(scene.moneyModel)} | terminal {Drawn(scene.terminalModel)}");
    }
}

// Five frames are half of FadeEmptyChests' default 1 s fade.
Step("Two chests opened and a multishop terminal open, all fading:", 5);
scene.inventory.GiveItem(saleStar);
Step("A Sale Star given:", 11);
scene.Equip(DLC1Content.Equipment.MultiShopCard.equipmentIndex);
Step("A Multishop Card given in slot 1 of set 1:", 11);
scene.inventory.RemoveItem(saleStar);
scene.Equip(EquipmentIndex.None);
Step("Both taken away:", 11);

scene.inventory.GiveItem(saleStar, 2);
// The roulette purchase has no model, only a RouletteChestController beside its
// PurchaseInteraction.
var roulette = Scene.Purchase(CostTypeIndex.Money, new GameObject());
roulette.gameObject.AddComponent<RouletteChestController>();
bool Glows(PurchaseInteraction purchase) => VisualsMisc.saleStarGlow(scene.player.GetComponent<CharacterBody>(), purchase.gameObject);
Console.WriteLine($"Wolfo's Sale Star glow: Sale Star cost {Glows(scene.saleStarChest)}, money cost {Glows(scene.moneyChest)}, roulette chest {Glows(roulette)}");
// The setter raises SettingChanged because the value changes from its default of true.
RetroactiveMacro.RetroactiveMacro.ChangeSaleStar.Value = false;
Console.WriteLine($"  with ChangeSaleStar off: money cost {Glows(scene.moneyChest)}");
Console.WriteLine("Wolfo's reminder, holding 2 Sale Stars, for a purchase that spends one, then for one that spends none:");
// Each orig delegate acts as the purchase itself: the first removes one Sale Star and the second
// spends none.
Reminders_Treasure.KeyReminderUpdater_Host((_, _) => scene.inventory.RemoveItem(saleStar), scene.saleStarChest, scene.player);
Reminders_Treasure.KeyReminderUpdater_Host((_, _) => { }, scene.saleStarChest, scene.player);
