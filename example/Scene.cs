// The host's part, shared by the example and the tests: the loader loads the plug-ins and the game builds a scene.
using BepInEx;
using BepInEx.Bootstrap;
using RetroactiveFade;
using RetroactiveMacro;
using RoR2;
using SSM24.FadeEmptyChests;
using UnityEngine;
using WolfoQoL_Client;

public class Scene
{
    public const float Frame = 0.1f;
    public Inventory inventory;
    public Interactor player;
    public PurchaseInteraction saleStarChest, moneyChest, terminal;
    public Renderer saleStarModel, moneyModel, terminalModel;

    // Lists the plug-ins as loaded, Wolfo's QoL before this one, then starts this one.
    public static void LoadPlugins()
    {
        foreach (var guid in new[] { "com.SSM24.FadeEmptyChests", "Onyx.RetroactiveMacro", "Wolfo.WolfoQoL_Client", RetroactiveFadePlugin.PluginGUID })
        {
            Chainloader.PluginInfos[guid] = new PluginInfo();
        }
        VisualsMisc.BiggerSaleStarRange();
        new GameObject().AddComponent<RetroactiveFadePlugin>();
    }

    // A run with the first local user, a camera, two opened chests and an open multishop terminal.
    public Scene()
    {
        new GameObject().AddComponent<Run>();
        new GameObject().AddComponent<SceneCamera>();
        var master = new GameObject().AddComponent<CharacterMaster>();
        inventory = master.inventory = master.gameObject.AddComponent<Inventory>();
        player = new GameObject().AddComponent<Interactor>();
        player.gameObject.AddComponent<CharacterBody>().inventory = inventory;
        LocalUserManager.localUsersList.Clear();
        LocalUserManager.localUsersList.Add(new LocalUser { cachedMaster = master });
        (saleStarChest, saleStarModel) = Chest(SaleStarCost.SaleStar);
        (moneyChest, moneyModel) = Chest(CostTypeIndex.Money);
        terminal = Purchase(CostTypeIndex.Money, new GameObject());
        terminal.gameObject.AddComponent<ShopTerminalBehavior>();
        terminalModel = Faded(terminal.gameObject);
    }

    static (PurchaseInteraction, Renderer) Chest(CostTypeIndex cost)
    {
        var chest = Purchase(cost, new GameObject());
        chest.available = false;
        var model = new GameObject();
        chest.gameObject.AddComponent<ModelLocator>().modelTransform = model.transform;
        return (chest, Faded(model));
    }

    public static PurchaseInteraction Purchase(CostTypeIndex cost, GameObject gameObject)
    {
        var purchase = gameObject.AddComponent<PurchaseInteraction>();
        purchase.costType = cost;
        purchase.saleStarCompatible = true;
        return purchase;
    }

    // A renderer with a FadeObject on it, as FadeEmptyChests puts on an emptied object.
    public static Renderer Faded(GameObject model)
    {
        var renderer = model.AddComponent<Renderer>();
        model.AddComponent<FadeObject>().renderers = new[] { renderer };
        return renderer;
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            PlayerLoop.Frame(Frame);
        }
    }

    // Puts equipment in slot 1 of set 1, neither of them the first.
    public void Equip(EquipmentIndex equipment, byte charges = 1, float rechargeIn = 0f) => inventory.SetEquipment(new EquipmentState
    {
        equipmentIndex = equipment, charges = charges, chargeFinishTime = new Run.FixedTimeStamp { t = Run.instance.fixedTime + rechargeIn },
    }, 1, 1);
}
