/*
 * Stands in for an enum of server error codes. Each static field is one instance wrapping an error
 * key string, and the private constructor registers it in errorMap so GetError can turn a key from
 * a server reply back into the matching instance. Equality and hashing go by the key string, and
 * the implicit string conversion gives the raw key. TextName adds the "MES_" prefix to name the
 * text entry a dialog displays.
 */
using System; 
using System.Collections.Generic;

namespace Pelrania {
	/**
	 * Dirty hack because we can't use C# enums effectively with MiniJson
	 */
	public sealed class NetErrorMessage {
		/// <summary>
		/// Must stay declared above the instance fields. Static initializers run in textual order,
		/// so the map has to exist before the first constructor calls Add; declared below them, Add
		/// would run on null.
		/// </summary>
		private static Dictionary<string, NetErrorMessage> errorMap = new Dictionary<string, NetErrorMessage>();
		
		/// <summary>
		/// Each key must be unique. Dictionary.Add throws on a duplicate, and that would fail the
		/// type's static initialization.
		/// </summary>
		public static readonly NetErrorMessage AlreadyClaimedPresent = new NetErrorMessage("error_AlreadyClaimedPresent");
		public static readonly NetErrorMessage AlreadyFollowingPlayer = new NetErrorMessage("error_AlreadyFollowingPlayer");
		public static readonly NetErrorMessage AlreadyInDungeon = new NetErrorMessage("error_AlreadyInDungeon");
		public static readonly NetErrorMessage CannotDowngradeItem = new NetErrorMessage("error_CannotDowngradeItem");
		public static readonly NetErrorMessage CannotStrengthenItem = new NetErrorMessage("error_CannotStrengthenItem");
		public static readonly NetErrorMessage CannotFollowSelf = new NetErrorMessage("error_CannotFollowSelf");
		public static readonly NetErrorMessage CannotModifyFlag = new NetErrorMessage("error_CannotModifyFlag");
		public static readonly NetErrorMessage CannotUnfollowSelf = new NetErrorMessage("error_CannotUnfollowSelf");
		public static readonly NetErrorMessage EquipmentNotOwned = new NetErrorMessage("error_EquipmentNotOwned");
		public static readonly NetErrorMessage ExchangeNotOver = new NetErrorMessage("error_ExchangeNotOver");
		public static readonly NetErrorMessage FacebookAlreadyLinkedCharacter = new NetErrorMessage("error_FacebookAlreadyLinkedCharacter");
		public static readonly NetErrorMessage FacebookAlreadyLinkedDevice = new NetErrorMessage("error_FacebookAlreadyLinkedDevice");
		public static readonly NetErrorMessage IncompatibleFusionTypes = new NetErrorMessage("error_IncompatibleFusionTypes");
		public static readonly NetErrorMessage InsufficientGold = new NetErrorMessage("error_InsufficientGold");
		public static readonly NetErrorMessage InsufficientIngredient = new NetErrorMessage("error_InsufficientIngredient");
		public static readonly NetErrorMessage InsufficientPlayerData = new NetErrorMessage("error_InsufficientPlayerData");
		public static readonly NetErrorMessage InvalidReceipt = new NetErrorMessage("error_InvalidReceipt");
		public static readonly NetErrorMessage ItemNotFound = new NetErrorMessage("error_ItemNotFound");
		public static readonly NetErrorMessage ItemQuantityBelowZero = new NetErrorMessage("error_ItemQuantityBelowZero");
		public static readonly NetErrorMessage LoggedInOnDifferentDevice = new NetErrorMessage("error_LoggedInOnDifferentDevice");
		public static readonly NetErrorMessage MaxFollowingSizeExceeded = new NetErrorMessage("error_MaxFollowingSizeExceeded");
		public static readonly NetErrorMessage MaxInventorySizeExceeded = new NetErrorMessage("error_MaxInventorySizeExceeded");
		public static readonly NetErrorMessage MissingOtherParameter = new NetErrorMessage("error_MissingOtherParameter");
		public static readonly NetErrorMessage MissingPlayerId = new NetErrorMessage("error_MissingPlayerId");
		public static readonly NetErrorMessage NetworkError = new NetErrorMessage("error_NetworkError");
		public static readonly NetErrorMessage NetworkFailure = new NetErrorMessage("error_NetworkFailure");
		public static readonly NetErrorMessage NoDungeonData = new NetErrorMessage("error_NoDungeonData");
		public static readonly NetErrorMessage NoKeySpecified = new NetErrorMessage("error_NoKeySpecified");
		public static readonly NetErrorMessage NoNetConnection = new NetErrorMessage("error_NoNetConnection");
		public static readonly NetErrorMessage NoSynthesisInSlot = new NetErrorMessage("error_NoSynthesisInSlot");
		public static readonly NetErrorMessage NotFollowingPlayer = new NetErrorMessage("error_NotFollowingPlayer");
		public static readonly NetErrorMessage NotForSale = new NetErrorMessage("error_NotForSale");
		public static readonly NetErrorMessage NotInDungeon = new NetErrorMessage("error_NotInDungeon");
		public static readonly NetErrorMessage PlayerDataNotFound = new NetErrorMessage("error_PlayerDataNotFound");
		public static readonly NetErrorMessage PurchaseTokenNotRegistered = new NetErrorMessage("error_PurchaseTokenNotRegistered");
		public static readonly NetErrorMessage RarityTooHigh = new NetErrorMessage("error_RarityTooHigh");
		public static readonly NetErrorMessage SlotInUse = new NetErrorMessage("error_SlotInUse");
		public static readonly NetErrorMessage SynthesisAlreadyComplete = new NetErrorMessage("error_SynthesisAlreadyComplete");
		public static readonly NetErrorMessage SynthesisNotComplete = new NetErrorMessage("error_SynthesisNotComplete");
		public static readonly NetErrorMessage UnknownError = new NetErrorMessage("error_UnknownError");
		public static readonly NetErrorMessage UnknownType = new NetErrorMessage("error_UnknownType");
		/// <summary>
		/// This key carries an _Android suffix, so GetError matches only that exact string;
		/// GetError("error_UpdateRequired") gives UnknownError.
		/// </summary>
		public static readonly NetErrorMessage UpdateRequired = new NetErrorMessage("error_UpdateRequired_Android");
		public static readonly NetErrorMessage WillCloseGame = new NetErrorMessage("error_WillCloseGame");
		
