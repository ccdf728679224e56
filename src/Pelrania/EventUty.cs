/*
 * Static helpers for event scripts: URL lookup, temporary party equipment and level overrides with
 * restore, per-job secondary weapons and armour, inventory counts, and standard OK and Yes/No
 * dialogs. The temporary overrides work in pairs. SetPrimaryEquipsAll or SetLevelAll records each
 * party member's previous values by party index in a static list. RestoreEquipsAll or
 * RestoreLevelAll writes those values back and clears the list. Calling a set method again before
 * its restore replaces the saved values with ones that are already overridden.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pelrania;
using FullInspector;

namespace Pelrania
{
    public class EventUty
    {
	/// <summary>
	/// KeyにURL取得先キーワードをValueにURLを記録
	/// </summary>
	private static Dictionary<string, string> urlDic_ = new Dictionary<string, string>();
	// メッセージウィンドウの表示オフセット
	static public Vector3 mwOffsetAvatar = new Vector3 (0f, 110f, 0f);
	/// <summary>
	/// Used by EventTown.InitScenario to place the message window above the attendant.
	/// </summary>
	static public Vector3 mwOffsetAttendant = new Vector3 (0f, 50f, 0f);
	
	// 一時的に装備を変更したときに、戻すのに使用する
	private static List<Dictionary<PlayerEquipSlot, EquipmentData>> restoreEquips_ = 
		new List<Dictionary<PlayerEquipSlot, EquipmentData>> ();
	
	// 一時的にそウルを変更したときに、戻すのに使用する
	//プレイヤー番号、ジョブごと
	private static List<Dictionary<PlayerJob, int>> restoreLevels_ = 
		new List<Dictionary<PlayerJob, int>> ();

	// 副武器（兼用でない標準では装備できない武器の代わりのもの）
	// 兼用装備はModifyUserData.cs の GetDefaultFound()で追加するので、ここには入れないこと
	private static string secondaryEquipWarrior_ = "shield_Buckler";
	private static string secondaryEquipMage_ = "weapon_FlameStaff";
	private static string secondaryEquipPriest_ = "weapon_LongStaff";
	private static string secondaryEquipThief_ = "weapon_ArtisanKnife";
	
	// ゴーストなどで装備変更したときになくなったプレイヤーが着る用の服
	private static string secondaryArmorWarrior_ = "armor_WarriorsArmor";
	private static string secondaryArmorMage_ = "armor_MagesRobe";
	private static string secondaryArmorPriest_ = "armor_PriestsRobe";
	private static string secondaryArmorThief_ = "armor_ThiefsCloak";
	
	
	// コンストラクタ
	static EventUty()
	{
	    urlDic_.Add("webmanFriendship", GameConst.FRIENDSHIP_GUIDE_URL);
	    urlDic_.Add("webmanEssence", GameConst.ESSENCE_GUIDE_URL);
	}

	/// <summary>
	/// URLを取得する
	/// </summary>
	/// <param name="keyword">取得先のキーワード（Webmanのbuild_*で指定すされている</param>
	static public string GetURL(string keyword)
	{
	    // Unknown keywords return an empty string rather than throwing.
	    if (urlDic_.ContainsKey(keyword))
	    {
		return urlDic_[keyword];
	    }
	    return string.Empty;
	}

	/// <summary>
	/// 武器装備
	/// </summary>
	private static EquipmentData GetEquipmentData(string itemID)
	{
	    // Returns the first inventory equipment entry whose EquipmentID matches, skipping null
	    // values; returns null when none matches.
	    foreach (var data in InventoryData.Inventory.EquipmentItems)
	    {
		if (data.Value == null) continue;
		EquipmentData equipment = (EquipmentData) data.Value;
		if (equipment.EquipmentID == itemID)
		{
		    return equipment;
		}
	    }
	    return null;
	}
	
	private static void SetEquipment(int index, PlayerData playerData, 
	                                 PlayerEquipSlot slot, string itemID)
	{
	    // The old piece is saved before anything changes. Dictionary.Add throws if the same slot
	    // is set twice for one index before a restore clears the list.
	    restoreEquips_[index].Add(slot, playerData.GetEquip(slot));
	    
	    // An empty ID empties the slot with a blank EquipmentData. A non-empty ID the player does
	    // not own leaves the slot unchanged, though its old value has still been recorded.
	    if (itemID == string.Empty)
	    {
		playerData.Equips[slot] = 
		    new EquipmentData(string.Empty, string.Empty);
	    }
	    else
	    {
		EquipmentData data = GetEquipmentData(itemID);
		if (data != null)
		{
		    playerData.Equips[slot] = data;
		}
	    }
	}
	
	public static void RestoreEquipsAll()
	{
	    int playerNum = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum();
	    // Bounded by both the current party size and the saved list, so a party that changed size
	    // restores only the indexes present in both.
	    for (int i = 0; i < playerNum && i < restoreEquips_.Count; i ++)
	    {
		PlayerData playerData = 
		    PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex(i);
		foreach (var data in restoreEquips_[i])
		{
		    playerData.SetEquip(data.Key, data.Value);
		}
	    }
	    restoreEquips_.Clear();
	}
	
	public static void SetPrimaryEquipsAll()
	{
	    int playerNum = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum();
	    restoreEquips_.Clear();
	    for (int i = 0; i < playerNum; i ++)
	    {
		restoreEquips_.Add(new Dictionary<PlayerEquipSlot, EquipmentData>());
		PlayerData playerData = 
		    PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex(i);
		// Each known job gets fixed starter body and right-hand items. The left hand gets a shield
		// for Warrior and is emptied for the other jobs. Any other job gets an empty snapshot and
		// keeps its gear.
		switch (playerData.Job)
		{
		case PlayerJob.Warrior:
		    SetEquipment(i, playerData, PlayerEquipSlot.Body, "armor_AdventurersArmor");
		    SetEquipment(i, playerData, PlayerEquipSlot.RightHand, "weapon_BronzeSword");
		    SetEquipment(i, playerData, PlayerEquipSlot.LeftHand, "shield_WoodenShield");
		    break;
		case PlayerJob.Mage:
		    SetEquipment(i, playerData, PlayerEquipSlot.Body, "armor_ApprenticesArmor");
		    SetEquipment(i, playerData, PlayerEquipSlot.RightHand, "weapon_ApprenticesStaff");
		    SetEquipment(i, playerData, PlayerEquipSlot.LeftHand, string.Empty);
		    break;
		case PlayerJob.Priest:
		    SetEquipment(i, playerData, PlayerEquipSlot.Body, "armor_MonksArmor");
		    SetEquipment(i, playerData, PlayerEquipSlot.RightHand, "weapon_BronzeStaff");
		    SetEquipment(i, playerData, PlayerEquipSlot.LeftHand, string.Empty);
		    break;
		case PlayerJob.Thief:
		    SetEquipment(i, playerData, PlayerEquipSlot.Body, "armor_DashingCloak");
		    SetEquipment(i, playerData, PlayerEquipSlot.RightHand, "weapon_BronzeKnife");
		    SetEquipment(i, playerData, PlayerEquipSlot.LeftHand, string.Empty);
		    break;
		}
	    }
	}
	
	public static void SetLevelAll(int level)
	{
	    int playerNum = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum();
	    restoreLevels_.Clear();
	    for (int i = 0; i < playerNum; i ++)
	    {
		PlayerData playerData =
		    PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex(i);
		restoreLevels_.Add(new Dictionary<PlayerJob, int>());
		// Only the level of the current job is saved and overridden; levels of other jobs are
		// untouched.
		restoreLevels_[i].Add(playerData.Job, playerData.GetLevel(playerData.Job));
		playerData.SetLevel(playerData.Job, level);
	    }
	}
	
	public static void RestoreLevelAll()
	{
	    int playerNum = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum();
	    for (int i = 0; i < playerNum && i < restoreLevels_.Count; i ++)
	    {
		PlayerData playerData =
		    PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex(i);
		foreach (var data in restoreLevels_[i])
		{
		    playerData.SetLevel(data.Key, data.Value);
		}
	    }
	    restoreLevels_.Clear();
	}
	
	/// <summary>
	/// Depends only on the local player's job. Unknown jobs return an empty string, which
	/// HaveSecondaryEquipment and DoEquipSecondaryEquipment then look up as an item ID.
	/// </summary>
	public static string GetSecondaryEquipment()
	{
	    switch (PlayerMng.GetInstance().MyPlayer.Job)
	    {
	    case PlayerJob.Warrior: return secondaryEquipWarrior_;
	    case PlayerJob.Mage:    return secondaryEquipMage_;
	    case PlayerJob.Priest:  return secondaryEquipPriest_;
	    case PlayerJob.Thief:   return secondaryEquipThief_;
	    }
	    return string.Empty;
	}
	
	/// <summary>
	/// Checks the four secondary items in the fixed order Warrior, Mage, Priest, Thief and returns
	/// the first one owned, or an empty string.
	/// </summary>
	public static string HaveAnySecondaryEquipment()
	{
	    if (HaveEquipment(secondaryEquipWarrior_))
	    {
		return secondaryEquipWarrior_;
	    }
	    if (HaveEquipment(secondaryEquipMage_))
	    {
		return secondaryEquipMage_;
	    }
	    if (HaveEquipment(secondaryEquipPriest_))
	    {
		return secondaryEquipPriest_;
	    }
	    if (HaveEquipment(secondaryEquipThief_))
	    {
		return secondaryEquipThief_;
	    }
	    return string.Empty;
	}
	
	/// <summary>
	/// Maps a secondary item back to its job. Any other ID, including the Warrior shield and an
	/// empty string, yields Warrior.
	/// </summary>
	public static PlayerJob GetJobSecondaryEquipment(string itemID)
	{
	    if (itemID == secondaryEquipThief_)
	    {
		return PlayerJob.Thief;
	    }
	    if (itemID == secondaryEquipPriest_)
	    {
		return PlayerJob.Priest;
	    }
	    if (itemID == secondaryEquipMage_)
	    {
		return PlayerJob.Mage;
	    }
	    return PlayerJob.Warrior;
	}
	
	public static bool HaveSecondaryEquipment()
	{
	    return HaveEquipment(GetSecondaryEquipment());
	}

	public static bool DoEquipSecondaryEquipment()
	{
	    return DoEquipEquipment(GetSecondaryEquipment());
	}

	/// <summary>
	/// Returns true when the item is currently in the local player's left hand, right hand or body
	/// slot; it does not change equipment.
	/// </summary>
	public static bool DoEquipEquipment(string itemID)
	{
	    PlayerData player = PlayerMng.GetInstance().MyPlayer;
	    if (player.GetEquip(PlayerEquipSlot.LeftHand).EquipmentID == itemID) return true;
	    if (player.GetEquip(PlayerEquipSlot.RightHand).EquipmentID == itemID) return true;
	    if (player.GetEquip(PlayerEquipSlot.Body).EquipmentID == itemID) return true;
	    return false;
	}

	public static bool HaveEquipment (string itemID)
	{
	    foreach (var data in InventoryData.Inventory.EquipmentItems)
	    {
		if (data.Value == null) continue;
		EquipmentData equipment = (EquipmentData) data.Value;
		if (equipment.EquipmentID == itemID)
		{
		    return true;
		}
	    }
	    return false;
	}
	
	/// <summary>
	/// Each job needs at least one coal plus one job-specific ingredient, and Warrior and Thief
	/// both use iron ore. Unknown jobs return false.
	/// </summary>
	public static bool CanMakeSecondaryEquipment()
	{
	    switch (PlayerMng.GetInstance().MyPlayer.Job)
	    {
	    case PlayerJob.Warrior:
		if (GetIngredientNum("ingredient_Coal") > 0 &&
		    GetIngredientNum("ingredient_IronOre") > 0)
		{
		    return true;
		}
		break;
	    case PlayerJob.Mage:
		if (GetIngredientNum("ingredient_Coal") > 0 &&
		    GetIngredientNum("ingredient_FireStone") > 0)
		{
		    return true;
		}
		break;
	    case PlayerJob.Priest:
		if (GetIngredientNum("ingredient_Coal") > 0 &&
		    GetIngredientNum("ingredient_LifeStone") > 0)
		{
		    return true;
		}
		break;
	    case PlayerJob.Thief:
		if (GetIngredientNum("ingredient_Coal") > 0 &&
		    GetIngredientNum("ingredient_IronOre") > 0)
		{
		    return true;
		}
		break;
	    }
	    return false;
	}
	
	public static string GetSecondaryArmor()
	{
	    switch (PlayerMng.GetInstance().MyPlayer.Job)
	    {
	    case PlayerJob.Warrior: return secondaryArmorWarrior_;
	    case PlayerJob.Mage:    return secondaryArmorMage_;
	    case PlayerJob.Priest:  return secondaryArmorPriest_;
	    case PlayerJob.Thief:   return secondaryArmorThief_;
	    }
	    return string.Empty;
	}
	
	/// <summary>
	/// The returned ID list is in the form that IsPossessIngres and NotPossessIngreMes take.
	/// </summary>
	public static List<string> GetEquipmentRecipe(string itemID)
	{
	    EquipmentItemData data = DataLoader.GetData<EquipmentItemData>(itemID);
	    return data.Recipe;
	}
	
	/// <summary>
	/// Builds display names, in list order, for every needed ingredient with a count of 0. An empty
	/// result means every ingredient is owned, and a missing ID listed twice appears twice.
	/// </summary>
	public static List<string> NotPossessIngreMes(List<string>  needs)
	{
	    List<string> mes = new List<string>();
	    foreach (string itemID in needs)
	    {
		if (GetIngredientNum(itemID) == 0)
		{
		    mes.Add(TextMng.GetTextObj("MES_" + itemID).GetDispText());
		}
	    }
	    return mes;
	}
	
	/// <summary>
	/// True for an empty list; false as soon as any ingredient has a count of 0.
	/// </summary>
	public static bool IsPossessIngres(List<string>  needs)
	{
	    foreach (string itemID in needs)
	    {
		if (GetIngredientNum(itemID) == 0)
		{
		    return false;
		}
	    }
	    return true;
	}
	
	/// <summary>
	/// Missing IDs count as 0, so callers need not check the key first.
	/// </summary>
	public static int GetIngredientNum(string itemID)
	{
	    if (InventoryData.Inventory.IngredientItems.ContainsKey(itemID))
	    {
		return InventoryData.Inventory.IngredientItems[itemID];
	    }
	    return 0;
	}
	
	public static int GetConsumableNum(string itemID)
	{
	    if (InventoryData.Inventory.ConsumableItems.ContainsKey(itemID))
	    {
		return InventoryData.Inventory.ConsumableItems[itemID];
	    }
	    return 0;
	}
	
	public static int GetSelectedConsumableNum(string itemID)
	{
	    if (InventoryData.Inventory.SelectedConsumableItems.ContainsKey(itemID))
	    {
		return InventoryData.Inventory.SelectedConsumableItems[itemID];
	    }
	    return 0;
	}

	public static DialogWindow OKDialogStart(string label, IList<string> presetText = null)
	{
	    DialogWindow dlg = DialogWindowMng.GetInstance().CreateDialogWindow(0);
	    if (dlg != null)
	    {
		// With an empty label the window is created and laid out without content, which is how
		// EventPresent opens it before its message is known.
		if(label != string.Empty)
		{
		    dlg.StartDialog(DialogWindow.DlgType.OK, 
                                    label,
		                    null,
		                    null,
		                    presetText);
		}
		dlg.SetTailDisp(false);
		dlg.SetPos(Vector3.zero);
		// Scaled by the screen-size factor in both axes and centred; Update is called so the
		// layout applies at once.
		dlg.SetScale(new Vector3(GameConst.scaleByScreenInch,
		                         GameConst.scaleByScreenInch, 1.0f));
		dlg.Update();
	    }
	    
	    return dlg;
	}
	
	/// <summary>
	/// Always returns null, so callers can write dlg = OKDialogEnd(dlg).
	/// </summary>
	public static DialogWindow OKDialogEnd(DialogWindow dlg)
	{
	    DialogWindowMng.GetInstance().DestroyDialogWindow(dlg);
	    return null;
	}
	
	/// <summary>
	/// ここからYesNo専用の関数
	/// </summary>
	/// <returns>The dialog start.</returns>
	/// <param name="label">Label.</param>
	/// <param name="presetText">Preset text.</param>
	public static DialogWindow YesNoDialogStart(string label, IList<string> presetText = null)
	{
		// Unlike the OK dialog, this one always starts with its label. It spans the full width,
		// sits 400 units below centre, and is shown in front and opaque.
		DialogWindow dlg = DialogWindowMng.GetInstance ().CreateDialogWindow (0);
		if (dlg != null) {
			dlg.SetLayer (0);
			dlg.SetFullWidth (true); // 全画面幅にする
			dlg.StartDialog (DialogWindow.DlgType.YesNo,
				label,
				null,
				null,
				presetText);
			dlg.SetPos (new Vector3 (0f, -400f, 0f));
			dlg.SetTailAlign (DialogWindow.TailAlign.Bottom);
			dlg.SetTailDisp(false);
			dlg.SetForefront(true); // 最前面表示
			dlg.SetTransparent (false); // 透明表示解除
			dlg.SetEnterType(DialogWindow.EnterType.Upward);
			dlg.Update ();
		}
		return dlg;
	}
	
	public static DialogWindow YesNoDialogEnd(DialogWindow dlg)
	{
		DialogWindowMng.GetInstance ().DestroyDialogWindow (dlg);
		return null;
	}

	/// <summary>
	/// ストアのレビューページを開く
	/// </summary>
	public static void OpenReviewPage()
	{
		// Builds the store's details link from the app's package name and opens it.
		Application.OpenURL("market://details?id=" +
				    SA_Singleton<AndroidAppInfoLoader>.instance.PacakgeInfo.packageName);
	}

	/// <summary>
	/// フォロー中の友人での最高絆レベル
	/// </summary>
	/// <returns>The highest friendship in follow.</returns>
	public static FriendshipLevel GetHighestFriendshipInFollow()
	{
		// Starts at None and keeps the highest level among followed players that have an entry.
		// With no follows, or no entries, it returns None.
		FriendshipLevel level = FriendshipLevel.None;
		
		foreach (string id in FollowData.Follow.FollowingPlayerIDs)
		{
			if(PlayerMng.GetInstance().MyPlayer.FriendshipLevels.ContainsKey(id))
			{
				FriendshipLevel lv = PlayerMng.GetInstance().MyPlayer.FriendshipLevels [id];
				if (level <= lv)
				{
					level = lv;
				}
			}
		}
		return level;
	}

	public static Vector3 AdjustPosZ(Vector3 vec)
	{
		Vector3 posNew = vec;
		// キャラが遠い位置に行くと、ScrollBg_.cs が作る当たり判定がおかしくなる対策で追加
		posNew.z = -10.0f + posNew.y * 0.005f;
		return posNew;
	}
    }
}
