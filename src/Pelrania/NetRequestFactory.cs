using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using solritor;

namespace Pelrania
{
    /// <summary>
    /// Factory object for NetRequest object
    /// </summary>
    public class NetRequestFactory
    {
        private static NetRequest.NetCallback sParseItems;
        private static NetRequest.NetCallback sParseEquipment;

        /// <summary>
        /// Create a request for the version check of the environment
        /// </summary>
        public static NetRequest BuildCheckConnectionRequest()
        {
            NetRequest request = NewRequest(NetRequestURL.CheckConnection);
            request.Builder.Type = NetRequestType.GET;

            // On first launch there is no valid saved id yet, so the check goes out without "id"
            // instead of with an invalid one.
            if (GameSave.IsPlayerIDValid())
            {
                request.Builder.AddParam("id", GameSave.PlayerID);
            }
            // Version and platform are fixed literals here and in the login request. Both places
            // need the same change when either value changes.
            request.Builder.AddParam("version", "1.20");
            request.Builder.AddParam("platform", "android");
            // Ticks are 100-nanosecond units since 0001-01-01 UTC. For example, one second later
            // the value grows by 10,000,000. It is a long, not Unix time.
            request.Builder.AddParam("ts", System.DateTime.UtcNow.Ticks);
            request.Builder.AddParam("locale", LocaleManager.GetLocale());

            return request;
        }

        /// <summary>
        /// Refresh token
        /// </summary>
        /// <returns>Created request</returns>
        public static NetRequest BuildRefreshTokenRequest()
        {
            NetRequest request = NewRequest(NetRequestURL.RefreshToken);
            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", GameSave.PlayerID);
            return request;
        }

        /// <summary>
        /// Get server-time
        /// </summary>
        /// <returns>Created request</returns>
        public static NetRequest BuildGetTimeRequest()
        {
            NetRequest request = NewRequest(NetRequestURL.GetTime);
            request.Builder.Type = NetRequestType.GET;
            return request;
        }

        /// <summary>
        /// Login request.
        /// </summary>
        /// <returns>Created request</returns>
        public static NetRequest BuildLoginRequest()
        {
            NetRequest request = NewRequest(NetRequestURL.Login);
            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", GameSave.PlayerID);
            // Login identifies the device by Unity's deviceUniqueIdentifier. The logout, push and
            // Facebook requests send the same value.
            request.Builder.AddParam("deviceid", SystemInfo.deviceUniqueIdentifier);
            request.Builder.AddParam("locale", LocaleManager.GetLocale());
            request.Builder.AddParam("platform", "android");
            return request;
        }

        /// <summary>
        /// Logout request.
        /// </summary>
        /// <returns>Created request</returns>
        public static NetRequest BuildLogoutRequest(string deviceID = null)
        {
            NetRequest request = NewRequest(NetRequestURL.Logout);
            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", GameSave.PlayerID);
            // Defaulting to this device means a null argument logs out the current device.
            request.Builder.AddParam("deviceid", deviceID ?? SystemInfo.deviceUniqueIdentifier);

            // The dungeon log is attached only when the caller passes this device's identifier
            // explicitly. With the default null, the "deviceid" parameter still falls back to this
            // device, but null never equals the identifier, so no "dungeon" parameter is sent.
            // Passing another device's id also sends none.
            if (deviceID == SystemInfo.deviceUniqueIdentifier && DungeonMng.GetInstance().IsDungeonLoaded)
            {
                request.Builder.AddParam("dungeon", DungeonMng.GetInstance().Recorder.Records);
            }
            return request;
        }

        /// <summary>
        /// Checkin request
        /// </summary>
        /// <returns>Created request</returns>
        public static NetRequest BuildCheckinRequest()
        {
            NetRequest request = NewRequest(NetRequestURL.Checkin);
            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", GameSave.PlayerID);

            return request;
        }

        /// <summary>
        /// Request to get timeline.
        /// </summary>
        /// <param name="playerId">Player whose timeline you need.</param>
        /// <param name="start">The first index of the event sequence to retrieve.</param>
        /// <param name="num">The number of elements to retrieve.</param>
        /// <param name="full">True if details of event is required.</param>
        /// <returns>Created request.</returns>
        public static NetRequest BuildGetTimelineRequest(string playerID, int start = 0,
                                                         int num = 0, bool full = true)
        {
            NetRequest request = NewRequest(NetRequestURL.GetTimeline);
            request.Builder.Type = NetRequestType.GET;
            request.Builder.AddParam("id", GameSave.PlayerID);
            request.Builder.AddParam("timelineid", playerID);
            request.Builder.AddParam("start", start);
            // "count" is omitted when num is 0 or negative, so the default of 0 leaves the number
            // of events to the server rather than asking for none.
            if (num > 0)
            {
                request.Builder.AddParam("count", num);
            }
            // "full" is added as a bool, unlike the follow-list requests, which stringify it.
            request.Builder.AddParam("full", full);
            return request;
        }

        /// <summary>
        /// Request to get sub-events of the specified event.
        /// </summary>
        /// <param name="playerId">Player whose timeline you need.</param>
        /// <param name="eventKey">The key of parent event.</param>
        /// <param name="full">True if details of event is required.</param>
        /// <returns>Created request.</returns>
        public static NetRequest BuildGetSubEventsRequest(string playerID, string eventKey, bool full = true)
        {
            NetRequest request = NewRequest(NetRequestURL.GetSubEvents);
            request.Builder.Type = NetRequestType.GET;
            request.Builder.AddParam("id", GameSave.PlayerID);
            request.Builder.AddParam("timelineid", playerID);
            request.Builder.AddParam("key", eventKey);
            request.Builder.AddParam("full", full);
            return request;
        }

