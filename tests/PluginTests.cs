/*
 * Checks the loaded plug-in against the stub host. Each test gets a fresh Scene from the instance
 * field, advances frames of 0.1 s, and checks renderer alpha or the plug-in's static flags. The
 * static constructor runs before that first Scene is built, so the plug-ins load once and their
 * console output is kept for the load test. Plug-in flags, settings and the stub registries are
 * static. Objects from earlier tests therefore stay live and keep receiving frames, and each new
 * Scene replaces only the first local user and Run.instance.
 */
using RetroactiveFade;
using RetroactiveMacro;
using RoR2;
using SSM24.FadeEmptyChests;
using System;
using System.IO;
using UnityEngine;
using WolfoQoL_Client;
using WolfoQoL_Client.Reminders;
using Xunit;

// One class, so that its tests run in sequence on the plug-in that the host loads once per process.
public class PluginTests
{
    /// <summary>
    /// Console text written while the plug-ins load. The stub logger prints warnings to the
    /// console, so this stays empty only if no warning was logged.
    /// </summary>
    static readonly string loadLog;
    static readonly ItemDef saleStar = DLC2Content.Items.LowerPricedChests;
    static readonly EquipmentIndex card = DLC1Content.Equipment.MultiShopCard.equipmentIndex;
    readonly Scene scene = new();

    static PluginTests() => loadLog = Output(Scene.LoadPlugins);

    static string Output(Action action)
    {
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        action();
        Console.SetOut(console);
        return output.ToString();
    }

    // Settle runs more frames than FadeOutTime takes.
    static void Settle() => Scene.Frames(12);
    /// <summary>
    /// Alpha 1 is the untouched white material. Alpha 0.25 is FadeObject's TargetFade times that
    /// alpha, and it is reached exactly once the lerp ends by setting currentFade to TargetFade.
    /// </summary>
    static bool Unfaded(Renderer model) => model.material.color.a == 1f;
    static bool Faded(Renderer model) => model.material.color.a == 0.25f;

    [Fact]
    public void Load_binds_a_Fader_to_a_started_FadeObject_and_patches_Wolfo_silently()
    {
        // One frame sends Start to each FadeObject, and the test expects a Fader on the same model
        // that is tied to it.
        Scene.Frames(1);
        Assert.Same(scene.saleStarModel.GetComponent<FadeObject>(), scene.saleStarModel.GetComponent<Fader>().fade);
        Assert.Equal("", loadLog);
    }

    [Fact]
    public void Sale_Star_eases_a_reopenable_chest_back_and_fades_it_again()
    {
        Scene.Frames(5);
        // FadeObject's lerp alone gives 1 + (0.25 − 1) · 0.5 = 0.625 after five frames of 0.1 s.
        var halfFaded = scene.saleStarModel.material.color.a;
        scene.inventory.GiveItem(saleStar);
        Scene.Frames(1);
        Assert.True(scene.saleStarModel.material.color.a > halfFaded);
        // The test expects full alpha ten frames (1 s) after the Sale Star arrives, while the
        // money-cost chest stays at 0.25.
        Scene.Frames(9);
        Assert.True(Unfaded(scene.saleStarModel) && Faded(scene.moneyModel));
        scene.inventory.RemoveItem(saleStar);
        Settle();
        Assert.True(Faded(scene.saleStarModel));
        // With no colours recorded, unfading holds faded.
        var next = new Scene();
        Settle();
        var fade = next.saleStarModel.GetComponent<FadeObject>();
        (fade.renderers, fade.originalColors) = (new Renderer[0], new());
        next.inventory.GiveItem(saleStar);
        Scene.Frames(1);
        Assert.Equal(fade.TargetFade, fade.currentFade);
    }

    [Fact]
    public void Multishop_Card_unfades_an_open_terminal()
    {
        Scene.Frames(1);
        // Equip puts the card in slot 1 of set 1, so the test passes only if the plug-in finds
        // equipment beyond the first slot and set.
        scene.Equip(card);
        Settle();
        Assert.True(Unfaded(scene.terminalModel));
        scene.Equip(EquipmentIndex.None);
        Settle();
        Assert.True(Faded(scene.terminalModel));
    }

