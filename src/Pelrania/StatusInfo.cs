/*
 * Holds one status effect's data and, while initialized, an icon sprite borrowed from
 * CharacterStatusDisplay's pools. Init takes a sprite from the 2D or 3D pool according to IsDisp2D
 * and picks its animation from the effect and its parameters; Term hands the sprite back to the
 * same pool. CopyFrom and IsEqual let the display keep snapshot copies and detect changes.
 * GetProgressData and ParseProgressData convert the entry to and from string-keyed dictionaries.
 */
using solritor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Pelrania
{
    /// <summary>
    /// オブジェクトのステータス情報案内補助を行うクラス
    /// </summary>
    public class StatusInfo
    {
        public StatusEffect Effect;

        /// <summary>
        /// 継続ターン数
        /// </summary>
        public int DurationTurnNum;
        
        /// <summary>
        /// 残りターン数
        /// </summary>
        public int RestTurnNum;

        /// <summary>
        /// 表示スプライト
        /// </summary>
        public solritor.Sprite Sprite;

        /// <summary>
        /// 表示スプライト位置
        /// </summary>
        public Vector3 DispPos;

        /// <summary>
        /// Extra effect parameters. InitSprite reads Element, Stat or Essence from here to choose
        /// the icon animation.
        /// </summary>
        public Dictionary<SkillParameter, object> Params = new Dictionary<SkillParameter, object>();

        /// <summary>
        /// 2DでのUI表示に対応させるか
        /// </summary>
        public bool IsDisp2D;

        /// <summary>
        /// ObjのTransformと同期するか
        /// </summary>
        public bool IsConnectToParentObj;

        /// <summary>
        /// ObjのTransformと同期するなら紐付けるObj
        /// </summary>
        public GameObject ParentObj;

        /// <summary>
        /// 初期化
        /// </summary>
        public void Init()
        {
            InitSprite();
        }

        /// <summary>
        /// スプライトの初期化処理
        /// </summary>
        private void InitSprite()
        {
            // An entry holds at most one sprite; calling Init again keeps the first one.
            if (Sprite != null)
            {
                return;
            }

            if (IsDisp2D)
            {
                // 2D用スプライトを持つか確認
                if (!CharacterStatusDisplay.HasSprites2D())
                {
                    // With an empty pool the entry stays without a sprite, and callers skip
                    // entries whose Sprite is null.
                    return;
                }

                // 2D用スプライトを取得
                Sprite = CharacterStatusDisplay.GetSprite2D();
            }
            else
            {
                if (!CharacterStatusDisplay.HasSprites())
                {
                    return;
                }

                // スプライトを取得
                Sprite = CharacterStatusDisplay.GetSprite();
            }

            // バトルキャラクターを参照するように
            if (IsConnectToParentObj)
            {
                Sprite.SetParentGameObject(ParentObj);
            }

            // 効果アタッチ
            StringBuilder sb = new StringBuilder();
            // The animation name is the effect name, plus "_" and the first parameter present
            // among Element, Stat and Essence, in that order. For example, the essence entry built
            // by SetEssenceInfo gets "Essence_" followed by its essence's text.
            sb.Append(Effect);
            if (Params.ContainsKey(SkillParameter.Element))
            {
                sb.Append("_");
                sb.Append(Params[SkillParameter.Element].ToString());
            }
            else if (Params.ContainsKey(SkillParameter.Stat))
            {
                sb.Append("_");
                sb.Append(Params[SkillParameter.Stat].ToString());
            }
            else if (Params.ContainsKey(SkillParameter.Essence))
            {
                sb.Append("_");
                sb.Append(Params[SkillParameter.Essence].ToString());
            }
            Sprite.SetAnimNo(sb.ToString());

            // スプライトをONで表示状態に移行する
            bool isDisp = Sprite.GetAnimNo() >= 0;
            // A negative animation number means no animation matched the name, so the sprite stays
            // hidden.
            Sprite.SetDisp(isDisp);
        }

        /// <summary>
        /// 終了処理
        /// </summary>
        public void Term()
        {
            TermSprite();
        }

        /// <summary>
        /// スプライトの終了処理
        /// </summary>
        private void TermSprite()
        {
            if (Sprite != null)
            {
                if (IsConnectToParentObj)
                {
                    Sprite.SetParentGameObject(null);
                }

                // IsDisp2D must not change between Init and Term, or the sprite goes back to the
                // pool of the other display mode.
                if (IsDisp2D)
                {
                    // 2D用スプライトを返す
                    CharacterStatusDisplay.ReturnSprite2D(Sprite);
                }
                else
                {
                    // スプライトを返す
                    CharacterStatusDisplay.ReturnSprite(Sprite);
                }
            }
            
            // Cleared even when no sprite was held, so Term can be called repeatedly.
            Sprite = null;
        }

        /// <summary>
        /// Resets Effect to Burn and empties the turns, position and parameters. DurationTurnNum,
        /// Sprite and the display flags are left as they are, so call Term first to give the sprite
        /// back, as SetEssenceInfo does.
        /// </summary>
        public void Clear()
        {
            Effect = StatusEffect.Burn;
            RestTurnNum = 0;
            DispPos = Vector3.zero;
            Params.Clear();
        }

        /// <summary>
        /// Copies everything IsEqual compares, but not DurationTurnNum or Sprite, so snapshot
        /// copies never hold a pooled sprite. Parameter values are shared, not cloned.
        /// </summary>
        public void CopyFrom(StatusInfo statusInfo)
        {
            Effect = statusInfo.Effect;
            RestTurnNum = statusInfo.RestTurnNum;
            DispPos = statusInfo.DispPos;

            Params.Clear();
            foreach (KeyValuePair<SkillParameter, object> kvp in statusInfo.Params)
            {
                Params.Add(kvp.Key, kvp.Value);
            }
        }

        public bool IsEqual(StatusInfo statusInfo)
        {
            if (Effect != statusInfo.Effect)
            {
                return false;
            }

            if (RestTurnNum != statusInfo.RestTurnNum)
            {
                return false;
            }

            if (DispPos != statusInfo.DispPos)
            {
                return false;
            }

            if (Params != null && statusInfo.Params != null)
            {
                if (Params.Count != statusInfo.Params.Count)
                {
                    return false;
                }

                foreach (KeyValuePair<SkillParameter, object> kvp in Params)
                {
                    if (!statusInfo.Params.ContainsKey(kvp.Key))
                    {
                        return false;
                    }

                    // Values are compared with object !=, that is, by reference. Snapshots made by
                    // CopyFrom share the same value objects, so they compare equal until a value
                    // is replaced.
                    if (Params[kvp.Key] != statusInfo.Params[kvp.Key])
                    {
                        return false;
                    }
                }
            }
            
            return true;
        }

        public bool IsPermanent()
        {
            // True only for int.MaxValue, the duration SetEssenceInfo assigns.
            return DurationTurnNum >= int.MaxValue;
        }

        /// <summary>
        /// 進捗データの取得
        /// </summary>
        public IDictionary GetProgressData()
        {
            IDictionary data = new Dictionary<string, object>();

            // The effect and parameter values are stored as their ToString text, and the turn
            // counts as ints.
            data.Add("effect", Effect.ToString());
            data.Add("durationTurn", DurationTurnNum);
            data.Add("restTurn", RestTurnNum);

            IDictionary paramsData = new Dictionary<string, object>();
            foreach (KeyValuePair<SkillParameter, object> param in Params)
            {
                paramsData.Add(param.Key.ToString(), param.Value.ToString());
            }

            data.Add("params", paramsData);

            return data;
        }

        /// <summary>
        /// 進捗データの解析
        /// </summary>
        public void ParseProgressData(IDictionary data)
        {
            // Missing or null keys leave the current field values unchanged.
            if (data == null) { return; }

            if (data.Contains("effect") && data["effect"] != null)
            {
                // Enum.Parse and int.Parse throw on text that is not a valid name or number.
                Effect = (StatusEffect)Enum.Parse(typeof(StatusEffect), data["effect"].ToString());
            }
            if (data.Contains("durationTurn") && data["durationTurn"] != null)
            {
                DurationTurnNum = int.Parse(data["durationTurn"].ToString());
            }
            if (data.Contains("restTurn") && data["restTurn"] != null)
            {
                RestTurnNum = int.Parse(data["restTurn"].ToString());
            }

            if (data.Contains("params") && data["params"] != null)
            {
                IDictionary paramsData = data["params"] as IDictionary;
                if (paramsData != null)
                {
                    // Parameters are replaced only when "params" is a dictionary, and their values
                    // come back as strings rather than their original types.
                    Params.Clear();

                    foreach (string paramKey in paramsData.Keys)
                    {
                        Params.Add((SkillParameter)Enum.Parse(typeof(SkillParameter), paramKey), paramsData[paramKey].ToString());
                    }
                }
            }
        }
    }
}