        /// <summary>
        /// Create request to register the new user.
        /// </summary>
        /// <param name="name">Player's name.</param>
        /// <param name="job">Player's job type.</param>
        /// <param name="gender">Player's gender.</param>
        /// <param name="avatarParts">Player's avator parts.</param>
        /// <returns>New request.</returns>
        public static NetRequest BuildRegisterPlayerRequest(
                string name,
                PlayerJob job,
                PlayerGender gender,
                IDictionary avatarParts)
        {
            NetRequest request = NewRequest(NetRequestURL.CreatePlayer);
            request.Builder.Type = NetRequestType.POST;

            // The new player's fields are nested under a single "newPlayerRequest" parameter
            // instead of being sent as top-level params.
            IDictionary newPlayerRequest = new Dictionary<string, object>();
            {
                newPlayerRequest.Add("name", name);
                newPlayerRequest.Add("job", job.ToString());
                newPlayerRequest.Add("gender", gender.ToString());
                newPlayerRequest.Add("deviceID", SystemInfo.deviceUniqueIdentifier);
                // Registration always sends whatever Facebook id the service holds at this moment,
                // along with the device id.
                newPlayerRequest.Add("facebookID", FacebookServiceLocator.GetService().FacebookID);
                newPlayerRequest.Add("avatarParts", avatarParts);
            }
            request.Builder.AddParam("newPlayerRequest", newPlayerRequest);
            request.Callback += PlayerDataHelper.ParseRegisterPlayer;
            return request;
        }

        /// <summary>
        /// Request to get data of the specified player.
        /// </summary>
        /// <param name="playerId">Target player to request.</param>
        /// <returns>Created request.</returns>
        public static NetRequest BuildGetPlayerDataRequest(string playerID)
        {
            NetRequest request = NewRequest(NetRequestURL.GetPlayerData);
            request.Builder.Type = NetRequestType.GET;
            request.Builder.AddParam("id", playerID);
            return request;
        }

        /// <summary>
        /// Request to get avatars for
        /// </summary>
        /// <param name="playerIDs">List of player's id to request</param>
        /// <returns>Created request</returns>
        public static NetRequest BuildGetAvatarsRequest(IList<string> playerIDs)
        {
            NetRequest request = NewRequest(NetRequestURL.GetAvatar);
            request.Builder.Type = NetRequestType.GET;
            request.Builder.AddParam("id", GameSave.PlayerID);
            request.Builder.AddParam("ids", playerIDs);
            return request;
        }

        /// <summary>
        /// Set player's avator.
        /// </summary>
        /// <param name="playerId">Player id.</param>
        /// <param name="avatarParts">Avatar parts data.</param>
        /// <returns>Created request.</returns>
        public static NetRequest BuildSetAvatarRequest(string playerID, IDictionary avatarParts)
        {
            NetRequest request = NewRequest(NetRequestURL.SetAvatar);
            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", playerID);
            request.Builder.AddParam("avatarParts", avatarParts);
            return request;
        }

        /// <summary>
        /// Request to get snapshots of specified snapshot key for specified players
        /// </summary>
        /// <param name="snapshotKeys">List of key of specified snapshot to request. Set null if you don't need.</param>
        /// <param name="playerId">List of players to request. Set null if you don't need.</param>
        /// <returns>Created request.</returns>
        public static NetRequest BuildGetSnapshotsRequest(
                    IEnumerable<string> snapshotKeys = null,
                    IEnumerable<string> playerIDs = null)
        {
            // Asserts that at least one filter is present. Both lists may be non-null, and then
            // both "keys" and "ids" are sent.
            solritor.Debug.Assert(snapshotKeys != null || playerIDs != null);

            NetRequest request = NewRequest(NetRequestURL.GetSnapshot);
            request.Builder.Type = NetRequestType.GET;
            request.Builder.AddParam("id", GameSave.PlayerID);

            if (snapshotKeys != null)
            {
                request.Builder.AddParam("keys", snapshotKeys);
            }
            if (playerIDs != null)
            {
                request.Builder.AddParam("ids", playerIDs);
            }
            return request;
        }

        /// <summary>
        /// Create event flag change-request
        /// </summary>
        /// <param name="playerId">The player id</param>
        /// <param name="flag change">Map of sets to change the flag</param>
        /// <param name="finishedFlags">Finished event flags.</param>
        /// <returns>Created request.</returns>
        public static NetRequest BuildUpdateEventFlagsRequest(
                string playerID,
                IDictionary flagChanges,
                IList<string> finishedFlags = null)
        {
            NetRequest request = NewRequest(NetRequestURL.UpdateEventFlags);
            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", playerID);
            // flagChanges is serialized to a JSON string before it is added, while finishedFlags
            // and the collections in other requests are passed as objects. Whatever reads
            // "flagChanges" must decode a string, so keep this asymmetry.
            request.Builder.AddParam("flagChanges", MiniJSON.Json.Serialize(flagChanges, false));
            if (finishedFlags != null)
            {
                request.Builder.AddParam("finishedFlags", finishedFlags);
            }
            return request;
        }

        /// <summary>
        /// Request to start follow the player.
        /// </summary>
        /// <param name="playerID">Player ID to filter</param>
        /// <param name="followID">The player id that you want to follow</param>
        /// <returns>Created request.</returns>
        public static NetRequest BuildFollowPlayerRequest(string playerID, string followID)
        {
            NetRequest request = NewRequest(NetRequestURL.FollowPlayer);
            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", playerID);
            request.Builder.AddParam("followid", followID);
            return request;
        }

        /// <summary>
        /// Request to end follow the player.
        /// </summary>
        /// <param name="playerID">Player ID to filter.</param>
        /// <param name="unfollowID">The player id that you want to unfollow</param>
        /// <returns>Created request.</returns>
        public static NetRequest BuildUnfollowPlayerRequest(string playerID, string unfollowID)
        {
            NetRequest request = NewRequest(NetRequestURL.UnfollowPlayer);
            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", playerID);
            request.Builder.AddParam("unfollowid", unfollowID);
            return request;
        }

        /// <summary>
        /// Request to get list of the players whom the specified player follows.
        /// </summary>
        /// <param name="playerID">The player id of interest.</param>
        /// <param name="full">Set to true if you need full response with player data.</param>
        /// <returns>Created request.</returns>
        public static NetRequest BuildGetFollowingListRequest(string playerID, bool full = false)
        {
            NetRequest request = NewRequest(NetRequestURL.GetFollowingList);
            request.Builder.Type = NetRequestType.GET;
            // "id" is the requesting player, and "followid" is the player whose list is wanted.
            request.Builder.AddParam("id", GameSave.PlayerID); // id = whose the request is coming from
            request.Builder.AddParam("followid", playerID);
            // The flag is sent as bool.ToString(), so the value is "True" or "False" with a
            // capital letter. The timeline and sub-event requests pass the bool itself, so the two
            // encodings may differ on the wire.
            request.Builder.AddParam("full", full.ToString());
            return request;
        }