		private readonly string message;
		
		private NetErrorMessage(string msg) {
			message = msg;
			// Registers every instance as it is built. The constructor is private, so the map
			// holds exactly the declared fields.
			errorMap.Add(message, this);
		}
		
		public string TextName {
			get {
				// For example, InsufficientGold gives "MES_error_InsufficientGold", the text key
				// that CreateErrorDialog passes to the dialog.
				return "MES_" + message;
			}
		}
		
		public static NetErrorMessage GetError(string error) {
			// Any unregistered key falls back to UnknownError rather than null, including one that
			// differs only in letter case.
			return errorMap.ContainsKey(error) ? errorMap[error] : UnknownError;
		}
		
		public override bool Equals(object obj) {
			// Compares key strings, so two instances with the same key would count as equal.
			return (obj != null) && (obj is NetErrorMessage) && (obj as NetErrorMessage).message.Equals(message);
		}
		
		public bool Equals(NetErrorMessage msg) {
			// Typed overload, picked when the argument is statically a NetErrorMessage. It uses
			// the same key comparison as the object overload.
			return msg.message.Equals(message);
		}
		
		public override int GetHashCode() {
			// Hashes the key so that equal instances hash alike, matching Equals.
			return message.GetHashCode();
		}
		
		public static implicit operator string(NetErrorMessage error) {
			// Lets an instance be passed wherever a string is expected. The result is the raw key
			// without the MES_ prefix.
			return error.message;
		}
	}
}
