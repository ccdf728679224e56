using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Pelrania
{
	/// <summary>
	/// The local player's inventory: gold, slot count, stackable items (id to count), equipment
	/// pieces (by equipment key), the equipped set, the consumables picked for the next run and
	/// the synthesis slots in progress. Filled from the server's inventory object at login and on
	/// every player/getinventory.
	/// Used slots: one per equipment piece (equipped ones included) and one per stackable id held
	/// (count above 0, any quantity).
	/// </summary>
	public class InventoryData
	{
		private static readonly PlayerEquipSlot[] g_equipSlots = { PlayerEquipSlot.Body, PlayerEquipSlot.LeftHand, PlayerEquipSlot.RightHand };

		public static InventoryData Inventory { get; private set; }

		public int Gold { get; set; }
		public int SlotNum { get; set; }
		public Dictionary<string, int> ConsumableItems { get; private set; }
		public Dictionary<string, int> IngredientItems { get; private set; }
		public Dictionary<string, EquipmentData> EquipmentItems { get; private set; }			// キー: 装備キー
		public Dictionary<string, EquipmentData> EquippedEquipmentItems { get; private set; }	// キー: 装備キー
		public Dictionary<string, PlayerEquipSlot> EquippedEquipmentSlots { get; private set; }	// キー: 装備キー
		public List<string> SelectedConsumableItemList { get; private set; }	// 枠順、空枠は空文字
		public Dictionary<string, int> SelectedConsumableItems { get; private set; }	// ID毎の選択数
		public Dictionary<string, Dictionary<string, object>> SynthesisResults { get; private set; }	// キー: ShopDataHelper.GetSlotID

		static InventoryData()
		{
			Inventory = new InventoryData();
		}

		private InventoryData()
		{
			ConsumableItems = new Dictionary<string, int>();
			IngredientItems = new Dictionary<string, int>();
			EquipmentItems = new Dictionary<string, EquipmentData>();
			EquippedEquipmentItems = new Dictionary<string, EquipmentData>();
			EquippedEquipmentSlots = new Dictionary<string, PlayerEquipSlot>();
			SelectedConsumableItemList = new List<string>();
			SelectedConsumableItems = new Dictionary<string, int>();
			SynthesisResults = new Dictionary<string, Dictionary<string, object>>();
		}

		#region Setup

		/// <summary>
		/// Reads the server's inventory object: gold, size, consumables {id:n}, ingredients {id:n},
		/// equipment (map key:item or list of items, as EquipmentData.ParseEquipment reads them),
		/// equipped {bodyID, bodyKey, leftHandID, leftHandKey, rightHandID, rightHandKey} (the form
		/// player/setequippeditems sends), synthesisResults {slotID:result}, selectedConsumables [ids].
		/// Holdings are always replaced. isUpdate (a refresh after login) keeps gold and size when
		/// absent, the local selected consumables (the data's are ignored), and the equipped set
		/// when the data has none (pieces no longer held drop out). Without isUpdate everything
		/// starts empty.
		/// </summary>
		public static void SetupInventory(IDictionary<string, object> data, bool isUpdate)
		{
			InventoryData prev = Inventory;
			InventoryData inv = new InventoryData();
			if (isUpdate) {
				inv.Gold = prev.Gold;
				inv.SlotNum = prev.SlotNum;
				inv.SelectedConsumableItemList.AddRange(prev.SelectedConsumableItemList);
				foreach (var pair in prev.SelectedConsumableItems) inv.SelectedConsumableItems.Add(pair.Key, pair.Value);
			}
			if (data != null) {
				if (data.ContainsKey("gold") && data["gold"] != null) inv.Gold = Convert.ToInt32(data["gold"]);
				if (data.ContainsKey("size") && data["size"] != null) inv.SlotNum = Convert.ToInt32(data["size"]);
				ReadCounts(data, "consumables", inv.ConsumableItems);
				ReadCounts(data, "ingredients", inv.IngredientItems);
				object equipment = data.ContainsKey("equipment") ? data["equipment"] : null;
				if (equipment is IDictionary<string, object>) {
					foreach (var pair in (IDictionary<string, object>)equipment) inv.AddEquipment(pair.Value as IDictionary<string, object>);
				} else if (equipment is IList) {
					foreach (object item in (IList)equipment) inv.AddEquipment(item as IDictionary<string, object>);
				}
				var results = data.ContainsKey("synthesisResults") ? data["synthesisResults"] as IDictionary<string, object> : null;
				if (results != null) {
					foreach (var pair in results) {
						var result = pair.Value as Dictionary<string, object>;
						if (result != null) inv.SynthesisResults.Add(pair.Key, result);
					}
				}
			}
			var equipped = (data != null && data.ContainsKey("equipped")) ? data["equipped"] as Dictionary<string, object> : null;
			if (equipped != null) {
				inv.ApplyEquippedEquipmentsForSave(equipped);
			} else if (isUpdate) {
				foreach (var pair in prev.EquippedEquipmentSlots) {
					if (inv.EquipmentItems.ContainsKey(pair.Key)) inv.Equip(pair.Key, pair.Value);
				}
			}
			Inventory = inv;
			if (!isUpdate && data != null && data.ContainsKey("selectedConsumables") && data["selectedConsumables"] is List<object>) {
				SetupSelectedConsumables((List<object>)data["selectedConsumables"]);
			}
		}

		private static void ReadCounts(IDictionary<string, object> data, string name, Dictionary<string, int> counts)
		{
			var dic = data.ContainsKey(name) ? data[name] as IDictionary<string, object> : null;
			if (dic == null) return;
			foreach (var pair in dic) {
				int num = (pair.Value != null) ? Convert.ToInt32(pair.Value) : 0;
				if (num > 0) counts[pair.Key] = num;
			}
		}

		/// <summary>
		/// Sets the consumables picked for the next run, slot by slot (null or "" is an empty slot),
		/// and counts how many of each id were picked.
		/// </summary>
		public static void SetupSelectedConsumables(List<object> ids)
		{
			ClearSelectedConsumables();
			if (ids == null) return;
			foreach (object obj in ids) {
				string id = (obj != null) ? obj.ToString() : string.Empty;
				Inventory.SelectedConsumableItemList.Add(id);
				if (string.IsNullOrEmpty(id)) continue;
				int num;
				Inventory.SelectedConsumableItems.TryGetValue(id, out num);
				Inventory.SelectedConsumableItems[id] = num + 1;
			}
		}

		public static void ClearSelectedConsumables()
		{
			Inventory.SelectedConsumableItemList.Clear();
			Inventory.SelectedConsumableItems.Clear();
		}

		#endregion

		#region Possession and slots

		// The stack an id belongs to; null for equipment, unknown ids and the gold pseudo-item.
		private Dictionary<string, int> GetStack(string id)
		{
			if (!EquipmentData.IsValidIDAsItem(id) || EquipmentData.IsValidID(id)) return null;
			return ConsumableItemData.IsValidID(id) ? ConsumableItems : IngredientItems;
		}

		/// <summary>Count of a stackable id, or the number of equipment pieces with that id.</summary>
		public int GetPossessNum(string id)
		{
			if (EquipmentData.IsValidID(id)) return EquipmentItems.Values.Count(x => x.EquipmentID == id);
			Dictionary<string, int> stack = GetStack(id);
			int num = 0;
			if (stack != null) stack.TryGetValue(id, out num);
			return num;
		}

		/// <summary>Adds to a stackable id. Equipment is added only through AddEquipment (it needs the server's key).</summary>
		public void IncPossessNum(string id, int num)
		{
			Dictionary<string, int> stack = GetStack(id);
			if (stack == null || num <= 0) return;
			int have;
			stack.TryGetValue(id, out have);
			stack[id] = have + num;
		}

		/// <summary>
		/// Takes from a stackable id, dropping the entry at 0. For an equipment id, removes that
		/// many pieces, unequipped ones first.
		/// </summary>
		public void DecPossessNum(string id, int num)
		{
			if (num <= 0) return;
			if (EquipmentData.IsValidID(id)) {
				var keys = EquipmentItems.Where(x => x.Value.EquipmentID == id)
					.OrderBy(x => EquippedEquipmentItems.ContainsKey(x.Key)).Select(x => x.Key).Take(num).ToList();
				foreach (string key in keys) RemoveEquipmentData(id, key);
				return;
			}
			Dictionary<string, int> stack = GetStack(id);
			int have;
			if (stack == null || !stack.TryGetValue(id, out have)) return;
			if (have > num) stack[id] = have - num;
			else stack.Remove(id);
		}

		public void AddItems(IDictionary<string, int> items)
		{
			if (items == null) return;
			foreach (var pair in items) IncPossessNum(pair.Key, pair.Value);
		}

		public void RemoveItems(Dictionary<string, int> items)
		{
			if (items == null) return;
			foreach (var pair in items) DecPossessNum(pair.Key, pair.Value);
		}

		public int GetUsedSlotNum()
		{
			return EquipmentItems.Count + ConsumableItems.Count(x => x.Value > 0) + IngredientItems.Count(x => x.Value > 0);
		}

		public bool IsUsedSlotFull()
		{
			return GetUsedSlotNum() >= SlotNum;
		}

		public bool IsUsedSlotOver()
		{
			return GetUsedSlotNum() > SlotNum;
		}

		/// <summary>
		/// Whether taking num of id would exceed the slots: each equipment piece needs a slot, a
		/// stackable needs one only if none is held yet.
		/// </summary>
		public bool IsUsedSlotOverWithItems(string id, int num)
		{
			int need = EquipmentData.IsValidID(id) ? num : (GetPossessNum(id) > 0 ? 0 : 1);
			return GetUsedSlotNum() + need > SlotNum;
		}

		#endregion

		#region Equipment

		/// <summary>Adds (or replaces, by key) one piece from a server equipment object.</summary>
		public EquipmentData AddEquipment(IDictionary<string, object> data)
		{
			if (data == null) return null;
			EquipmentData equip = EquipmentData.ParseEquipment(data);
			string key = equip.EquipmentKey ?? string.Empty;
			EquipmentItems[key] = equip;
			if (EquippedEquipmentItems.ContainsKey(key)) EquippedEquipmentItems[key] = equip;
			return equip;
		}

		// With a key, the piece under that key (its id must match unless id is empty); without, the first piece with the id.
		private static EquipmentData Search(Dictionary<string, EquipmentData> items, string id, string key)
		{
			EquipmentData equip;
			if (string.IsNullOrEmpty(key)) {
				if (string.IsNullOrEmpty(id)) return null;
				return items.Values.FirstOrDefault(x => x != null && x.EquipmentID == id);
			}
			if (!items.TryGetValue(key, out equip) || equip == null) return null;
			return (string.IsNullOrEmpty(id) || equip.EquipmentID == id) ? equip : null;
		}

		public EquipmentData SearchEquipmentData(string id, string key)
		{
			return Search(EquipmentItems, id, key);
		}

		public EquipmentData SearchEquippedEquipmentData(string id, string key)
		{
			return Search(EquippedEquipmentItems, id, key);
		}

		/// <summary>Removes the piece from the inventory and from the equipped set.</summary>
		public void RemoveEquipmentData(string id, string key)
		{
			EquipmentData equip = SearchEquipmentData(id, key);
			if (equip == null) return;
			string realKey = EquipmentItems.First(x => x.Value == equip).Key;
			EquipmentItems.Remove(realKey);
			EquippedEquipmentItems.Remove(realKey);
			EquippedEquipmentSlots.Remove(realKey);
		}

		// Puts the held piece under key into slot, replacing whatever that slot had.
		private void Equip(string key, PlayerEquipSlot slot)
		{
			string old = GetEquippedKey(slot);
			if (old != null) {
				EquippedEquipmentItems.Remove(old);
				EquippedEquipmentSlots.Remove(old);
			}
			EquippedEquipmentItems[key] = EquipmentItems[key];
			EquippedEquipmentSlots[key] = slot;
		}

		private string GetEquippedKey(PlayerEquipSlot slot)
		{
			foreach (var pair in EquippedEquipmentSlots) {
				if (pair.Value == slot) return pair.Key;
			}
			return null;
		}

		private EquipmentData GetEquipped(PlayerEquipSlot slot)
		{
			string key = GetEquippedKey(slot);
			EquipmentData equip;
			return (key != null && EquippedEquipmentItems.TryGetValue(key, out equip)) ? equip : null;
		}

		/// <summary>Puts the equipped set on the player; an empty slot gets an empty EquipmentData.</summary>
		public void ApplyEquipmentsToPlayer(PlayerData player)
		{
			if (player == null) return;
			foreach (PlayerEquipSlot slot in g_equipSlots) {
				player.SetEquip(slot, GetEquipped(slot) ?? new EquipmentData(string.Empty, string.Empty));
			}
			player.SetupConsumableStatus(true);
		}

		/// <summary>Sends the equipped set to the server (player/setequippeditems).</summary>
		public void SendEquipEquippedEquipmentsRequest()
		{
			if (!GameSave.IsPlayerIDValid()) return;
			string[] ids = new string[3], keys = new string[3];
			for (int i = 0; i < 3; i++) {
				EquipmentData equip = GetEquipped(g_equipSlots[i]);
				ids[i] = (equip != null) ? equip.EquipmentID : string.Empty;
				keys[i] = (equip != null) ? GetEquippedKey(g_equipSlots[i]) : string.Empty;
			}
			NetRequest request = NetRequestFactory.BuildSetEquippedItemsRequest(GameSave.PlayerID,
				ids[2], keys[2], ids[1], keys[1], ids[0], keys[0]);
			NetServiceLocator.GetService().SendRequest(request);
		}

		private static string SlotName(PlayerEquipSlot slot)
		{
			string name = slot.ToString();
			return char.ToLowerInvariant(name[0]) + name.Substring(1);
		}

		/// <summary>The saved form of an equipped set: {bodyID, bodyKey, leftHandID, leftHandKey, rightHandID, rightHandKey}.</summary>
		public Dictionary<string, object> MakeEquippedEquipmentsForSave(string bodyID, string bodyKey,
			string leftHandID, string leftHandKey, string rightHandID, string rightHandKey)
		{
			var result = new Dictionary<string, object>();
			result.Add("bodyID", bodyID ?? string.Empty);
			result.Add("bodyKey", bodyKey ?? string.Empty);
			result.Add("leftHandID", leftHandID ?? string.Empty);
			result.Add("leftHandKey", leftHandKey ?? string.Empty);
			result.Add("rightHandID", rightHandID ?? string.Empty);
			result.Add("rightHandKey", rightHandKey ?? string.Empty);
			return result;
		}

		public Dictionary<string, object> GetEquippedEquipmentsForSave()
		{
			string[] values = new string[6];
			for (int i = 0; i < 3; i++) {
				EquipmentData equip = GetEquipped(g_equipSlots[i]);
				values[i * 2] = (equip != null) ? equip.EquipmentID : string.Empty;
				values[i * 2 + 1] = (equip != null) ? GetEquippedKey(g_equipSlots[i]) : string.Empty;
			}
			return MakeEquippedEquipmentsForSave(values[0], values[1], values[2], values[3], values[4], values[5]);
		}

		/// <summary>Replaces the equipped set by a saved one; pieces not held are left out.</summary>
		public void ApplyEquippedEquipmentsForSave(Dictionary<string, object> saved)
		{
			EquippedEquipmentItems.Clear();
			EquippedEquipmentSlots.Clear();
			if (saved == null) return;
			foreach (PlayerEquipSlot slot in g_equipSlots) {
				string name = SlotName(slot);
				object id, key;
				saved.TryGetValue(name + "ID", out id);
				saved.TryGetValue(name + "Key", out key);
				if (id == null || key == null || string.IsNullOrEmpty(key.ToString())) continue;
				EquipmentData equip = SearchEquipmentData(id.ToString(), key.ToString());
				if (equip != null) Equip(key.ToString(), slot);
			}
		}

		#endregion

		#region Categorized views

		private Dictionary<string, List<EquipmentData>> Categorize(Dictionary<string, List<EquipmentData>> into, string name, Func<EquipmentData, bool> filter)
		{
			into = into ?? new Dictionary<string, List<EquipmentData>>();
			into.Add(name, EquipmentItems.Values.Where(filter).ToList());
			return into;
		}

		/// <summary>Groups as EquipmentItemData.GetCategorizedData: Weapon, and Protector (shields and armor).</summary>
		public Dictionary<string, List<EquipmentData>> GetEquipmentCategorizedData()
		{
			return Categorize(Categorize(null, "Weapon", x => x.IsWeapon()), "Protector", x => x.IsShield() || x.IsArmor());
		}

		public Dictionary<string, List<EquipmentData>> GetWeaponCategorizedData()
		{
			return Categorize(null, "Weapon", x => x.IsWeapon());
		}

		public Dictionary<string, List<EquipmentData>> GetShieldCategorizedData()
		{
			return Categorize(null, "Shield", x => x.IsShield());
		}

		public Dictionary<string, List<EquipmentData>> GetArmorCategorizedData()
		{
			return Categorize(null, "Armor", x => x.IsArmor());
		}

		/// <summary>What a slot can take: armor on the body; weapons and shields in either hand.</summary>
		public Dictionary<string, List<EquipmentData>> GetSlotEquipmentCategorizedData(PlayerEquipSlot slot)
		{
			if (slot == PlayerEquipSlot.Body) return GetArmorCategorizedData();
			return Categorize(GetWeaponCategorizedData(), "Shield", x => x.IsShield());
		}

		public Dictionary<string, List<KeyValuePair<string, int>>> GetConsumableCategorizedData()
		{
			var result = new Dictionary<string, List<KeyValuePair<string, int>>>();
			result.Add(ConsumableItemData.GetCategoryName(), ConsumableItems.Where(x => x.Value > 0).ToList());
			return result;
		}

		public Dictionary<string, List<KeyValuePair<string, int>>> GetIngredientCategorizedData()
		{
			var result = new Dictionary<string, List<KeyValuePair<string, int>>>();
			result.Add(IngredientItemData.GetCategoryName(), IngredientItems.Where(x => x.Value > 0).ToList());
			return result;
		}

		#endregion

		/// <summary>The synthesis slot entry (endTime, resultID, quantity, equipment...), or null when the slot is free.</summary>
		public Dictionary<string, object> GetSynthesisProcess(string shopID, SynthesisType type, int slotIndex)
		{
			Dictionary<string, object> result;
			SynthesisResults.TryGetValue(ShopDataHelper.GetSlotID(shopID, type, slotIndex), out result);
			return result;
		}
	}
}