        /// <summary>
        /// Request to get list of the player's follower.
        /// </summary>
        /// <param name="playerId">The player id of interest.</param>
        /// <param name="full">Set to true if you need full response with player data.</param>
        /// <returns>Created request.</returns>
        public static NetRequest BuildGetFollowerListRequest(string playerID, bool full = false)
        {
            NetRequest request = NewRequest(NetRequestURL.GetFollowerList);
            request.Builder.Type = NetRequestType.GET;
            request.Builder.AddParam("id", GameSave.PlayerID); // id = whose the request is coming from
            request.Builder.AddParam("followid", playerID);
            // Same string-encoded "True"/"False" flag as the following-list request. Keep both in
            // step if the encoding changes.
            request.Builder.AddParam("full", full.ToString());
            return request;
        }

        /// <summary>
        /// Set formation
        /// </summary>
        /// <param name="playerId">The player id of interest.</param>
        /// <param name="party">Party id of player's followers</param>
        /// <returns>Created request</returns>
        public static NetRequest BuildSetPartyRequest(string playerID, IList partyList)
        {
            NetRequest request = NewRequest(NetRequestURL.SetParty);

            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", playerID);
            request.Builder.AddParam("party", partyList);

            return request;
        }

        /// <summary>
        /// Get formation
        /// </summary>
        /// <param name="playerId">The player id of interest.</param>
        /// <returns>Created request</returns>
        public static NetRequest BuildGetPartyRequest(string playerID)
        {
            NetRequest request = NewRequest(NetRequestURL.GetParty);

            request.Builder.Type = NetRequestType.GET;
            request.Builder.AddParam("id", playerID);

            return request;
        }

        /// <summary>
        /// Request to get player by name.
        /// </summary>
        /// <param name="playerName">Player name to filter.</param>
        /// <param name="num">Number of players to return.</param>
        /// <returns>Created request.</returns>
        public static NetRequest BuildGetPlayerByNameRequest(string playerName, int num = 20)
        {
            NetRequest request = NewRequest(NetRequestURL.GetPlayerByName);
            request.Builder.Type = NetRequestType.GET;
            request.Builder.AddParam("id", GameSave.PlayerID); // id = whose the request is coming from
            request.Builder.AddParam("name", playerName);
            request.Builder.AddParam("num", num);
            return request;
        }

        /// <summary>
        /// Request to Set selected consumable items.
        /// to dungeon.
        /// </summary>
        /// <param name="playerId">Player id corresponding to the item set.</param>
        /// <param name="items">Item set to set.</param>
        /// <returns>Created request.</returns>
        public static NetRequest BuildSetSelectedConsumablesRequest(
            string playerID, IList<string> items)
        {
            NetRequest request = NewRequest(NetRequestURL.SetSelectedConsumables);
            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", playerID);
            request.Builder.AddParam("consumables", items);
            return request;
        }

        /// <summary>
        /// Request to get selected consumable items
        /// </summary>
        /// <param name="playerId">Player id corresponding to the item set.</param>
        /// <returns>Created request.</returns>
        public static NetRequest BuildGetSelectedConsumablesRequest(string playerID)
        {
            NetRequest request = NewRequest(NetRequestURL.GetSelectedConsumables);
            request.Builder.Type = NetRequestType.GET;
            request.Builder.AddParam("id", playerID);
            return request;
        }

        /// <summary>
        /// Request to get the contents of the specified player's inventory.
        /// </summary>
        /// <param name="playerID">Player id.</param>
        /// <returns>Created request.</returns>
        public static NetRequest BuildGetInventoryRequest(string playerID)
        {
            NetRequest request = NewRequest(NetRequestURL.GetInventory);
            request.Builder.Type = NetRequestType.GET;
            request.Builder.AddParam("id", playerID);
            request.Callback += PlayerDataHelper.ParseGetInventory;
            return request;
        }

        /// <summary>
        /// Request to add items to the specified player's inventory.
        /// </summary>
        /// <param name="playerId">Player id to whose inventory adds the items.</param>
        /// <param name="items">Items to add. Set null if you don't need.</param>
        /// <param name="equipment">Equipment to add. Set null if you don't need.</param>
        /// <param name="shopID">The shop ID calling this API.</param>
        /// <remarks>Set by-parameter the reason for logging the shopID.</remarks>
        /// <returns>Created request.</returns>
        public static NetRequest BuildAddItemsRequest(
            string playerID, IDictionary<string, int> items = null,
            IDictionary<string, string> equipment = null, string shopID = "")
        {
            NetRequest request = NewRequest(NetRequestURL.AddItems);
            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", playerID);

            // Items and equipment are independent. With both null the request carries only the
            // player id.
            if (items != null)
            {
                request.Builder.AddParam("items", items);
            }
            if (equipment != null)
            {
                request.Builder.AddParam("equipment", equipment);
            }
            // Both the default "" and null leave "shopid" out of the request.
            if (!string.IsNullOrEmpty(shopID))
            {
                request.Builder.AddParam("shopid", shopID);
            }
            return request;
        }

        /// <summary>
        /// Request to remove items from the specified player's inventory.
        /// </summary>
        /// <param name="playerId">Player id to whose inventory removes items.</param>
        /// <param name="items">Items to add. Set null if you don't need.</param>
        /// <param name="equipment">Equipment to add. Set null if you don't need.</param>
        /// <param name="shopID">The shop ID calling this API.</param>
        /// <returns>Created request.</returns>
        public static NetRequest BuildRemoveItemsRequest(
            string playerID, IDictionary<string, int> items = null,
            IDictionary<string, string> equipment = null, string shopID = "")
        {
            NetRequest request = NewRequest(NetRequestURL.RemoveItems);
            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", playerID);

            if (items != null)
            {
                request.Builder.AddParam("items", items);
            }
            if (equipment != null)
            {
                request.Builder.AddParam("equipment", equipment);
            }
            // Same rule as the add request: an empty or null shop id is not sent.
            if (!string.IsNullOrEmpty(shopID))
            {
                request.Builder.AddParam("shopid", shopID);
            }
            return request;
        }

        /// <summary>
        /// Request to Add inventory slots
        /// </summary>
        /// <param name="playerId">Player id</param>
        /// <param name="numSlots"></param>
        /// <returns>created request</returns>
        public static NetRequest BuildAddInventorySlotsRequest(string playerID, int numSlots)
        {
            NetRequest request = NewRequest(NetRequestURL.AddInventorySlots);

            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", playerID);
            request.Builder.AddParam("numslots", numSlots);

            return request;
        }

