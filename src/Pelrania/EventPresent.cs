/*
 * Claims a present from the server and reports what was received in an OK dialog. The constructor
 * opens an empty OK dialog and at once sends a blocking claim request. The success callback
 * records the present as claimed, pulls the item or gold out of the response and fills the dialog
 * with a message. The error callback only records the error text. Callers poll IsReceive until the
 * response has arrived and the dialog has closed, then read GetError and call Terminate to destroy
 * the dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pelrania;

namespace Pelrania
{
    public class EventPresent
    {
        DialogWindow dialog_ = null; 
        bool isReceive_ = false;
        string itemID_ = string.Empty;
        int itemNum_ = 0;
        int gold_ = 0;
        string error_ = string.Empty;

        // コンストラクタ
        public EventPresent(string presentID)
        {
			// OKダイアログ表示開始
			dialog_ = EventUty.OKDialogStart(string.Empty);
            Request(presentID);
        }

        /// <summary>
        /// True when the present ID is already in the local player's PresentFlags, which the
        /// success callback in Request adds to.
        /// </summary>
        public static bool Already(string presentID)
        {
            PlayerData player = PlayerMng.GetInstance().MyPlayer;
            if (player.PresentFlags.Contains(presentID) == false)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Can be called more than once: the dialog is destroyed only while dialog_ is set, and
        /// dialog_ is cleared right after.
        /// </summary>
        public void Terminate()
        {
            if (dialog_ != null)
            {
                // OKダイアログ表示修了
                EventUty.OKDialogEnd(dialog_);
                dialog_ = null;
                Debug.Log("EventPresent: Terminate");
            }
        }

        public void Request(string presentID)
        {
            NetRequest request = NetRequestFactory.BuildClaimPresentRequest(presentID);
            request.Block = true;
            // Gold is read before sending so that a response carrying only the new total can be
            // turned into a difference. For example, 500 before and a "gold" of 800 gives gold_
            // 300.
            int gold = InventoryData.Inventory.Gold;
            request.Callback += delegate (IDictionary<string, object> response)
            {
                isReceive_ = true;
                Debug.Log("Present received: " + presentID);
                PlayerData player = PlayerMng.GetInstance().MyPlayer;
                player.PresentFlags.Add(presentID);

                // 受け取ったアイテム内容を取得
                foreach (var pair in response)
                {
                    // Any response key that is a valid ingredient or consumable ID is taken as the
                    // item; if several keys match, the one enumerated last overwrites the others.
                    if (IngredientItemData.IsValidID(pair.Key) == true ||
                        ConsumableItemData.IsValidID(pair.Key) == true)
                    {
                        itemID_ = pair.Key.ToString();
                        itemNum_ = int.Parse(pair.Value.ToString());
                    }
                }
                // "presentGold" is used as the amount directly and takes priority over "gold",
                // which is treated as the new total.
                if (response.ContainsKey("presentGold") == true)
                {
                    gold_ = int.Parse(response["presentGold"].ToString());
                }
                else if (response.ContainsKey("gold") == true)
                {
                    gold_ = int.Parse(response["gold"].ToString()) - gold;
                }

                if (dialog_ != null)
                {
                    // 受け取ったアイテム内容のメッセージ表示
                    if (itemID_ != string.Empty)
                    {
                        // A count of 0 or 1 uses the singular message with only the item name; 2
                        // or more uses the plural message and adds the count as a second argument.
                        if (itemNum_ < 2)
                        {
                            dialog_.StartDialog(DialogWindow.DlgType.OK, "MES_ReceiveItem", null, null, new List<string>()
                            {
                                TextMng.GetTextObj("MES_" + itemID_).GetDispText()
                            });
                        }
                        else
                        {
                            dialog_.StartDialog(DialogWindow.DlgType.OK, "MES_ReceiveItems", null, null, new List<string>()
                            {
                                TextMng.GetTextObj("MES_" + itemID_).GetDispText(),
                                itemNum_.ToString()
                            });
                        }
                    }
                    else
                    {
                        dialog_.StartDialog(DialogWindow.DlgType.OK, "MES_ReceiveGold", null, null, new List<string>()
                        {
                            gold_.ToString()
                        });
                    }
                }
            };
            // Errors set isReceive_ too, so polling still ends, but they leave the dialog without
            // a message and do not add the present flag.
            request.ErrorCallback += (response) =>
            {
                isReceive_ = true;
                error_ = response["error"].ToString();
                Debug.Log("Present Error: " + error_);
            };
            NetServiceLocator.GetService().SendRequest(request);
        }

        /// <summary>
        /// Returns true only after a response or error has arrived and the dialog is either absent
        /// or reports it has ended.
        /// </summary>
        public bool IsReceive()
        {
            if (isReceive_ == true)
            {
                if (dialog_ == null || dialog_.IsDialogEnd() == true)
                {
                    return true;
                }
            }
            return false;
        }

        public string GetError()
        {
            return error_;
        }
    }
}
