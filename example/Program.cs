// The example start: loads the plug-in as BepInEx does, plays a scene as the game does and prints what is drawn.
using RoR2;
using System;
using UnityEngine;
using WolfoQoL_Client;
using WolfoQoL_Client.Reminders;

Scene.LoadPlugins();
var scene = new Scene();
var time = 0f;
var saleStar = DLC2Content.Items.LowerPricedChests;

string Drawn(Renderer renderer) => $"alpha={renderer.material.color.a:0.000} brightness={renderer.material.color.r:0.000}";

void Step(string what, int frames)
{
    Console.WriteLine(what);
    for (int i = 0; i < frames; i++)
    {
        PlayerLoop.Frame(Scene.Frame);
        time += Scene.Frame;
        Console.WriteLine($"  t={time:0.0}s  sale-star chest {Drawn(scene.saleStarModel)} | money chest {Drawn(scene.moneyModel)} | terminal {Drawn(scene.terminalModel)}");
    }
}

Step("Two chests opened, a multishop terminal open; FadeEmptyChests fades all three:", 5);
scene.inventory.GiveItem(saleStar);
Step("A Sale Star given while they fade:", 11);
scene.Equip(DLC1Content.Equipment.MultiShopCard.equipmentIndex);
Step("A Multishop Card given in slot 1 of set 1:", 11);
scene.inventory.RemoveItem(saleStar);
scene.Equip(EquipmentIndex.None);
Step("Both taken away:", 11);

Console.WriteLine("Wolfo's QoL Sale Star glow, for a player holding a Sale Star, on sale-star-compatible purchases:");
scene.inventory.GiveItem(saleStar, 2);
var body = scene.player.GetComponent<CharacterBody>();
var roulette = Scene.Purchase(CostTypeIndex.Money, new GameObject());
roulette.gameObject.AddComponent<RouletteChestController>();
foreach (var (name, purchase) in new[] { ("Sale Star cost", scene.saleStarChest), ("money cost", scene.moneyChest), ("roulette chest", roulette) })
{
    Console.WriteLine($"  {name}: glows={VisualsMisc.saleStarGlow(body, purchase.gameObject)}");
}
RetroactiveMacro.RetroactiveMacro.ChangeSaleStar.Value = false;
Console.WriteLine($"  money cost, ChangeSaleStar off: glows={VisualsMisc.saleStarGlow(body, scene.moneyChest.gameObject)}");

Console.WriteLine("Wolfo's QoL reminder, for a player holding 2 Sale Stars, when the purchase spends one:");
Reminders_Treasure.KeyReminderUpdater_Host((_, _) => scene.inventory.RemoveItem(saleStar), scene.saleStarChest, scene.player);
Console.WriteLine("and when it spends none:");
Reminders_Treasure.KeyReminderUpdater_Host((_, _) => { }, scene.saleStarChest, scene.player);