        /// <summary>
        /// Request to Add follow slots
        /// </summary>
        /// <param name="playerId">Player id</param>
        /// <param name="numSlots"></param>
        /// <returns>created request</returns>
        public static NetRequest BuildAddFollowSlotsRequest(string playerID, int numSlots)
        {
            NetRequest request = NewRequest(NetRequestURL.AddFollowSlots);

            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", playerID);
            request.Builder.AddParam("numslots", numSlots);

            return request;
        }

        /// <summary>
        /// Request a synthesisi to make the object type specified in the slot
        /// </summary>
        /// <param name="playerId">Player id</param>
        /// <param name="shopID">shop id which workbench is use</param>
        /// <param name="slotId">Slot to make</param>
        /// <param name="type">Type of object to synthesis</param>
        /// <param name="itemID">synthesis object item</param>
        /// <param name="key">synthesis object key</param>
        /// <param name="itemID1">synthesis material 1</param>
        /// <param name="key1">synthesis material 1</param>
        /// <param name="itemID2">synthesis material 2</param>
        /// <param name="key2">synthesis material 2</param>
        /// <param name="quantity">Set 0 to max</param>
        /// <returns>Created request</returns>
        public static NetRequest BuildSynthesizeItemsRequest(
            string playerID, string shopID, string slotID, SynthesisType type,
            string itemID = "", string key = "",
            string itemID1 = "", string itemID2 = "",
            string key1 = "", string key2 = "",
            int quantity = 1)
        {
            NetRequest request = NewRequest(NetRequestURL.SynthesizeItems);

            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", playerID);
            request.Builder.AddParam("shopid", shopID);
            request.Builder.AddParam("slotid", slotID);
            // The enum value is passed to AddParam as is. How it is encoded depends on the
            // builder.
            request.Builder.AddParam("type", type);
            // All item and key fields are sent even when empty, so unused material slots arrive as
            // "".
            request.Builder.AddParam("itemid", itemID);
            request.Builder.AddParam("key", key);
            request.Builder.AddParam("itemid1", itemID1);
            request.Builder.AddParam("itemid2", itemID2);
            request.Builder.AddParam("key1", key1);
            request.Builder.AddParam("key2", key2);
            request.Builder.AddParam("quantity", quantity);

            return request;
        }

        /// <summary>
        /// Request for results of synthesis
        /// </summary>
        /// <param name="playerId">Player id</param>
        /// <param name="shopID">shop id which workbench is use</param>
        /// <param name="slotId">Slot id</param>
        /// <returns>Created request</returns>
        public static NetRequest BuildGetSynthesisResultRequest(string playerID, string shopID, string slotID)
        {
            NetRequest request = NewRequest(NetRequestURL.GetSynthesisResult);

            request.Builder.Type = NetRequestType.GET;
            request.Builder.AddParam("id", playerID);
            request.Builder.AddParam("shopid", shopID);
            request.Builder.AddParam("slotid", slotID);

            return request;
        }

        /// <summary>
        /// Request for fusion preview
        /// </summary>
        /// <param name="playerId">Player id</param>
        /// <param name="slotId">Slot id</param>
        /// <returns>Created request</returns>
        public static NetRequest BuildGetFusionPreviewRequest(
            string playerID, string itemID1 = "", string itemID2 = "", string key1 = "", string key2 = "")
        {
            NetRequest request = NewRequest(NetRequestURL.GetFusionPreview);

            request.Builder.Type = NetRequestType.GET;
            request.Builder.AddParam("id", playerID);
            request.Builder.AddParam("itemid1", itemID1);
            request.Builder.AddParam("itemid2", itemID2);
            request.Builder.AddParam("key1", key1);
            request.Builder.AddParam("key2", key2);

            return request;
        }

        /// <summary>
        /// Request to Reduce synthesis time
        /// </summary>
        /// <param name="playerId">Player id</param>
        /// <param name="slotId">Slot id</param>
        /// <param name="numHours">Synthesis time reduction amount hourly unit</param>
        /// <returns>Created request</returns>
        public static NetRequest BuildReduceSynthesisTimeRequest(string playerID, string slotID, int numHours)
        {
            NetRequest request = NewRequest(NetRequestURL.ReduceSynthesisTime);

            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", playerID);
            request.Builder.AddParam("slotid", slotID);
            request.Builder.AddParam("numhours", numHours);
            return request;
        }

        /// <summary>
        /// Request to set up equipment
        /// </summary>
        /// <param name="playerId">Player id</param>
        /// <param name="rightHandId">Right hand weapon id</param>
        /// <param name="rightHandKey">Weapon key of the right hand</param>
        /// <param name="leftHandId">Left hand weapon id</param>
        /// <param name="leftHandKey">Weapon key of the left hand</param>
        /// <param name="bodyId">Body id of body</param>
        /// <param name="bodyKey">Key of body armor</param>
        /// <returns>Created request</returns>
        public static NetRequest BuildSetEquippedItemsRequest(
            string playerID,
            string rightHandID = "", string rightHandKey = "",
            string leftHandID = "", string leftHandKey = "",
            string bodyID = "", string bodyKey = "")
        {
            NetRequest request = NewRequest(NetRequestURL.SetEquippedItems);

            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", playerID);

            // All six equipment keys are always sent. A slot left at its default "" goes out as an
            // empty string rather than being omitted, so the server sees every slot on each call.
            var equipment = new Dictionary<string, string>();
            {
                equipment.Add("rightHandID", rightHandID);
                equipment.Add("rightHandKey", rightHandKey);
                equipment.Add("leftHandID", leftHandID);
                equipment.Add("leftHandKey", leftHandKey);
                equipment.Add("bodyID", bodyID);
                equipment.Add("bodyKey", bodyKey);
            }
            request.Builder.AddParam("equipment", equipment);
            return request;
        }

        /// <summary>
        /// Request to get current dungeon progress
        /// </summary>
        /// <param name="playerId">Player id</param>
        /// <returns>Created request</returns>
        public static NetRequest BuildGetCurrentDungeonRequest(string playerID)
        {
            NetRequest request = NewRequest(NetRequestURL.GetCurrentDungeon);

            request.Builder.Type = NetRequestType.GET;
            request.Builder.AddParam("id", playerID);
            return request;
        }

