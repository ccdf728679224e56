/*
 * Serialized quest definition holding a completion condition (type, quantity and target ID), a
 * reward item with its quantity, and an active flag. IsValidID screens IDs by prefix.
 * GetTitleDispString and GetConditionDispString build a text key from the condition and look the
 * text up through TextMng. They then run it through a TextTagParser that SetupPresetText has first
 * loaded with the values that condition needs, such as the quantity or a target's display name.
 */
using System;
using UnityEngine;

namespace Pelrania
{
    public class QuestData : GameData
    {
        [SerializeField]
        private QuestCondition    _Condition = 0;
        [SerializeField]
        private int               _ConditionQuantity = 0;
        [SerializeField]
        private string            _ConditionId = null;
        [SerializeField]
        private int               _RewardQuantity = 0;
        [SerializeField]
        private string            _RewardItem = null;
        [SerializeField]
        private bool              _Active = false;

        public QuestCondition 	Condition { get { return _Condition; } set { _Condition = value; } }
        public int 	ConditionQuantity { get { return _ConditionQuantity; } set { _ConditionQuantity = value; } }
        public string 	ConditionId { get { return _ConditionId; } set { _ConditionId = value; } }
        public int 	RewardQuantity { get { return _RewardQuantity; } set { _RewardQuantity = value; } }
        public string 	RewardItem { get { return _RewardItem; } set { _RewardItem = value; } }
        public bool 	Active { get { return _Active; } set { _Active = value; } }

        /// <summary>
        /// 有効なクエストIDかどうか
        /// </summary>
        /// <returns>true：問題なし / false：はじかれます</returns>
        /// <remarks>QuestChainが有効なクエスト全部をひっくるめて無効としたい場合
        /// に使用してください</remarks>
        public bool IsValidID()
        {
            return IsValidID(this.ID);
        }

        /// <summary>
        /// 有効なクエストIDかどうか
        /// </summary>
        /// <param name="id">IDを指定してください</param>
        /// <returns>true：問題なし / false：はじかれます</returns>
        /// <remarks>QuestChainが有効なクエスト全部をひっくるめて無効としたい場合
        /// に使用してください</remarks>
        static public bool IsValidID(string id)
        {
            // Null or empty IDs are rejected; otherwise only the "quest_" prefix matters, compared
            // ignoring case, so "Quest_01" passes and "chain_01" does not.
            if (String.IsNullOrEmpty(id))
            {
                return false;
            }
            return id.StartsWith("quest_", StringComparison.OrdinalIgnoreCase);
        }

        public string GetTitleDispString()
        {
            TextTagParser parser = new TextTagParser();
            SetupPresetText(parser);

            string textKey;
            // EventFlag quests use the raw condition ID as the key suffix. Synthesize quests use
            // the condition name plus the Capitalize form of the ID. Every other condition uses
            // only the condition name, so KillMonster gives "MES_Quest_Title_KillMonster"
            // whichever enemy is targeted.
            if (this.Condition == QuestCondition.EventFlag)
            {
                textKey = "MES_Quest_Title_" + this._ConditionId;
            }
            else if (this.Condition == QuestCondition.Synthesize) {
                textKey = "MES_Quest_Title_" + this.Condition.ToString () + "_" + this._ConditionId.Capitalize ();
            }
            else
            {
                textKey = "MES_Quest_Title_" + this.Condition.ToString();
            }
            // SetupPresetText ran first, so its slot values are already set on the parser when
            // ParseText runs.
            return parser.ParseText(TextMng.GetTextObj( textKey ).GetDispText( 0 ));
        }

        public string GetConditionDispString()
        {
            TextTagParser parser = new TextTagParser();
            SetupPresetText(parser);

            // Key choice mirrors GetTitleDispString, with the "MES_Quest_Condition_" prefix
            // instead.
            string textKey;
            if (this.Condition == QuestCondition.EventFlag)
            {
                textKey = "MES_Quest_Condition_" + this._ConditionId;
            }
            else if (this.Condition == QuestCondition.Synthesize) {
                textKey = "MES_Quest_Condition_" + this.Condition.ToString () + "_" + this._ConditionId.Capitalize ();
            }
            else
            {
                textKey = "MES_Quest_Condition_" + this.Condition.ToString();
            }
            return parser.ParseText(TextMng.GetTextObj( textKey ).GetDispText( 0 ));
        }

        void SetupPresetText(TextTagParser parser)
        {
            // Count-style conditions put the quantity in slot 0, while KillMonster and GetItem put
            // a display name there. FriendshipLevel and LimitedPartyChallenge also put the
            // quantity in slot 1. EventFlag and any condition not listed leave the parser without
            // preset text.
            switch( this.Condition )
            {
            case QuestCondition.LoginDays:
            case QuestCondition.ReachLevel:
            case QuestCondition.Synthesize:
            case QuestCondition.FollowCount:
            case QuestCondition.OfferExchangeItem:
            case QuestCondition.BuyExchangeItem:
            case QuestCondition.SpendExchangeGold:
            case QuestCondition.EarnExchangeGold:
            case QuestCondition.ParticipateArenaBattle:
            case QuestCondition.WinArenaBattle:
                parser.SetPresetText( 0, this._ConditionQuantity.ToString() );
                break;
            case QuestCondition.KillMonster:
                parser.SetPresetText( 0, EnemyData.GetDispName( this._ConditionId, false ) );
                break;
            case QuestCondition.GetItem:
                parser.SetPresetText( 0, EquipmentData.GetDispName( this._ConditionId, false ) );
                break;
            case QuestCondition.FriendshipLevel:
                // The friendship level's name comes from its own text entry, keyed by the
                // Capitalize form of the condition ID.
                parser.SetPresetText( 0, TextMng.GetTextObj("MES_FriendshipLevel_" + this._ConditionId.Capitalize()).GetDispText( 0 ) );
                parser.SetPresetText( 1, this._ConditionQuantity.ToString() );
                break;
            case QuestCondition.EventFlag:
                // Do Nothing
                break;
            case QuestCondition.LimitedPartyChallenge:
                parser.SetPresetText( 0, EnemyData.GetDispName( this._ConditionId, false ) );
                parser.SetPresetText( 1, this._ConditionQuantity.ToString() );
                break;
            }
        }
    }
}