    [Fact]
    public void Second_FadeObject_on_a_bound_chest_is_dropped()
    {
        Settle();
        var second = scene.moneyModel.gameObject.AddComponent<FadeObject>();
        second.renderers = new[] { scene.moneyModel };
        Scene.Frames(1);
        // The check !second uses the stub's bool conversion, which is false once Destroy has run
        // on the component.
        Assert.True(!second && second.renderers.Length == 0 && Faded(scene.moneyModel));
    }

    [Fact]
    public void Only_the_first_local_players_usable_card_counts()
    {
        Scene.Frames(1);
        // This inventory belongs to no local user, so its Sale Star must leave hasSaleStar false.
        new GameObject().AddComponent<Inventory>().GiveItem(saleStar);
        Assert.False(RetroactiveFadePlugin.hasSaleStar);
        // chargeFinishTime is Run.instance.fixedTime plus rechargeIn. With no frame in between, an
        // empty card 0.4 s from recharge counts and one 0.6 s away does not.
        scene.Equip(card, 0, 0.4f);
        Assert.True(RetroactiveFadePlugin.hasCard);
        scene.Equip(card, 0, 0.6f);
        Assert.False(RetroactiveFadePlugin.hasCard);
        // The variant maps to the card but counts only if QualityCompat is enabled at the moment
        // Equip raises the inventory change.
        QualityCompat.baseOfVariant[card + 1] = card;
        scene.Equip(card + 1);
        Assert.False(RetroactiveFadePlugin.hasCard);
        QualityCompat.enabled = true;
        scene.Equip(card + 1);
        QualityCompat.enabled = false;
        Assert.True(RetroactiveFadePlugin.hasCard);
    }

    [Fact]
    public void Terminal_follows_the_setting_and_its_availability()
    {
        Scene.Frames(1);
        scene.Equip(card);
        // Every change is followed by a settle. The list ends with the setting on and the terminal
        // available, which is the state later tests start from.
        foreach (var (change, unfaded) in new (Action, bool)[] {
            (() => FadeEmptyChests.ShouldApplyToMultishops.Value = false, false), (() => FadeEmptyChests.ShouldApplyToMultishops.Value = true, true),
            (() => scene.terminal.available = false, false), (() => scene.terminal.available = true, true) })
        {
            change();
            Settle();
            Assert.Equal(unfaded, Unfaded(scene.terminalModel));
        }
    }

    [Fact]
    public void Wolfo_glow_lights_only_reopenable_purchases()
    {
        scene.inventory.GiveItem(saleStar);
        var body = scene.player.GetComponent<CharacterBody>();
        // Scene.Purchase marks every purchase as Sale Star compatible, and the stub glow checks
        // only that flag and the item count. The expected false for the money chest is therefore
        // not what the stub alone returns.
        Assert.True(VisualsMisc.saleStarGlow(body, scene.saleStarChest.gameObject));
        Assert.False(VisualsMisc.saleStarGlow(body, scene.moneyChest.gameObject));
    }

    [Fact]
    public void Wolfo_reminder_counts_only_spent_Sale_Stars()
    {
        scene.inventory.GiveItem(saleStar, 2);
        void Interact(Action<PurchaseInteraction, Interactor> orig) =>
            Reminders_Treasure.KeyReminderUpdater_Host(orig, scene.saleStarChest, scene.player);
        // Wolfo's stub counts Sale Stars before calling orig and would print 2 here. The test
        // expects 1, the number orig removed, and expects nothing when none are spent.
        Assert.Contains("1 Sale Star(s) spent", Output(() => Interact((_, _) => scene.inventory.RemoveItem(saleStar))));
        Assert.Equal("", Output(() => Interact((_, _) => { })));
    }
}