        /// <summary>
        /// Exit dungeon
        /// </summary>
        /// <param name="playerId">Player id</param>
        /// <returns>Created request</returns>
        public static NetRequest BuildExitDungeonRequest(string playerID)
        {
            NetRequest request = NewRequest(NetRequestURL.ExitDungeon);

            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", playerID);

            // Append Log
            request.Builder.AddParam("log", DungeonMng.GetInstance().Recorder.Records);
            return request;
        }

        /// <summary>
        /// Exit floor
        /// </summary>
        /// <param name="playerId">Player id</param>
        /// <param name="floorIndex">Floor index</param>
        /// <returns>Created request</returns>
        public static NetRequest BuildExitFloorRequest(string playerID, int floorIndex = 0)
        {
            // Zero or a negative value means "the floor the recorder is on now". An explicit
            // positive value is used as given, with no upper-bound check against the number of
            // records.
            if (floorIndex <= 0)
            {
                floorIndex = DungeonMng.GetInstance().Recorder.FloorIndex;
            }

            NetRequest request = NewRequest(NetRequestURL.ExitFloor);
            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", playerID);

            // Append Log
            request.Builder.AddParam("log", DungeonMng.GetInstance().Recorder.Records[floorIndex - 1]);
            request.Builder.AddParam("floorNum", floorIndex);
            return request;
        }

        /// <summary>
        /// Exit Dungeon for dungeon clear event
        /// </summary>
        /// <param name="playerId">Player id</param>
        /// <returns>Created request</returns>
        public static NetRequest BuildExitDungeon2Request(string playerID)
        {
            NetRequest request = NewRequest(NetRequestURL.ExitDungeon2);

            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", playerID);

            return request;
        }

        /// <summary>
        /// Save a dungeon progress
        /// </summary>
        /// <returns>Created request</returns>
        public static NetRequest BuildSaveDungeonProgressRequest()
        {
            NetRequest request = NewRequest(NetRequestURL.SaveDungeonProgress);

            // IGNORE is set only here. This request is meant to be dropped on failure rather than
            // retried, and a later save carries newer progress anyway.
            request.Builder.ResendPolicy = NetRequestResendPolicy.IGNORE;
            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", GameSave.PlayerID);
            // With no dungeon loaded, only the player id is sent, so the server gets a save call
            // with no progress in it.
            if (DungeonMng.GetInstance().IsDungeonLoaded)
            {
                request.Builder.AddParam("dungeon", GameSave.DungeonProgress);
            }

            return request;
        }

        /// <summary>
        /// Set location.
        /// </summary>
        /// <param name="playerId">Player id.</param>
        /// <param name="location">Location.</param>
        public static NetRequest BuildSetLocationRequest(string playerID, string location)
        {
            NetRequest request = NewRequest(NetRequestURL.SetLocation);
            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", playerID);
            request.Builder.AddParam("location", location);
            return request;
        }

        /// <summary>
        /// Request to change job
        /// </summary>
        /// <param name="playerId">Player id.</param>
        /// <param name="job">New job type</param>
        /// <param name="rightHandId">Right hand weapon id</param>
        /// <param name="rightHandKey">Weapon key of the right hand</param>
        /// <param name="leftHandId">Left hand weapon id</param>
        /// <param name="leftHandKey">Weapon key of the left hand</param>
        /// <param name="bodyId">Body id of body</param>
        /// <param name="bodyKey">Key of body armor</param>
        /// <returns>Created request</returns>
        public static NetRequest BuildChangeJobRequest(
            string playerID, PlayerJob job,
            string rightHandID = "", string rightHandKey = "",
            string leftHandID = "", string leftHandKey = "",
            string bodyID = "", string bodyKey = "")
        {
            NetRequest request = NewRequest(NetRequestURL.ChangeJob);

            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", playerID);
            request.Builder.AddParam("job", job.ToString());

            // Same six-key equipment map as BuildSetEquippedItemsRequest. The key names must match
            // between the two methods.
            var equipment = new Dictionary<string, string>();
            {
                equipment.Add("rightHandID", rightHandID);
                equipment.Add("rightHandKey", rightHandKey);
                equipment.Add("leftHandID", leftHandID);
                equipment.Add("leftHandKey", leftHandKey);
                equipment.Add("bodyID", bodyID);
                equipment.Add("bodyKey", bodyKey);
            }
            request.Builder.AddParam("equipment", equipment);
            return request;
        }

        /// <summary>
        /// Request to Claim quest reward
        /// </summary>
        /// <param name="playerId">Player id</param>
        /// <param name="chainID">Quest Chain id</param>
        /// <param name="questID">Quest id</param>
        /// <returns>Created request</returns>
        public static NetRequest BuildClaimQuestRewardRequest(string playerID, string chainID, string questID)
        {
            NetRequest request = NewRequest(NetRequestURL.ClaimQuestReward);

            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", playerID);
            request.Builder.AddParam("questchainid", chainID);
            request.Builder.AddParam("questid", questID);

            return request;
        }

        /// <summary>
        /// Request to Claim stamina experience
        /// </summary>
        /// <param name="playerId">Player id</param>
        /// <returns>Created request</returns>
        public static NetRequest BuildClaimStaminaExpRequest(string playerID)
        {
            NetRequest request = NewRequest(NetRequestURL.ClaimStaminaExp);

            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", playerID);

            return request;
        }

        /// <summary>
        /// Request to recover stamina
        /// If success, stamina will be recovered by 1
        /// </summary>
        /// <returns>Created request</returns>
        public static NetRequest BuildRecoverStaminaRequest()
        {
            NetRequest request = NewRequest(NetRequestURL.RecoverStamina);

            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", GameSave.PlayerID);

            return request;
        }

        /// <summary>
        /// Request to send stamp
        /// </summary>
        /// <param name="playerID">Sender id</param>
        /// <param name="recipientId">Recipient id</param>
        /// <param name="stampId">Stamp id</param>
        /// <returns></returns>
        public static NetRequest BuildSendStampRequest(string playerID, string recipientID, string stampID)
        {
            NetRequest request = NewRequest(NetRequestURL.SendStamp);

            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", playerID);
            request.Builder.AddParam("recipientid", recipientID);
            request.Builder.AddParam("stampid", stampID);

            return request;
        }

