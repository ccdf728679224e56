/*
 * Serves as a static toolkit for player data: lookup tables tie equip slots, face parts, model
 * animations and friendship levels to their names or values, and each Search method returns a
 * matching table entry. Server and save dictionaries flow in through the Parse methods, which fill
 * a PlayerData or AFLFaceData in place. Face data goes back out through SerializeFace, and party
 * replicas are written to GameSave. Battle power helpers read the player's job and level through
 * PlayerPowerMng. Quest and dungeon queries act on a given player or on PlayerMng's MyPlayer, and
 * SetupCompletedQuestsToPlayer rebuilds the completed list from current quests.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace Pelrania {

public class PlayerDataHelper {

	//=========================================================================
	// variables
	//=========================================================================

	public struct EquipSlotInfo
	{
		/// <summary>
		/// Slot that this entry describes; SearchEquipSlotInfoByEquipSlot matches on it.
		/// </summary>
		public PlayerEquipSlot equipSlot;
		/// <summary>
		/// Text paired with the slot, stored with the same spelling as the enum member it belongs
		/// to.
		/// </summary>
		public string msgName;
		public EquipSlotInfo(PlayerEquipSlot _equipSlot, string _msgName)
		{
			equipSlot = _equipSlot;
			msgName = _msgName;
		}
	}

	/// <summary>
	/// Three entries, one per hand or body slot. Body comes first, so it is also what
	/// SearchEquipSlotInfoByEquipSlot returns for a slot not in the table.
	/// </summary>
	private static EquipSlotInfo[] g_equipSlotInfoList = {
		new EquipSlotInfo(PlayerEquipSlot.Body, "Body"),
		new EquipSlotInfo(PlayerEquipSlot.LeftHand, "LeftHand"),
		new EquipSlotInfo(PlayerEquipSlot.RightHand, "RightHand")
	};

	/// <summary>
	/// Pairs a face part type with the dictionary key that SerializeFace writes and ParseFace reads
	/// for it.
	/// </summary>
	public struct FacePartsInfo
	{
		public AFLPartsType partsType;
		public string netName;
		public FacePartsInfo(AFLPartsType _partsType, string _netName)
		{
			partsType = _partsType;
			netName = _netName;
		}
	}

	/// <summary>
	/// Holds 23 entries, matching the 23 iterations in SerializeFace and ParseFace. Those loops
	/// cast each index to AFLPartsType and find its entry here, so adding a part means updating
	/// this table and both loop bounds together. The first entry is the fallback for a type that
	/// has no entry.
	/// </summary>
	private static FacePartsInfo[] g_facePartsInfoList = {
		new FacePartsInfo(AFLPartsType.FacelineType, "face"),
		new FacePartsInfo(AFLPartsType.FacelineColor, "faceColor"),
		new FacePartsInfo(AFLPartsType.HairType, "hairFront"),
		new FacePartsInfo(AFLPartsType.HairColor, "hairColor"),
		new FacePartsInfo(AFLPartsType.EyebrowType, "eyebrow"),
		new FacePartsInfo(AFLPartsType.EyebrowScale, "eyebrowScale"),
		new FacePartsInfo(AFLPartsType.EyebrowRotate, "eyebrowRotate"),
		new FacePartsInfo(AFLPartsType.EyebrowX, "eyebrowX"),
		new FacePartsInfo(AFLPartsType.EyebrowY, "eyebrowY"),
		new FacePartsInfo(AFLPartsType.EyeType, "eye"),
		new FacePartsInfo(AFLPartsType.EyeScale, "eyeScale"),
		new FacePartsInfo(AFLPartsType.EyeRotate, "eyeRotate"),
		new FacePartsInfo(AFLPartsType.EyeX, "eyeX"),
		new FacePartsInfo(AFLPartsType.EyeY, "eyeY"),
		new FacePartsInfo(AFLPartsType.NoseType, "nose"),
		new FacePartsInfo(AFLPartsType.NoseScale, "noseScale"),
		new FacePartsInfo(AFLPartsType.NoseY, "noseY"),
		new FacePartsInfo(AFLPartsType.MouthType, "mouth"),
		new FacePartsInfo(AFLPartsType.MouthScale, "mouthScale"),
		new FacePartsInfo(AFLPartsType.MouthY, "mouthY"),
		new FacePartsInfo(AFLPartsType.BodyHeight, "bodyHeight"),
		new FacePartsInfo(AFLPartsType.BodyBuild, "bodyBuild"),
		new FacePartsInfo(AFLPartsType.AccessoryTypes, "accessories")
	};

	/// <summary>
	/// Describes one animation: the clip name for normal use, the clip name used when both hands
	/// are taken, and whether the clip loops.
	/// </summary>
	public struct ModelAnimInfo
	{
		public AvatarModel.AnimType animType;
		public string animName;
		public string twoHandedAnimName;
		public bool isLoop;
		public ModelAnimInfo(AvatarModel.AnimType _animType,
		                     string _animName,
		                     string _twoHandedAnimName,
		                     bool _isLoop)
		{
			animType = _animType;
			animName = _animName;
			twoHandedAnimName = _twoHandedAnimName;
			isLoop = _isLoop;
		}
	}

	/// <summary>
	/// Only BattleWait and Attack have a two-handed name that differs from the normal name. Every
	/// _BH type uses its bothhands clip in both fields. Wait, the first entry, is the fallback for
	/// a type that has no entry.
	/// </summary>
	private static ModelAnimInfo[] g_modelAnimInfoList = {
		new ModelAnimInfo(AvatarModel.AnimType.Wait, "wait_001", "wait_001", true),
		new ModelAnimInfo(AvatarModel.AnimType.Run, "run_001", "run_001", true),
		new ModelAnimInfo(AvatarModel.AnimType.BattleWait, "battle_wait_001", "bothhands_battle_wait_001", true),
		new ModelAnimInfo(AvatarModel.AnimType.Attack, "attack_001", "bothhands_attack_001", false),
		new ModelAnimInfo(AvatarModel.AnimType.ChantBegin, "chant_001", "chant_001", false),
		new ModelAnimInfo(AvatarModel.AnimType.ChantMain, "chant_002", "chant_002", true),
		new ModelAnimInfo(AvatarModel.AnimType.ChantEnd, "chant_003", "chant_003", false),
		new ModelAnimInfo(AvatarModel.AnimType.Damage, "damage_001", "damage_001", false),
		new ModelAnimInfo(AvatarModel.AnimType.Down, "down_001", "down_001", false),
		new ModelAnimInfo(AvatarModel.AnimType.Wait_BH, "bothhands_wait_001", "bothhands_wait_001", true),
		new ModelAnimInfo(AvatarModel.AnimType.Run_BH, "bothhands_run_001", "bothhands_run_001", true),
		new ModelAnimInfo(AvatarModel.AnimType.BattleWait_BH, "bothhands_battle_wait_001", "bothhands_battle_wait_001", true),
		new ModelAnimInfo(AvatarModel.AnimType.Attack_BH, "bothhands_attack_001", "bothhands_attack_001", false),
		new ModelAnimInfo(AvatarModel.AnimType.Damage_BH, "bothhands_damage_001", "bothhands_damage_001", false),
		new ModelAnimInfo(AvatarModel.AnimType.Down_BH, "bothhands_down_001", "bothhands_down_001", false)
	};

	/// <summary>
	/// Maps a friendship level to the number of extra levels that GetPlayerFriendshipPower adds on
	/// top of level 1 when it reads power data.
	/// </summary>
	public struct FriendshipInfo
	{
		public FriendshipLevel friendshipLevel;
		public int bonusPowerLevel;
		public FriendshipInfo(FriendshipLevel _friendshipLevel, int _bonusPowerLevel)
		{
			friendshipLevel = _friendshipLevel;
			bonusPowerLevel = _bonusPowerLevel;
		}
	}
	
	/// <summary>
	/// Bonus levels rise from 0 for None to 15 for Platinum. None is first, so an unknown level
	/// falls back to a bonus of 0.
	/// </summary>
	private static FriendshipInfo[] g_friendshipInfoList = {
		new FriendshipInfo(FriendshipLevel.None, 0),
		new FriendshipInfo(FriendshipLevel.Bronze, 1),
		new FriendshipInfo(FriendshipLevel.Silver, 5),
		new FriendshipInfo(FriendshipLevel.Gold, 10),
		new FriendshipInfo(FriendshipLevel.Platinum, 15)
	};

	//=========================================================================
	// functions
	//=========================================================================

	public static EquipSlotInfo SearchEquipSlotInfoByEquipSlot(PlayerEquipSlot equipSlot)
	{
		// Linear search over the table. When no entry matches, the first (Body) entry is returned
		// rather than a default struct, so callers always get a filled-in name.
		int index;
		for (index = 0; index < g_equipSlotInfoList.Length; index++) {
			if (g_equipSlotInfoList[index].equipSlot == equipSlot) {
				return g_equipSlotInfoList[index];
			}
		}
		
		return g_equipSlotInfoList[0];
	}

	public static FacePartsInfo SearchFacePartsInfoByPartsType(AFLPartsType partsType)
	{
		// Same linear search. A type with no entry yields the FacelineType entry and its "face"
		// key, which would send values to the wrong key.
		int index;
		for (index = 0; index < g_facePartsInfoList.Length; index++) {
			if (g_facePartsInfoList[index].partsType == partsType) {
				return g_facePartsInfoList[index];
			}
		}
		
		return g_facePartsInfoList[0];
	}

	public static ModelAnimInfo SearchModelAnimInfoByAnimType(AvatarModel.AnimType animType)
	{
		// Linear search. A type with no entry falls back to the Wait entry, so the caller still
		// gets a playable looping clip.
		int index;
		for (index = 0; index < g_modelAnimInfoList.Length; index++) {
			if (g_modelAnimInfoList[index].animType == animType) {
				return g_modelAnimInfoList[index];
			}
		}
		
		return g_modelAnimInfoList[0];
	}

	public static FriendshipInfo SearchFriendshipInfoByFriendshipLevel(FriendshipLevel friendshipLevel)
	{
		// Linear search. A level with no entry falls back to None, which has 0 bonus levels.
		int index;
		for (index = 0; index < g_friendshipInfoList.Length; index++) {
			if (g_friendshipInfoList[index].friendshipLevel == friendshipLevel) {
				return g_friendshipInfoList[index];
			}
		}
		
		return g_friendshipInfoList[0];
	}

	public static List<Essence> GetEssenceList() 
	{
		// Enum.GetValues lists every Essence value, ordered by underlying value. The cast and
		// ToList turn them into a new list on each call, so callers may change the list freely.
		return System.Linq.Enumerable.Cast<Essence>(Enum.GetValues(typeof(Essence))).ToList();
	}

	public static BattlePower GetPlayerBasePower(PlayerData player) {
		// A new BattlePower is returned even when the player is null or has no power data, so
		// callers never get null back.
		BattlePower power = new BattlePower();
		solritor.Debug.Assert(power != null);
		
		if (player != null) {
			// Power comes from the level of the player's current job only, not from levels in
			// other jobs.
			int playerLevel = player.GetLevel(player.Job);
			PlayerPowerData powerData = PlayerPowerMng.GetPowerData(player.Job, playerLevel);
			if (powerData != null) {
				power.CopyFrom(powerData.BasePower);
			}
		}
		
		return power;
	}

	public static BattlePower GetPlayerFriendshipPower(PlayerData player)
	{
		// The result is the bonus that friendship adds, not a full stat block. It is the base
		// power at level 1 plus the bonus levels, minus the base power at level 1.
		BattlePower power = new BattlePower();
		solritor.Debug.Assert(power != null);
		
		if (player != null) {
			// The level stays None for the local player, for a player MyPlayer has no friendship
			// entry for, or when MyPlayer is null. In each case the bonus is 0.
			FriendshipLevel friendshipLevel = FriendshipLevel.None;
			// Friendship is always read from MyPlayer's table, so the result depends on who the
			// local player is, not on the player passed in.
			PlayerData myPlayer = PlayerMng.GetInstance().MyPlayer;
			if ((myPlayer != null) &&
			    (player.PlayerID != myPlayer.PlayerID) &&
			    myPlayer.FriendshipLevels.ContainsKey(player.PlayerID)) {
				friendshipLevel = myPlayer.FriendshipLevels[player.PlayerID];
			}
			
			PlayerDataHelper.FriendshipInfo friendshipInfo = SearchFriendshipInfoByFriendshipLevel(friendshipLevel);
			PlayerPowerData itemPowerData = PlayerPowerMng.GetPowerData(player.Job, 1);
			// Example: Silver has a bonus of 5, so final data is read at level 6. Subtracting
			// level 1 leaves the gain from five levels. With None, both lookups use level 1 and
			// the difference is the change between identical stats.
			PlayerPowerData finalPowerData = PlayerPowerMng.GetPowerData(player.Job,
			                                                             1 + friendshipInfo.bonusPowerLevel);
			power.CopyFrom(finalPowerData.BasePower);
			power.Sub(itemPowerData.BasePower);
		}
		
		return power;
	}

	public static void SetupInitialEquipmentByJob(PlayerData player, bool isEmptyHanded = false) {
		if (player != null) {
			// The body slot is always filled with the job's starting armor. Each new EquipmentData
			// gets an empty key, so these are not linked to inventory entries.
			player.SetEquip(PlayerEquipSlot.Body,
			                new EquipmentData(PlayerDataHelper.GetInitialEquipmentIDByJob(player.Job, PlayerEquipSlot.Body),
			                                  string.Empty));
			// When empty-handed, both hands get EquipmentData with an empty ID instead of being
			// left alone, which clears anything equipped before.
			if (isEmptyHanded) {
				player.SetEquip(PlayerEquipSlot.LeftHand,
				                new EquipmentData(string.Empty, string.Empty));
				player.SetEquip(PlayerEquipSlot.RightHand,
				                new EquipmentData(string.Empty, string.Empty));
			}
			else {
				// Mage, Priest and Thief have no starting left-hand item, so their left slot gets
				// an empty ID here as well.
				player.SetEquip(PlayerEquipSlot.LeftHand,
				                new EquipmentData(PlayerDataHelper.GetInitialEquipmentIDByJob(player.Job, PlayerEquipSlot.LeftHand),
				                                  string.Empty));
				player.SetEquip(PlayerEquipSlot.RightHand,
				                new EquipmentData(PlayerDataHelper.GetInitialEquipmentIDByJob(player.Job, PlayerEquipSlot.RightHand),
				                                  string.Empty));
			}
		}
	}

	/// <summary>
	/// Builds the equipped-equipment record for saving from whatever starting items the inventory
	/// already holds. It does not create items.
	/// </summary>
	public static IDictionary<string, System.Object> MakeInitialEquippedEquipments(PlayerJob job)
	{
		// Each ID and key starts empty, so a slot whose starting item is not in the inventory is
		// saved as empty.
		string EquippedBodyEquipmentID = string.Empty;
		string EquippedBodyEquipmentKey = string.Empty;
		string EquippedLeftHandEquipmentID = string.Empty;
		string EquippedLeftHandEquipmentKey = string.Empty;
		string EquippedRightHandEquipmentID = string.Empty;
		string EquippedRightHandEquipmentKey = string.Empty;

		// The inventory lookup is by the job's starting item ID. Its EquipmentID and EquipmentKey
		// are copied so the saved record points at that inventory entry.
		EquipmentData equipment = InventoryData.Inventory.SearchEquipmentData(PlayerDataHelper.GetInitialEquipmentIDByJob(job, PlayerEquipSlot.Body), null);
		if (equipment != null) {
			EquippedBodyEquipmentID = equipment.EquipmentID;
			EquippedBodyEquipmentKey = equipment.EquipmentKey;
		}

		equipment = InventoryData.Inventory.SearchEquipmentData(PlayerDataHelper.GetInitialEquipmentIDByJob(job, PlayerEquipSlot.LeftHand), null);
		if (equipment != null) {
			EquippedLeftHandEquipmentID = equipment.EquipmentID;
			EquippedLeftHandEquipmentKey = equipment.EquipmentKey;
		}

		equipment = InventoryData.Inventory.SearchEquipmentData(PlayerDataHelper.GetInitialEquipmentIDByJob(job, PlayerEquipSlot.RightHand), null);
		if (equipment != null) {
			EquippedRightHandEquipmentID = equipment.EquipmentID;
			EquippedRightHandEquipmentKey = equipment.EquipmentKey;
		}

		// All six values are passed in body, left-hand, right-hand order, each as an ID followed
		// by a key.
		return InventoryData.Inventory.MakeEquippedEquipmentsForSave(EquippedBodyEquipmentID, EquippedBodyEquipmentKey,
		                                                             EquippedLeftHandEquipmentID, EquippedLeftHandEquipmentKey,
		                                                             EquippedRightHandEquipmentID, EquippedRightHandEquipmentKey);
	}

	public static string GetInitialEquipmentIDByJob(PlayerJob job, PlayerEquipSlot slot)
	{
		// Fixed table of starting gear by job and slot. A job or slot not listed falls through to
		// the empty string at the end, as do the explicit empty left hands of Mage, Priest and
		// Thief.
		switch (job) {
		case PlayerJob.Warrior:
			switch (slot) {
			case PlayerEquipSlot.Body:
				return "armor_AdventurersArmor";
			case PlayerEquipSlot.LeftHand:
				return "shield_WoodenShield";
			case PlayerEquipSlot.RightHand:
				return "weapon_BronzeSword";
			}
			break;
		case PlayerJob.Mage:
			switch (slot) {
			case PlayerEquipSlot.Body:
				return "armor_ApprenticesArmor";
			case PlayerEquipSlot.LeftHand:
				return string.Empty;
			case PlayerEquipSlot.RightHand:
				return "weapon_ApprenticesStaff";
			}
			break;
		case PlayerJob.Priest:
			switch (slot) {
			case PlayerEquipSlot.Body:
				return "armor_MonksArmor";
			case PlayerEquipSlot.LeftHand:
				return string.Empty;
			case PlayerEquipSlot.RightHand:
				return "weapon_BronzeStaff";
			}
			break;
		case PlayerJob.Thief:
			switch (slot) {
			case PlayerEquipSlot.Body:
				return "armor_DashingCloak";
			case PlayerEquipSlot.LeftHand:
				return string.Empty;
			case PlayerEquipSlot.RightHand:
				return "weapon_BronzeKnife";
			}
			break;
		}

		return string.Empty;
	}

	public static void SaveReplicaParty() {
		// The replica must be stored before Save so that this save writes the new party list.
		GameSave.SetReplica("partyList", MakeReplicaPartyList());
		GameSave.Save(false);
	}

	public static IDictionary<string, System.Object> MakeReplicaPartyList()
	{
		// Keyed by PlayerID. Dictionary.Add throws if two party members share an ID.
		Dictionary<string, System.Object> result = new Dictionary<string, System.Object>();
		PlayerData playerData;
		int partyMemberCount = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum();

		// The count is read once before the loop, so the party should not change while the list is
		// being built.
		for (int index = 0; index < partyMemberCount; index++) {
			playerData = PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex(index);

			// Each value is whatever GetReplicaData returns for that member.
			result.Add(playerData.PlayerID, playerData.GetReplicaData());
		}

		return result;
	}

	public static void ParseAvatar(IDictionary<string, object> data)
	{
		// Both "player" and "avatars" are read with the indexer, so the caller must supply both
		// keys. A value of the wrong type becomes null through "as", and the method then does
		// nothing.
		PlayerData player = data["player"] as PlayerData;
		IDictionary avatarTable = data["avatars"] as IDictionary;
		if ((player != null) && (avatarTable != null)) {
			// The avatar entry is found by the player's ID. A value that is not an IDictionary
			// becomes null, and ParseFace then keeps its randomized defaults.
			IDictionary faceDic = avatarTable[player.PlayerID] as IDictionary;
			PlayerDataHelper.ParseFace(player.FaceData, faceDic);
			// Set even when no face entry was found, because ParseFace always leaves the face data
			// filled in.
			player.FaceDataReceived = true;
		}
	}

	public static void SerializeFace(IDictionary faceDic, AFLFaceData faceData)
	{
		// Walks all 23 table entries by index and writes each part under its key. Type parts are
		// turned into names with GetNetNameByPartsNo. Colors, positions, scales and body values
		// are written as raw numbers. IDictionary.Add throws if a key is already present, so
		// faceDic is expected to start without these keys.
		for (int index = 0; index < 23; index++) {
			PlayerDataHelper.FacePartsInfo info = PlayerDataHelper.SearchFacePartsInfoByPartsType((AFLPartsType)index);

			switch (info.partsType) {
			case AFLPartsType.FacelineType:
				faceDic.Add(info.netName,
				            AvatarFaceParts.GetNetNameByPartsNo(AvatarFaceParts.PARTS_TYPE.FACELINE, faceData.FacelineType));
				break;
			case AFLPartsType.HairType:
				// One hair number is written under two keys, "hairFront" and "hairBack", each
				// converted with its own parts type. ParseFace reads back only "hairFront".
				faceDic.Add("hairFront",
				            AvatarFaceParts.GetNetNameByPartsNo(AvatarFaceParts.PARTS_TYPE.HAIR_F, faceData.HairType));
				faceDic.Add("hairBack",
				            AvatarFaceParts.GetNetNameByPartsNo(AvatarFaceParts.PARTS_TYPE.HAIR_B, faceData.HairType));
				break;
			case AFLPartsType.EyebrowType:
				// The eyebrow and eye types are converted with the left-side parts types, and the
				// same name stands for both sides.
				faceDic.Add(info.netName,
				            AvatarFaceParts.GetNetNameByPartsNo(AvatarFaceParts.PARTS_TYPE.EYEBROW_L, faceData.EyebrowType));
				break;
			case AFLPartsType.EyeType:
				faceDic.Add(info.netName,
				            AvatarFaceParts.GetNetNameByPartsNo(AvatarFaceParts.PARTS_TYPE.EYE_L, faceData.EyeType));
				break;
			case AFLPartsType.NoseType:
				faceDic.Add(info.netName,
				            AvatarFaceParts.GetNetNameByPartsNo(AvatarFaceParts.PARTS_TYPE.NOSE, faceData.NoseType));
				break;
			case AFLPartsType.MouthType:
				faceDic.Add(info.netName,
				            AvatarFaceParts.GetNetNameByPartsNo(AvatarFaceParts.PARTS_TYPE.MOUTH, faceData.MouthType));
				break;
			case AFLPartsType.FacelineColor:
				faceDic.Add(info.netName, faceData.FacelineColor);
				break;
			case AFLPartsType.HairColor:
				faceDic.Add(info.netName, faceData.HairColor);
				break;
			case AFLPartsType.EyebrowX:
				faceDic.Add(info.netName, faceData.EyebrowX);
				break;
			case AFLPartsType.EyebrowY:
				faceDic.Add(info.netName, faceData.EyebrowY);
				break;
			case AFLPartsType.EyebrowRotate:
				faceDic.Add(info.netName, faceData.EyebrowRotate);
				break;
			case AFLPartsType.EyebrowScale:
				faceDic.Add(info.netName, faceData.EyebrowScale);
				break;
			case AFLPartsType.EyeX:
				faceDic.Add(info.netName, faceData.EyeX);
				break;
			case AFLPartsType.EyeY:
				faceDic.Add(info.netName, faceData.EyeY);
				break;
			case AFLPartsType.EyeRotate:
				faceDic.Add(info.netName, faceData.EyeRotate);
				break;
			case AFLPartsType.EyeScale:
				faceDic.Add(info.netName, faceData.EyeScale);
				break;
			case AFLPartsType.NoseY:
				faceDic.Add(info.netName, faceData.NoseY);
				break;
			case AFLPartsType.NoseScale:
				faceDic.Add(info.netName, faceData.NoseScale);
				break;
			case AFLPartsType.MouthY:
				faceDic.Add(info.netName, faceData.MouthY);
				break;
			case AFLPartsType.MouthScale:
				faceDic.Add(info.netName, faceData.MouthScale);
				break;
			case AFLPartsType.BodyHeight:
				faceDic.Add(info.netName, faceData.BodyHeight);
				break;
			case AFLPartsType.BodyBuild:
				faceDic.Add(info.netName, faceData.BodyBuild);
				break;
			case AFLPartsType.AccessoryTypes:
				// Accessories are numbered from 1, so the list [a, b] gives "accessory_1" and
				// "accessory_2". ParseFace reads back at most accessory_1 to accessory_8.
				for (int i = 0; i < faceData.AccessoryTypes.Count; i++) {
					string netName = "accessory_" + (1 + i).ToString();
					faceDic.Add(netName,
					            AvatarFaceParts.GetNetNameByPartsNo(AvatarFaceParts.PARTS_TYPE.ACCESSORY, faceData.AccessoryTypes[i]));
				}
				break;
			}
		}
	}

	// サーバーから送られてきた顔データをデシリアライズ(ロジックから使いやすいようにパースする)
	public static void ParseFace(AFLFaceData faceData, IDictionary faceDic)
	{
		// Every field is set to a random or fixed default first. When faceDic is null these
		// defaults are the result. Range with ints excludes the upper bound, so FacelineType gets
		// 0 to 5, matching the later clamp.
		faceData.FacelineType   = UnityEngine.Random.Range(0, 6);
		faceData.HairType       = UnityEngine.Random.Range(0, 32);
		faceData.EyebrowType    = UnityEngine.Random.Range(0, 12);
		faceData.EyeType        = UnityEngine.Random.Range(0, 20);
		faceData.NoseType       = UnityEngine.Random.Range(0, 14);
		faceData.MouthType      = UnityEngine.Random.Range(0, 20);
		faceData.FacelineColor  = 0;
		faceData.HairColor      = UnityEngine.Random.Range(0, 8);
		faceData.EyebrowX       = 5;
		faceData.EyebrowY       = 5;
		faceData.EyebrowRotate  = 5;
		faceData.EyebrowScale   = 5;
		faceData.EyeX           = 5;
		faceData.EyeY           = 5;
		faceData.EyeRotate      = 5;
		faceData.EyeScale       = 5;
		faceData.NoseY          = 5;
		faceData.NoseScale      = 5;
		faceData.MouthY         = 5;
		faceData.MouthScale     = 5;
		faceData.BodyHeight     = 63;
		faceData.BodyBuild      = 63;
		// The accessory list is emptied so that parsing builds it from nothing and does not add to
		// an earlier face.
		faceData.AccessoryTypes.Clear();
		if (faceDic == null) {
			return;
		}
		// パーツ分ループ
		string netName;
		int value;
		PlayerDataHelper.FacePartsInfo partsInfo;
		int setValue;
		
		// When faceDic is present, every part is overwritten. A missing or null key gives netName
		// "" or value 0, which then clamps to 0, so the randomized defaults and the 5s and 63s
		// above do not survive. For example, a missing "bodyHeight" gives BodyHeight 0, not 63.
		for (int index = 0; index < 23; index++) {
			partsInfo = PlayerDataHelper.SearchFacePartsInfoByPartsType((AFLPartsType)index);
			
			// Reset on each iteration so that a value read for one part is not reused for the
			// next.
			netName = string.Empty;
			value = 0;
			switch (partsInfo.partsType) {
			case AFLPartsType.FacelineType:
			case AFLPartsType.HairType:
			case AFLPartsType.EyebrowType:
			case AFLPartsType.EyeType:
			case AFLPartsType.NoseType:
			case AFLPartsType.MouthType:
				// Type parts arrive as name strings and are turned into numbers in the second
				// switch.
				if (faceDic.Contains(partsInfo.netName) && (faceDic[partsInfo.netName] != null)) {
					netName = Convert.ToString(faceDic[partsInfo.netName]);
				}
				break;
			case AFLPartsType.FacelineColor:
			case AFLPartsType.HairColor:
			case AFLPartsType.EyebrowScale:
			case AFLPartsType.EyebrowRotate:
			case AFLPartsType.EyebrowX:
			case AFLPartsType.EyebrowY:
			case AFLPartsType.EyeScale:
			case AFLPartsType.EyeRotate:
			case AFLPartsType.EyeX:
			case AFLPartsType.EyeY:
			case AFLPartsType.NoseScale:
			case AFLPartsType.NoseY:
			case AFLPartsType.MouthScale:
			case AFLPartsType.MouthY:
			case AFLPartsType.BodyHeight:
			case AFLPartsType.BodyBuild:
				if (faceDic.Contains(partsInfo.netName) && (faceDic[partsInfo.netName] != null)) {
					// Numeric parts are parsed as double and then truncated toward zero, so "4.7"
					// becomes 4 and "-0.5" becomes 0. A string that double.Parse rejects throws
					// and stops parsing partway through.
					value = (int)(double.Parse(faceDic[partsInfo.netName].ToString()));
				}
				break;
			}
			// The second switch turns the raw name or number into a stored value and clamps it to
			// that part's range. Example: an EyeX of 14 becomes 10, and -3 becomes 0.
			switch (partsInfo.partsType) {
			case AFLPartsType.FacelineType:
				setValue = 0;
				if (string.IsNullOrEmpty(netName) == false) {
					// The hair number is read from the front-hair name only, matching the single
					// "hairFront" key in the table.
					setValue = AvatarFaceParts.GetPartsNoByNetName(AvatarFaceParts.PARTS_TYPE.FACELINE, netName);
				}
				faceData.FacelineType = PlayerDataHelper.ClampNumber(setValue, 0, 5);
				break;
			case AFLPartsType.HairType:
				setValue = 0;
				if (string.IsNullOrEmpty(netName) == false) {
					setValue = AvatarFaceParts.GetPartsNoByNetName(AvatarFaceParts.PARTS_TYPE.HAIR_F, netName);
				}
				faceData.HairType = PlayerDataHelper.ClampNumber(setValue, 0, 31);
				break;
			case AFLPartsType.EyebrowType:
				setValue = 0;
				if (string.IsNullOrEmpty(netName) == false) {
					setValue = AvatarFaceParts.GetPartsNoByNetName(AvatarFaceParts.PARTS_TYPE.EYEBROW_L, netName);
				}
				faceData.EyebrowType = PlayerDataHelper.ClampNumber(setValue, 0, 11);
				break;
			case AFLPartsType.EyeType:
				setValue = 0;
				if (string.IsNullOrEmpty(netName) == false) {
					setValue = AvatarFaceParts.GetPartsNoByNetName(AvatarFaceParts.PARTS_TYPE.EYE_L, netName);
				}
				faceData.EyeType = PlayerDataHelper.ClampNumber(setValue, 0, 19);
				break;
			case AFLPartsType.NoseType:
				setValue = 0;
				if (string.IsNullOrEmpty(netName) == false) {
					setValue = AvatarFaceParts.GetPartsNoByNetName(AvatarFaceParts.PARTS_TYPE.NOSE, netName);
				}
				faceData.NoseType = PlayerDataHelper.ClampNumber(setValue, 0, 13);
				break;
			case AFLPartsType.MouthType:
				setValue = 0;
				if (string.IsNullOrEmpty(netName) == false) {
					setValue = AvatarFaceParts.GetPartsNoByNetName(AvatarFaceParts.PARTS_TYPE.MOUTH, netName);
				}
				faceData.MouthType = PlayerDataHelper.ClampNumber(setValue, 0, 19);
				break;
			case AFLPartsType.FacelineColor:
				setValue = value;
				faceData.FacelineColor = PlayerDataHelper.ClampNumber(setValue, 0, 7);
				break;
			case AFLPartsType.HairColor:
				setValue = value;
				faceData.HairColor = PlayerDataHelper.ClampNumber(setValue, 0, 7);
				break;
			case AFLPartsType.EyebrowX:
				setValue = value;
				faceData.EyebrowX = PlayerDataHelper.ClampNumber(setValue, 0, 10);
				break;
			case AFLPartsType.EyebrowY:
				setValue = value;
				faceData.EyebrowY = PlayerDataHelper.ClampNumber(setValue, 0, 10);
				break;
			case AFLPartsType.EyebrowRotate:
				setValue = value;
				faceData.EyebrowRotate = PlayerDataHelper.ClampNumber(setValue, 0, 10);
				break;
			case AFLPartsType.EyebrowScale:
				setValue = value;
				faceData.EyebrowScale = PlayerDataHelper.ClampNumber(setValue, 0, 10);
				break;
			case AFLPartsType.EyeX:
				setValue = value;
				faceData.EyeX = PlayerDataHelper.ClampNumber(setValue, 0, 10);
				break;
			case AFLPartsType.EyeY:
				setValue = value;
				faceData.EyeY = PlayerDataHelper.ClampNumber(setValue, 0, 10);
				break;
			case AFLPartsType.EyeRotate:
				setValue = value;
				faceData.EyeRotate = PlayerDataHelper.ClampNumber(setValue, 0, 10);
				break;
			case AFLPartsType.EyeScale:
				setValue = value;
				faceData.EyeScale = PlayerDataHelper.ClampNumber(setValue, 0, 10);
				break;
			case AFLPartsType.NoseY:
				setValue = value;
				faceData.NoseY = PlayerDataHelper.ClampNumber(setValue, 0, 10);
				break;
			case AFLPartsType.NoseScale:
				setValue = value;
				faceData.NoseScale = PlayerDataHelper.ClampNumber(setValue, 0, 10);
				break;
			case AFLPartsType.MouthY:
				setValue = value;
				faceData.MouthY = PlayerDataHelper.ClampNumber(setValue, 0, 10);
				break;
			case AFLPartsType.MouthScale:
				setValue = value;
				faceData.MouthScale = PlayerDataHelper.ClampNumber(setValue, 0, 10);
				break;
			case AFLPartsType.BodyHeight:
				setValue = value;
				faceData.BodyHeight = PlayerDataHelper.ClampNumber(setValue, 0, 127);
				break;
			case AFLPartsType.BodyBuild:
				setValue = value;
				faceData.BodyBuild = PlayerDataHelper.ClampNumber(setValue, 0, 127);
				break;
			case AFLPartsType.AccessoryTypes:
				// Checks the fixed keys accessory_1 to accessory_8. Entries that are absent or
				// null are skipped. A present entry that is empty maps to 0, and numbers already
				// in the list are not added again, so duplicates collapse to one.
				for (int i = 0; i < 8; i++) {
					string accessory = "accessory_" + (1 + i).ToString();
					if (faceDic.Contains(accessory) && (faceDic[accessory] != null)) {
						setValue = 0;
						netName = Convert.ToString(faceDic[accessory]);
						if (string.IsNullOrEmpty(netName) == false) {
							setValue = AvatarFaceParts.GetPartsNoByNetName(AvatarFaceParts.PARTS_TYPE.ACCESSORY, netName);
						}
						if (faceData.AccessoryTypes.Contains(setValue) == false) {
							faceData.AccessoryTypes.Add(setValue);
						}
					}
				}
				break;
			}
		}
	}

    private static int ParseFaceStringToNumber(string str, int top, int size)
    {
        // Reads up to size characters from top as decimal digits. Example: "12345" with top 1 and
        // size 3 gives 234. Reading stops early at the end of the string, so "12" with top 1 and
        // size 3 gives 2.
        int tmp = 0;
        for (int i = 0; i < size; i++)
        {
            if (top + i >= str.Length)
            {
                break;
            }
            tmp *= 10;
            // Subtracting '0' turns a digit character into its value. The code assumes digits
            // only.
            tmp += (str[top + i] - '0');
        }
        return tmp;
    }
    
    private static int ClampNumber(int x, int low, int high) {
        // Returns low or high when x is outside them. This assumes low <= high, which every caller
        // here passes.
        if (x < low) {
            return low;
        }
        
        if (x > high) {
            return high;
        }
        
        return x;
    }

	public static void ParseSnapshot(IDictionary<string, object> data)
	{
		// As in ParseAvatar, both keys must be present. The snapshot for the player's ID is
		// applied in place, and a missing or wrong-typed snapshot leaves the player unchanged.
		PlayerData player = data["player"] as PlayerData;
		IDictionary snapshotTable = data["snapshots"] as IDictionary;
		if ((player != null) && (snapshotTable != null)) {
			IDictionary<string, object> playerDic = snapshotTable[player.PlayerID] as IDictionary<string, object>;
			PlayerDataHelper.ParseToPlayer(playerDic, player);
			// Set whenever both the player and the table exist, even when the player's own
			// snapshot entry was not a dictionary.
			player.SnapshotReceived = true;
		}
	}

	public static void ParseToPlayer(IDictionary<string, object> playerDic, PlayerData player)
	{
		// Each field is written only when its key is present with a non-null value, so a partial
		// snapshot updates just those fields and keeps the rest.
		if (playerDic.ContainsKey("id") && (playerDic["id"] != null)) {
			player.PlayerID = playerDic["id"].ToString();
		}
		if (playerDic.ContainsKey("name") && (playerDic["name"] != null)) {
			player.Name = playerDic["name"].ToString();
		}
		if (playerDic.ContainsKey("gender") && (playerDic["gender"] != null)) {
			// Enum names are parsed ignoring case, so "warrior" and "Warrior" both work. An
			// unknown name throws.
			player.Gender = (PlayerGender)System.Enum.Parse(typeof(PlayerGender), playerDic["gender"].ToString(), true);
		}
		if (playerDic.ContainsKey("facebookID") && (playerDic["facebookID"] != null)) {
			player.FacebookID = playerDic["facebookID"].ToString();
		}
		if (playerDic.ContainsKey("job") && (playerDic["job"] != null)) {
			player.Job = (PlayerJob)System.Enum.Parse(typeof(PlayerJob), playerDic["job"].ToString(), true);
		}
		if (playerDic.ContainsKey("experience") && (playerDic["experience"] != null)) {
			IDictionary<string, object> expDic = playerDic["experience"] as IDictionary<string, object>;
			if (expDic != null) {
				// Keys are job names and values are integer experience amounts. Each job present
				// is set on its own, and jobs not in the dictionary keep their values.
				foreach (KeyValuePair<string, object> entry in expDic) {
					PlayerJob job = (PlayerJob)System.Enum.Parse(typeof(PlayerJob), entry.Key.ToString(), true);
					int exp = int.Parse(entry.Value.ToString());
					player.SetExp(job, exp);
				}
			}
		}
		if (playerDic.ContainsKey("expToNextLevel") && (playerDic["expToNextLevel"] != null)) {
			IDictionary<string, object> expTNLDic = playerDic["expToNextLevel"] as IDictionary<string, object>;
			if (expTNLDic != null) {
				foreach (KeyValuePair<string, object> entry in expTNLDic) {
					PlayerJob job = (PlayerJob)System.Enum.Parse(typeof(PlayerJob), entry.Key.ToString(), true);
					int expTNL = int.Parse(entry.Value.ToString());
					player.SetExpToNextLevel(job, expTNL);
				}
				// Only flagged once a dictionary was actually read, even if it was empty.
				player.ExpsTNLReceived = true;
			}
		}
		if (playerDic.ContainsKey("levels") && (playerDic["levels"] != null)) {
			IDictionary<string, object> lvDic = playerDic["levels"] as IDictionary<string, object>;
			if (lvDic != null) {
				foreach (KeyValuePair<string, object> entry in lvDic)
				{
					PlayerJob job = (PlayerJob)System.Enum.Parse(typeof(PlayerJob), entry.Key.ToString(), true);
					int lv = int.Parse(entry.Value.ToString());
					player.SetLevel(job, lv);
				}
			}
		}
		if (playerDic.ContainsKey("reliability") && (playerDic["reliability"] != null)) {
			player.Reliability = int.Parse(playerDic["reliability"].ToString());
		}
		if (playerDic.ContainsKey("equipment") && (playerDic["equipment"] != null)) {
			IDictionary<string, object> equipDic = playerDic["equipment"] as IDictionary<string, object>;
			if (equipDic != null) {
				// Each hand and the body are parsed separately. A slot missing from the snapshot
				// keeps its current equipment.
				if (equipDic.ContainsKey("body") && (equipDic["body"] != null)) {
					IDictionary<string, object> bodyEquipDic = equipDic["body"] as IDictionary<string, object>;
					if (bodyEquipDic != null) {
						PlayerDataHelper.ParseEquipmentToPlayer(bodyEquipDic, PlayerEquipSlot.Body, player);
					}
				}
				if (equipDic.ContainsKey("leftHand") && (equipDic["leftHand"] != null)) {
					IDictionary<string, object> leftHandEquipDic = equipDic["leftHand"] as IDictionary<string, object>;
					if (leftHandEquipDic != null) {
						PlayerDataHelper.ParseEquipmentToPlayer(leftHandEquipDic, PlayerEquipSlot.LeftHand, player);
					}
				}
				// A null value becomes null through "as" and is skipped, so this slot is handled
				// like the others.
				if (equipDic.ContainsKey("rightHand")) {
					IDictionary<string, object> rightHandEquipDic = equipDic["rightHand"] as IDictionary<string, object>;
					if (rightHandEquipDic != null) {
						PlayerDataHelper.ParseEquipmentToPlayer(rightHandEquipDic, PlayerEquipSlot.RightHand, player);
					}
				}
			}
		}
		if (playerDic.ContainsKey("bestFriend") && (playerDic["bestFriend"] != null)) {
			string bestFriendID = playerDic["bestFriend"].ToString();
			// The literal text "null", in any case, is treated as no best friend and leaves
			// BestFriendID unchanged.
			if (!bestFriendID.Equals("null", System.StringComparison.OrdinalIgnoreCase)) {
				player.BestFriendID = bestFriendID;
			}
		}
		if (playerDic.ContainsKey("bestFriendLevel") && (playerDic["bestFriendLevel"] != null)) {
			player.BestFriendLevel = (FriendshipLevel)System.Enum.Parse(typeof(FriendshipLevel), playerDic["bestFriendLevel"].ToString(), true);
		}
		if (playerDic.ContainsKey("clearedQuests") && (playerDic["clearedQuests"] != null)) {
			// Quest collections are cleared and rebuilt rather than merged, so the snapshot
			// replaces the player's whole quest state for each key present.
			player.ClearedQuests.Clear();
			IDictionary<string, object> clearedQuestsDic = playerDic["clearedQuests"] as IDictionary<string, object>;
			// Maps a quest group ID to the list of cleared quest IDs in that group, each element
			// turned into a string.
			foreach (KeyValuePair<string, object> clearedQuestEntry in clearedQuestsDic) {
				string questGroupID = clearedQuestEntry.Key;
				List<string> clearedQuestList = new List<string>();
                var list = clearedQuestEntry.Value as IList<object>;
				foreach (object clearedQuestID in list) {
					clearedQuestList.Add(clearedQuestID.ToString());
				}
				player.ClearedQuests.Add(questGroupID, clearedQuestList);
			}
		}
		if (playerDic.ContainsKey("currentQuests") && (playerDic["currentQuests"] != null)) {
			player.CurrentQuests.Clear();
			IDictionary<string, object> currentQuestsDic = playerDic["currentQuests"] as IDictionary<string, object>;
			foreach (KeyValuePair<string, object> currentQuestEntry in currentQuestsDic) {
				// Keys are kept as given and each value is stored as a quest ID string.
				// IsContainedInCurrentQuests searches these values.
				player.CurrentQuests.Add(currentQuestEntry.Key, currentQuestEntry.Value.ToString());
			}
		}
		if (playerDic.ContainsKey("completedQuests") && (playerDic["completedQuests"] != null)) {
			player.CompletedQuests.Clear();
			IList<object> completedQuestIDList = playerDic["completedQuests"] as IList<object>;
			foreach (object completedQuestID in completedQuestIDList) {
				player.CompletedQuests.Add(completedQuestID.ToString());
			}
		}
		// The stat values are written into the object that GetBaseBattlePower returns. The "speed"
		// key fills Agility.
		if (playerDic.ContainsKey("HP") && (playerDic["HP"] != null)) {
			player.GetBaseBattlePower().Hp = int.Parse(playerDic["HP"].ToString());
		}
		if (playerDic.ContainsKey("attack") && (playerDic["attack"] != null)) {
			player.GetBaseBattlePower().Attack = int.Parse(playerDic["attack"].ToString());
		}
		if (playerDic.ContainsKey("defense") && (playerDic["defense"] != null)) {
			player.GetBaseBattlePower().Defense = int.Parse(playerDic["defense"].ToString());
		}
		if (playerDic.ContainsKey("magic") && (playerDic["magic"] != null)) {
			player.GetBaseBattlePower().Magic = int.Parse(playerDic["magic"].ToString());
		}
		if (playerDic.ContainsKey("speed") && (playerDic["speed"] != null)) {
			player.GetBaseBattlePower().Agility = int.Parse(playerDic["speed"].ToString());
		}
	}

	private static void ParseEquipmentToPlayer(IDictionary<string, object> equipDic, PlayerEquipSlot slot, PlayerData player)
	{
		// Parsed in full first, but only equipped when it has a non-empty key. An entry without a
		// key leaves the slot's current equipment in place.
		var equip = EquipmentData.ParseEquipment(equipDic, false);
		var key = equip.EquipmentKey;
		if (!string.IsNullOrEmpty(key) && (player != null)) {
			player.SetEquip(slot, equip);
		}
	}
	
	public static bool IsContainedInMyClearedQuests(string questID) {
		// Same as IsContainedInClearedQuests for MyPlayer. A null MyPlayer gives false.
		return PlayerDataHelper.IsContainedInClearedQuests(questID, PlayerMng.GetInstance().MyPlayer);
	}
	
	public static bool IsContainedInClearedQuests(string questID, PlayerData player) {
		if ((player != null) && !string.IsNullOrEmpty(questID)) {
			 // Searches every quest group, so a quest ID counts as cleared whatever group it is
			 // listed under.
			 foreach (KeyValuePair<string, List<string>> pair in player.ClearedQuests) {
				if (pair.Value.Contains(questID)) {
					return true;
				}
			}
		}
		return false;
	}

	public static bool IsContainedInMyCurrentQuests(string questID) {
		return PlayerDataHelper.IsContainedInCurrentQuests(questID, PlayerMng.GetInstance().MyPlayer);
	}
	
	public static bool IsContainedInCurrentQuests(string questID, PlayerData player) {
		if ((player != null) && !string.IsNullOrEmpty(questID)) {
			// Matches against the values, not the keys, because the values hold the quest IDs.
			return player.CurrentQuests.ContainsValue(questID);
		}
		return false;
	}

	public static bool IsContainedInMyCompletedQuests(string questID) {
		return PlayerDataHelper.IsContainedInCompletedQuests(questID, PlayerMng.GetInstance().MyPlayer);
	}
	
	public static bool IsContainedInCompletedQuests(string questID, PlayerData player) {
		if ((player != null) && !string.IsNullOrEmpty(questID)) {
			// Null or empty IDs and a null player return false before the lookup.
			return player.CompletedQuests.Contains(questID);
		}
		return false;
	}

	public static void ParseCompletedQuestsToMyPlayer(IList completedQuests) {
		PlayerDataHelper.ParseCompletedQuestsToPlayer(completedQuests, PlayerMng.GetInstance().MyPlayer);
	}
	
	public static void ParseCompletedQuestsToPlayer(IList completedQuests, PlayerData player) {
		if (player != null) {
			// Replaces the whole list. A null list leaves the player with no completed quests
			// instead of keeping the old ones.
			player.CompletedQuests.Clear();
			if (completedQuests != null) {
				foreach (object id in completedQuests) {
					player.CompletedQuests.Add(id.ToString());
				}
			}
		}
	}

	public static void AddCompletedQuestToMyPlayer(string questID) {
		PlayerDataHelper.AddCompletedQuestToPlayer(questID, PlayerMng.GetInstance().MyPlayer);
	}
	
	public static void AddCompletedQuestToPlayer(string questID, PlayerData player) {
		// Duplicates are ignored, so calling this twice with the same ID adds it once.
		if ((player != null) && !player.CompletedQuests.Contains(questID)) {
			player.CompletedQuests.Add(questID);
		}
	}

	public static void SetupCompletedQuestsToMyPlayer() {
		PlayerDataHelper.SetupCompletedQuestsToPlayer(PlayerMng.GetInstance().MyPlayer);
	}

	public static void SetupCompletedQuestsToPlayer(PlayerData player) {
		if (player != null) {
			// Rebuilds the completed list only from the current quests' progress, so a completed
			// quest that is no longer current drops out. Quest IDs that DataLoader cannot find are
			// skipped.
			player.CompletedQuests.Clear();
			foreach (KeyValuePair<string, string> pair in player.CurrentQuests) {
				string questID = pair.Value;
				QuestData questData = DataLoader.GetData<QuestData>(questID);
				if (questData != null) {
					int progressValue = QuestDataHelper.GetQuestProgressValue(player, questData);
					bool completed = false;
					// Event-flag quests count as done with any progress above 0. Other quests need
					// progress of at least ConditionQuantity. Example: with a quantity of 10,
					// progress 10 completes and 9 does not.
					if (questData.Condition == QuestCondition.EventFlag) {
						completed = (progressValue > 0);
					}
					else {
						completed = (progressValue >= questData.ConditionQuantity);
					}
					if (completed) {
						PlayerDataHelper.AddCompletedQuestToPlayer(questID, player);
					}
				}
			}
		}
	}

	public static int GetDungeonMyHighestFloor(string dungeonID)
	{
		// Same as GetDungeonHighestFloor for MyPlayer. A null MyPlayer gives 0.
		return PlayerDataHelper.GetDungeonHighestFloor(dungeonID, PlayerMng.GetInstance().MyPlayer);
	}

	public static int GetDungeonHighestFloor(string dungeonID, PlayerData player)
	{
		int result = 0;
		if (player != null) {
			// Starts from the highest floor the player has recorded. Once the dungeon has been
			// cleared at least once, it is replaced by the dungeon's full floor count, so a
			// cleared 10-floor dungeon reports 10 even if the recorded floor is lower.
			result = player.GetDungeonHighestFloor(dungeonID);
			// A null dungeonID skips the town lookup and leaves the player's own value, which
			// avoids a null key in the dictionary lookup.
			if (dungeonID != null && TownData.Town.Dungeons.ContainsKey(dungeonID)) {
				if ((player.GetDungeonClearTimes(dungeonID) > 0) && TownData.Town.Dungeons.ContainsKey(dungeonID)) {
					result = TownData.Town.Dungeons[dungeonID].NumFloors;
				}
			}
		}
		return result;
	}

	public static void ParseRegisterPlayer(IDictionary<string, object> data)
	{
		// The server's "player" entry must be a dictionary with an "id" value. The ID is stored in
		// GameSave as text.
		IDictionary player = data["player"] as IDictionary;
		string playerID = player["id"].ToString();
		GameSave.PlayerID = (playerID != null) ? playerID : string.Empty;
	}

	public static void ParseGetInventory(IDictionary<string, object> data)
	{
		var inventory = data["inventory"] as IDictionary<string, object>;
		// The "inventory" dictionary is passed to SetupInventory whole. A value of the wrong type
		// arrives as null.
		InventoryData.SetupInventory(inventory, true);
	}

}

}
