// Stand-in for the game's own types (RoR2): purchases, inventories, the run, the local user and the scene camera.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace RoR2
{
    /// <summary>
    /// The game defines many more cost types between Money and Count. Here Count, which
    /// RetroactiveMacro's Sale Star cost takes, follows Money directly.
    /// </summary>
    public enum CostTypeIndex { None, Money, Count }
    public enum EquipmentIndex { None = -1 }

    public class ItemDef { }
    public class EquipmentDef { public EquipmentIndex equipmentIndex; }

    public static class DLC1Content
    {
        /// <summary>
        /// The index is fixed at 1 here, whereas the game assigns equipment indices when its
        /// catalog loads.
        /// </summary>
        public static class Equipment { public static readonly EquipmentDef MultiShopCard = new() { equipmentIndex = (EquipmentIndex)1 }; }
    }

    public static class DLC2Content
    {
        public static class Items { public static readonly ItemDef LowerPricedChests = new(); }
    }

    public static class InstanceTracker
    {
        static class Of<T> { public static readonly List<T> list = new(); }
        public static List<T> GetInstancesList<T>() => Of<T>.list;
    }

    public class PurchaseInteraction : MonoBehaviour
    {
        public CostTypeIndex costType;
        public bool saleStarCompatible;
        public UnityEvent onSetAvailable = new(), onSetUnavailable = new();
        bool isAvailable = true;
        public bool available
        {
            get => isAvailable;
            set
            {
                if (isAvailable == value)
                {
                    return;
                }
                isAvailable = value;
                (value ? onSetAvailable : onSetUnavailable).Invoke();
            }
        }
        void Awake() => InstanceTracker.GetInstancesList<PurchaseInteraction>().Add(this);
        void OnDestroy() => InstanceTracker.GetInstancesList<PurchaseInteraction>().Remove(this);
    }

    public class ShopTerminalBehavior : MonoBehaviour { }
    public class RouletteChestController : MonoBehaviour { }
    public class Interactor : MonoBehaviour { }
    public class ModelLocator : MonoBehaviour { public Transform modelTransform; }
    public class CharacterMaster : MonoBehaviour { public Inventory inventory; }
    public class CharacterBody : MonoBehaviour { public Inventory inventory; }
    public class LocalUser { public CharacterMaster cachedMaster; }
    public static class LocalUserManager
    {
        public static readonly List<LocalUser> localUsersList = new();
        public static LocalUser GetFirstLocalUser() => localUsersList.Count > 0 ? localUsersList[0] : null;
    }

    public class SceneCamera : MonoBehaviour
    {
        public static event Action<SceneCamera> onSceneCameraPreRender;
        void OnPreRender() => onSceneCameraPreRender?.Invoke(this);
    }

    public class Run : MonoBehaviour
    {
        public static Run instance;
        public static event Action<Run> onRunStartGlobal;
        public float fixedTime;
        void Awake() => instance = this;
        void Start() => onRunStartGlobal?.Invoke(this);
        /// <summary>
        /// Here fixedTime advances by the frame's deltaTime in Update; the game advances it in
        /// FixedUpdate by the fixed time step.
        /// </summary>
        void Update() => fixedTime += Time.deltaTime;
        public struct FixedTimeStamp
        {
            public float t;
            public float timeUntil => t - instance.fixedTime;
        }
    }

    public struct EquipmentLocation { public uint slot, set; }

    public struct EquipmentState
    {
        public EquipmentIndex equipmentIndex;
        public byte charges;
        public Run.FixedTimeStamp chargeFinishTime;
    }

    public class Inventory : MonoBehaviour
    {
        public static event Action<Inventory> onInventoryChangedGlobal;
        readonly Dictionary<ItemDef, int> items = new();
        readonly Dictionary<(uint, uint), EquipmentState> equipment = new();
        uint slots, sets;
        public int GetItemCountEffective(ItemDef item) => items.GetValueOrDefault(item);
        public void GiveItem(ItemDef item, int count = 1)
        {
            items[item] = GetItemCountEffective(item) + count;
            onInventoryChangedGlobal?.Invoke(this);
        }
        public void RemoveItem(ItemDef item, int count = 1) => GiveItem(item, -count);
        // Grows the grid of slots and sets as needed.
        public void SetEquipment(EquipmentState state, uint slot, uint set)
        {
            equipment[(slot, set)] = state;
            slots = Math.Max(slots, slot + 1);
            sets = Math.Max(sets, set + 1);
            onInventoryChangedGlobal?.Invoke(this);
        }
        public uint GetEquipmentSlotCount() => slots;
        public uint GetEquipmentSetCount() => sets;
        public EquipmentState GetEquipment(ref EquipmentLocation location) =>
            equipment.GetValueOrDefault((location.slot, location.set), new() { equipmentIndex = EquipmentIndex.None });
    }
}