        /// <summary>
        /// Request for dungeon events to sometimes encountered when returning from the town map
        /// </summary>
        /// <param name="playerId">Player id</param>
        /// <returns>Created request</returns>
        public static NetRequest BuildContinueDungeonRequest(string playerID)
        {
            NetRequest request = NewRequest(NetRequestURL.ContinueDungeon);

            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", playerID);

            return request;
        }

        /// <summary>
        /// Request for entering a new dungeon
        /// </summary>
        /// <param name="playerId">Player id</param>
        /// <param name="dungeonId">Id of the dungeon to enter</param>
        /// <param name="stamina">Amount of stamina available</param>
        /// <returns>Created request</returns>
        public static NetRequest BuildGetDungeonInstanceRequest(string playerID, string dungeonID, int stamina = 0)
        {
            NetRequest request = NewRequest(NetRequestURL.GetDungeonInstance);

            request.Builder.Type = NetRequestType.GET;
            request.Builder.AddParam("id", playerID);
            request.Builder.AddParam("dungeonid", dungeonID);
            request.Builder.AddParam("stamina", stamina);
            // Block is set on the requests that start a dungeon or town travel, and on the two
            // purchase requests.
            request.Block = true;

            return request;
        }

        /// <summary>
        /// Request for the encounter event in the town movement
        /// </summary>
        /// <param name="playerId">Player id</param>
        /// <param name="source">Movement source town</param>
        /// <param name="destination">Migration destination town</param>
        /// <returns>Created request</returns>
        public static NetRequest BuildGetTownTravelInstanceRequest(string playerID, string sourceTown, string destTown)
        {
            NetRequest request = NewRequest(NetRequestURL.GetTownTravelInstance);

            request.Builder.Type = NetRequestType.GET;
            request.Builder.AddParam("id", playerID);
            request.Builder.AddParam("source", sourceTown);
            request.Builder.AddParam("dest", destTown);
            request.Block = true;

            return request;
        }

        /// <summary>
        /// Request for a shop data
        /// </summary>
        /// <param name="shopId">Shop id</param>
        /// <returns>Created request</returns>
        public static NetRequest BuildGetShopRequest(string shopID)
        {
            NetRequest request = NewRequest(NetRequestURL.GetShop);

            request.Builder.Type = NetRequestType.GET;
            request.Builder.AddParam("id", GameSave.PlayerID);
            request.Builder.AddParam("shopid", shopID);

            request.Callback += ShopData.AddShopData;
            return request;
        }

        /// <summary>
        /// Request for data of town
        /// </summary>
        /// <param name="townId">Town id</param>
        /// <returns>Created request</returns>
        public static NetRequest BuildGetTownRequest(string townID)
        {
            NetRequest request = NewRequest(NetRequestURL.GetTown);

            request.Builder.Type = NetRequestType.GET;
            request.Builder.AddParam("id", GameSave.PlayerID);
            request.Builder.AddParam("townid", townID);

            request.Callback += TownDataHelper.ParseTown;
            return request;
        }

        /// <summary>
        /// Request to get player's avatar by location
        /// </summary>
        /// <param name="playerId">Player's id whom asking</param>
        /// <param name="location">Location's id</param>
        /// <returns></returns>
        public static NetRequest BuildGetPlayersInLocationRequest(string playerID, string location = "")
        {
            NetRequest request = NewRequest(NetRequestURL.GetPlayersInLocation);

            request.Builder.Type = NetRequestType.GET;
            request.Builder.AddParam("id", playerID);
            request.Builder.AddParam("location", location);

            return request;
        }

        /// <summary>
        /// Request query of search exchange
        /// </summary>
        /// <param name="playerId">The searching player id</param>
        /// <param name="type">Type of items</param>
        /// <param name="townName">Exchange area name</param>
        /// <param name="equipmentTypes">If equipment, equipment class</param>
        /// <param name="essences">For equipment, the element</param>
        /// <param name="parameters">Skill item category </param>
        /// <param name="skills">Skill of the weapon</param>
        /// <param name="resistances">Skill resistance of the shield</param>
        /// <param name="levelReqs">Search conditions of level</param>
        /// <returns>Created request</returns>
        public static NetRequest BuildSearchExchangeRequest(
            string playerID, string type, string townName,
            IList<EquipmentItemType> equipmentTypes = null,
            IList<Essence> essences = null,
            IDictionary<string, IDictionary<string, int>> parameters = null,
            IList<string> skills = null,
            IList<SkillElement> resistances = null,
            IDictionary<PlayerJob, IDictionary<string, int>> levelReqs = null)


        {
            NetRequest request = NewRequest(NetRequestURL.SearchExchange);

            request.Builder.Type = NetRequestType.GET;
            request.Builder.AddParam("id", playerID);
            request.Builder.AddParam("townname", townName);

            // "type" is always the first key. Everything else is optional and is added only when
            // the argument is non-null. An empty list is still sent as an empty list.
            var query = new Dictionary<string, object>();
            {
                query.Add("type", type);
                if (parameters != null)
                {
                    // Each parameter category becomes its own top-level key in the query, next to
                    // "type", "skills" and the others. A category named like one of those keys
                    // makes a later Dictionary.Add throw ArgumentException.
                    foreach (KeyValuePair<string, IDictionary<string, int>> parameter in parameters)
                    {
                        query.Add(parameter.Key, parameter.Value);
                    }
                }
                if (skills != null)
                {
                    query.Add("skills", skills);
                }
                if (resistances != null)
                {
                    query.Add("resistances", resistances);
                }
                if (essences != null)
                {
                    // The essences argument is sent under the key "elements", not "essences".
                    query.Add("elements", essences);
                }
                if (equipmentTypes != null)
                {
                    query.Add("equipmentTypes", equipmentTypes);
                }
                if(levelReqs != null)
                {
                    query.Add("levelReqs", levelReqs);
                }
            }
            request.Builder.AddParam("query", query);
            return request;
        }

