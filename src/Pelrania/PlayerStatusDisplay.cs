/*
 * Player variant of the status display. It keeps one skill slot, writes the HP text and the
 * current skill name into the message, lays icons along the lower edge, and draws remaining-turn
 * numbers beside the icons using the DispPos values written by the base class.
 */
using solritor;
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
	public partial class PlayerStatusDisplay : CharacterStatusDisplay
	{
		/// <summary>
		/// Creates one skill slot in each list (capacity 1, filled by the loop), plus the status
		/// lists and both essence entries, before calling Init, which the base class needs after
		/// its lists exist.
		/// </summary>
		public PlayerStatusDisplay(IBattleActor actor) :
			base(actor)
		{
			// スキルID関連
			skillInfoes_ = new List<SkillInfo>(1);
			msgSkillInfoes_ = new List<SkillInfo>(1);
			{
				for (int count = 0; count < skillInfoes_.Capacity; ++count)
				{
					skillInfoes_.Add(new SkillInfo());
					msgSkillInfoes_.Add(new SkillInfo());
				}
			}

			// ステータス系
			statusInfoes_ = new List<StatusInfo>();
			msgStatusInfoes_ = new List<StatusInfo>();
			essenceInfo_ = new StatusInfo();
			msgEssenceInfo_ = new StatusInfo();

			Init();
		}

		/// <summary>
		/// Resets HP through the base class, rebuilds the single skill slot and clears status and
		/// essence data. StatusInfo.Clear leaves any sprite the essence entries hold.
		/// </summary>
		public override void Reinitialize(IBattleActor actor)
		{
			base.Reinitialize(actor);

			// スキルID関連
			skillInfoes_.Clear();
			{
				skillInfoes_.Capacity = 1;

				for (int count = 0; count < skillInfoes_.Capacity; ++count)
				{
					skillInfoes_.Add(new SkillInfo());
				}
			}

			msgSkillInfoes_.Clear();
			{
				msgSkillInfoes_.Capacity = 1;

				for (int count = 0; count < msgSkillInfoes_.Capacity; ++count)
				{
					msgSkillInfoes_.Add(new SkillInfo());
				}
			}

			// ステータス系
			statusInfoes_.Clear();
			msgStatusInfoes_.Clear();
			essenceInfo_.Clear();
			msgEssenceInfo_.Clear();

			InitParam();
		}

		protected override void SetupMessageDispImpl(solritor.Font font, global::System.Text.StringBuilder builder, Vector2 canvasSize, float scaleRatio)
		{
			Vector2 stringSize = Vector2.zero;
			// メッセージ描画
			// 体力
			if (builder.Length > 0)
			{
                string str = builder.ToString();
                stringSize = font.GetStringDrawSize(str);
                // The HP string is shortened to fit the canvas width and then measured again, so
                // the recorded size matches what was actually drawn.
                str                   = TimelineDataHelper.GetSizeReducedString(str , stringSize.x , canvasSize.x);
                stringSize            = font.GetStringDrawSize(str);
                font.DrawString(str, new Vector2(0f, canvasSize.y * -0.5f) , true);
                Vector2 stringSizeNew = stringSize * scaleRatio;
                // msgCanvasSize_ still holds the previous build's size here, so a changed canvas
                // restarts the maximum-size tracking.
                if (canvasSize.Equals(msgCanvasSize_) == false)
                {
                    msgHpMaxDrawSize_ = Vector2.zero;
                }
                // msgHpMaxDrawSize_ keeps the largest HP text size seen, converted back to display
                // units by scaleRatio.
                if (stringSizeNew.x > msgHpMaxDrawSize_.x)
                {
                    msgHpMaxDrawSize_.x = stringSizeNew.x;
                }
                if (stringSizeNew.y > msgHpMaxDrawSize_.y)
                {
                    msgHpMaxDrawSize_.y = stringSizeNew.y;
                }
            }

			// スキル名
			string skillID = skillInfoes_[0].skillID;
			if (string.IsNullOrEmpty(skillID) == false)
			{
				builder.Length = 0;
				SkillData skillData = DataLoader.GetData<SkillData>(skillID);
				// A skill that is unknown or has no ID falls back to the MES_skill_Attack text.
				TextObj text = (skillData != null && skillData.ID != null) ? 
					TextMng.GetTextObj("MES_" + skillData.ID, TextMng.TextSetID.Game) :
                    TextMng.GetTextObj("MES_skill_Attack" , TextMng.TextSetID.Game);
				builder.Append(text.GetDispText(0));
				string name = builder.ToString();

				stringSize = font.GetStringDrawSize(name);
				float width = stringSize.x;
				// Despite its name, height holds the canvas width, which is the limit for the
				// skill name.
				float height = canvasSize.x;

				builder.Length = 0;
				if (width > height)
				{
					name = TimelineDataHelper.GetSizeReducedString(name, width, height);
				}
				builder.Append(name);
				if (builder.Length > 0)
				{
					string str = builder.ToString();
					stringSize = font.GetStringDrawSize(str);

					// Centred horizontally, 80 units from the HP line's vertical position.
					font.DrawString(str, new Vector2(stringSize.x * -0.5f, canvasSize.y * -0.5f + (40.0f * 2.0f)), true);
				}
			}
		}

		protected override void SetupStatusDispImpl(bool badStatus, bool goodStatus, ref Vector3 iconBaseOfs, ref Vector3 cursorBad, ref Vector3 cursorGood, ref Vector3 cursorMove, ref bool separate)
		{
			// Icons run rightward from the lower-left corner; with both kinds present the good
			// ones take a second row above the bad ones.
			float sizeX = STICON_DISP_SIZE_X * iconScale_;
			float sizeY = STICON_DISP_SIZE_Y * iconScale_;
			// Example: display (200, 100) with iconScale_ 1 gives icon size 32 and a first-icon
			// offset of (-84, -34, 0); each following icon moves 32 to the right.
			iconBaseOfs = new Vector3((sizeX - baseDispSize_.x) * 0.5f, (sizeY - baseDispSize_.y) * 0.5f, STICON_OFS_RATIO_Z);
			cursorMove = new Vector3(sizeX, 0.0f, 0.0f);
			separate = badStatus && goodStatus;
			cursorGood = separate ? new Vector3(0.0f, sizeY, 0.0f) : Vector3.zero;
		}

		protected override void SetupMessageStatusDispImpl(solritor.Font font, float scaleRatio)
		{
			Vector2 stringSize;

			foreach (StatusInfo statusInfo in statusInfoes_)
			{
				// A RestTurnNum of int.MaxValue marks a permanent entry and gets no counter.
				if (statusInfo.RestTurnNum < int.MaxValue)
				{
					string text = "<size=75>" + statusInfo.RestTurnNum.ToString() + "</size>";
					stringSize = font.GetStringDrawSize(text);
					// x is the icon's right edge (centre plus half an icon) in message units,
					// minus the text width so the number ends at that edge; y is the icon's top
					// edge, negated.
					font.DrawString(text,
						new Vector2(
							(statusInfo.DispPos.x + (STICON_DISP_SIZE_X * iconScale_ * 0.5f)) / scaleRatio - stringSize.x,
							-(statusInfo.DispPos.y + (STICON_DISP_SIZE_Y * iconScale_ * 0.5f)) / scaleRatio),
						true);
				}
			}
		}
	}
}