        /// <summary>
        /// Request an offer for an item of sale
        /// </summary>
        /// <param name="playerId">Player id</param>
        /// <param name="townName">Exchange area name</param>
        /// <param name="itemId">Item id</param>
        /// <param name="quantity">The number of items to be put out sale</param>
        /// <param name="price">Purchase price per unit</param>
        /// <param name="message">Sales message text</param>
        /// <param name="key">Key to individual items</param>
        /// <returns>Created request</returns>
        public static NetRequest BuildOfferExchangeItemRequest(
            string playerID, string townName, string itemID, int quantity, int price, string message = "", string key = "")
        {
            NetRequest request = NewRequest(NetRequestURL.OfferExchangeItem);

            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", playerID);
            request.Builder.AddParam("townname", townName);
            request.Builder.AddParam("quantity", quantity);
            request.Builder.AddParam("price", price);
            request.Builder.AddParam("message", message);
            request.Builder.AddParam("key", key);
            request.Builder.AddParam("itemid", itemID);

            request.Callback += PlayerDataHelper.ParseGetInventory;
            return request;
        }

        /// <summary>
        /// Request to retrieve a list of exhibits in progress
        /// </summary>
        /// <param name="playerId">Player id</param>
        /// <param name="townName">Exchange area name</param>
        /// <returns>Creared request</returns>
        public static NetRequest BuildGetExchangeItemsRequest(string playerID, string townName)
        {
            NetRequest request = NewRequest(NetRequestURL.GetExchangeItems);

            request.Builder.Type = NetRequestType.GET;
            request.Builder.AddParam("id", playerID);
            request.Builder.AddParam("townname", townName);

            return request;
        }

        /// <summary>
        /// Request to buy a specified item
        /// </summary>
        /// <param name="playerId">Player id</param>
        /// <param name="key">Key of the specified item</param>
        /// <returns>Created request</returns>
        public static NetRequest BuildBuyExchangeItemRequest(string playerID, string key)
        {
            NetRequest request = NewRequest(NetRequestURL.BuyExchangeItem);

            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", playerID);
            request.Builder.AddParam("key", key);

            request.Callback += PlayerDataHelper.ParseGetInventory;
            return request;
        }

        /// <summary>
        /// Request to get the profit from the sale of item
        /// </summary>
        /// <param name="playerId">Player id</param>
        /// <param name="key">Key of the sold item</param>
        /// <returns>Created request</returns>
        public static NetRequest BuildClaimExchangeItemRequest(string playerID, string key)
        {
            NetRequest request = NewRequest(NetRequestURL.ClaimExchangeItem);

            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", playerID);
            request.Builder.AddParam("key", key);

            request.Callback += PlayerDataHelper.ParseGetInventory;
            return request;
        }

        /// <summary>
        /// Request to expand number exhibits slot on exchange
        /// </summary>
        /// <param name="playerId">Player id</param>
        /// <param name="numSlots">Number of expansion</param>
        /// <returns>Created request</returns>
        public static NetRequest BuildAddExchangeSlotsRequest(string playerID, int numSlots)
        {
            NetRequest request = NewRequest(NetRequestURL.AddExchangeSlots);

            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", playerID);
            request.Builder.AddParam("numslots", numSlots);

            return request;
        }

        /// <summary>
        /// Request to get promotional gifts
        /// </summary>
        /// <param name="presentId">Present id</param>
        /// <returns>Created request</returns>
        public static NetRequest BuildClaimPresentRequest(string presentID)
        {
            NetRequest request = NewRequest(NetRequestURL.ClaimPresent);

            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", GameSave.PlayerID);
            request.Builder.AddParam("presentid", presentID);

            // The callback is appended with +=, so any handler the caller adds later runs after
            // this one.
            request.Callback += (response) =>
            {
                // The present is marked as claimed before the response is parsed. If parsing below
                // throws, the flag stays set while gold and items are not updated.
                PlayerMng.GetInstance().MyPlayer.PresentFlags.Add(presentID);
                // "gold" must be present and parse as an int, otherwise this throws. The value
                // replaces the held gold outright rather than being added to it.
                InventoryData.Inventory.Gold = int.Parse(response["gold"].ToString());
                // Every key in the response is visited, including "gold". Keys that are neither a
                // valid ingredient nor a valid consumable id are skipped silently, so other reward
                // kinds in the response are not applied here.
                foreach (var pair in response)
                {
                    string id = pair.Key;
                    // Ingredient ids are checked before consumable ids. An id valid in both tables
                    // is counted only as an ingredient.
                    if (IngredientItemData.IsValidID(id))
                    {
                        // Counts are added to existing stacks. A new id is inserted with the
                        // received count, so a repeated key within one response cannot reach Add
                        // twice for the same id.
                        if (InventoryData.Inventory.IngredientItems.ContainsKey(id))
                        {
                            InventoryData.Inventory.IngredientItems[id] += int.Parse(pair.Value.ToString());
                        }
                        else
                        {
                            InventoryData.Inventory.IngredientItems.Add(id, int.Parse(pair.Value.ToString()));
                        }
                    }
                    else if (ConsumableItemData.IsValidID(id))
                    {
                        if (InventoryData.Inventory.ConsumableItems.ContainsKey(id))
                        {
                            InventoryData.Inventory.ConsumableItems[id] += int.Parse(pair.Value.ToString());
                        }
                        else
                        {
                            InventoryData.Inventory.ConsumableItems.Add(id, int.Parse(pair.Value.ToString()));
                        }
                    }
                }
            };

            return request;
        }

        /// <summary>
        /// Request to check data hash.
        /// </summary>
        /// <param name="hash">Name of the key is a data type. Item is a hash value (MD5 or any other) of the array of data.</param>
        /// <returns></returns>
        public static NetRequest BuildCheckDataHashRequest(IDictionary<string, string> hash, NetRequest.NetCallback callback)
        {
            NetRequest request = NewRequest(NetRequestURL.CheckDataHash);

            request.Builder.Type = NetRequestType.GET;
            // The hash map is added as is, with data type names as keys.
            request.Builder.AddParam("hashes", hash);
            request.Callback += callback;

            return request;
        }

        /// <summary>
        /// Request for getting datas.
        /// </summary>
        /// <param name="type">The data type you want to have.</param>
        /// <returns>Created request.</returns>
        public static NetRequest BuildGetDataRequest(string type, NetRequest.NetCallback callback)
        {
            NetRequest request = NewRequest(NetRequestURL.GetTypeData);
            request.Builder.Type = NetRequestType.GET;
            request.Builder.AddParam("typename", type);
            // The type name is sent to the server and also kept on the request itself, so a shared
            // callback can tell which data type a response belongs to.
            request.AddData("typename", type);
            request.Callback += callback;
            return request;
        }

        /// <summary>
        /// Request for getting a list of product.
        /// </summary>
        /// <param name="locale"></param>
        /// <param name="currency"></param>
        /// <returns>Created request.</returns>
        public static NetRequest BuildGetProductListRequest(string locale = "", string currency = "")
        {
            // The locale and currency arguments are not added to the request.
            NetRequest request = NewRequest(NetRequestURL.GetProductList);

            request.Builder.Type = NetRequestType.GET;
            request.Callback += (IDictionary<string, object> obj) =>
            {
                // If "productList" is missing, the lookup throws. If it is present but not a list,
                // as makes it null, and null is what the billing service receives.
                BillingServiceLocator.GetService().SetupProductList(obj["productList"] as IList);
            };
            return request;
        }

        /// <summary>
        /// Request to process a purchse.
        /// </summary>
        /// <param name="json">Receipt data.</param>
        /// <returns>Created request.</returns>
        public static NetRequest BuildProcessPurchaseRequest(string json)
        {
            NetRequest request = NewRequest(NetRequestURL.ProcessPurchase);
            request.Block = true; // このリクエストは Clean フェーズで行われるため、Resend 中にアプリが終了するとクラッシュに見えてしまう。
            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", GameSave.PlayerID);
            request.Builder.AddParam("purchase", json);
            return request;
        }

        /// <summary>
        /// Request to consume a purchase.
        /// </summary>
        /// <param name="json">Receipt data.</param>
        /// <returns>Created request.</returns>
        public static NetRequest BuildConsumePurchaseRequest(string json)
        {
            NetRequest request = NewRequest(NetRequestURL.ConsumePurchase);
            request.Block = true; // このリクエストは Clean フェーズで行われるため、Resend 中にアプリが終了するとクラッシュに見えてしまう。
            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", GameSave.PlayerID);
            request.Builder.AddParam("purchase", json);
            return request;
        }

        /// <summary>
        /// Request make user-ID from Facebook-ID
        /// </summary>
        /// <returns></returns>
        public static NetRequest BuildLoginWithFacebookIDRequest()
        {
            NetRequest request = NewRequest(NetRequestURL.LoginWithFacebookID);

            request.Builder.Type = NetRequestType.GET;
            // Unlike the Facebook link request, this sends no player id. The Facebook id and
            // device id alone identify the account.
            request.Builder.AddParam("facebookID", FacebookServiceLocator.GetService().FacebookID);
            request.Builder.AddParam("deviceID", SystemInfo.deviceUniqueIdentifier);

            return request;
        }

        /// <summary>
        /// Combine Facebook account with game account.
        /// </summary>
        /// <returns></returns>
        public static NetRequest BuildFacebookLoginRequest()
        {
            NetRequest request = NewRequest(NetRequestURL.FacebookLogin);

            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", GameSave.PlayerID);
            request.Builder.AddParam("facebookID", FacebookServiceLocator.GetService().FacebookID);
            request.Builder.AddParam("deviceID", SystemInfo.deviceUniqueIdentifier);

            return request;
        }

        /// <summary>
        /// Request to logout from Facebook
        /// </summary>
        /// <returns></returns>
        public static NetRequest BuildFacebookLogoutRequest()
        {
            NetRequest request = NewRequest(NetRequestURL.FacebookLogout);

            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", GameSave.PlayerID);

            return request;
        }

        /// <summary>
        /// Request for the data of the friend who was logged in to the game from a Facebook-ID list
        /// </summary>
        /// <param name="facebookIDs">List of Facebook-IDs to search for</param>
        /// <returns></returns>
        public static NetRequest BuildGetFacebookFriendDataRequest(IList<string> facebookIDs)
        {
            NetRequest request = NewRequest(NetRequestURL.GetFacebookFriendData);

            request.Builder.Type = NetRequestType.GET;
            request.Builder.AddParam("id", GameSave.PlayerID);
            request.Builder.AddParam("facebookIDs", facebookIDs);
            return request;
        }


        /// <summary>
        /// リモート通知に登録するためのリクエストを作成する。
        /// </summary>
        /// <param name="pushID">APIから通知される PushID。</param>
        /// <returns>作成したリクエスト。</returns>
        public static NetRequest BuildRegisterPushRequest(string pushID)
        {
            NetRequest request = NewRequest(NetRequestURL.RegisterPush);
            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", GameSave.PlayerID);
            request.Builder.AddParam("deviceid", SystemInfo.deviceUniqueIdentifier);
            request.Builder.AddParam("pushid", pushID);
            return request;
        }


        /// <summary>
        /// リモート通知の登録を解除するためのリクエストを作成する。
        /// </summary>
        /// <returns>作成したリクエスト。</returns>
        public static NetRequest BuildUnregisterPushRequest()
        {
            NetRequest request = NewRequest(NetRequestURL.UnregisterPush);
            request.Builder.Type = NetRequestType.POST;
            request.Builder.AddParam("id", GameSave.PlayerID);
            request.Builder.AddParam("deviceid", SystemInfo.deviceUniqueIdentifier);
            return request;
        }

        public static NetRequest BuildGetIDListRequest()
        {
            NetRequest request = NewRequest(NetRequestURL.GetIDList);

            request.Builder.Type = NetRequestType.GET;
            request.Callback += (IDictionary<string, object> obj) =>
            {
                // The debug list is cleared before the response is checked. If "idList" is missing
                // or is not a list, the cast throws after the old ids are already gone.
                DebugMenu.GetInstance().PlayerIDs.Clear();
                IList idList = (IList)obj["idList"];
                // foreach casts each element to string, so a non-string id in the list throws
                // partway through, leaving a partial list.
                foreach(string id in idList)
                {
                    DebugMenu.GetInstance().PlayerIDs.Add(id);
                }
            };

            return request;
        }

        // Private fields, methods.

        /// <summary>
        /// Create a new request
        /// </summary>
        private static NetRequest NewRequest(NetRequestURL url)
        {
            // The URL enum is converted to its string form for the builder, and the enum itself is
            // kept on the request as Url.
            NetRequestBuilder builder = new NetRequestBuilder((string)url);
            // Every factory method starts from this. It sets only Url and Builder, so the request
            // type, callback and blocking are each method's own choice.
            return new NetRequest() { Url = url, Builder = builder };
        }
    }
}
