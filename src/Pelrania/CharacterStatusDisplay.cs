/*
 * Shows a battle actor's HP text, status icons and turn counters, and lends pooled icon sprites to
 * StatusInfo. The static constructor fills two queues of 64 hidden sprites (3D and 2D), each
 * sharing one base sprite; StatusInfo.Init dequeues a sprite and StatusInfo.Term enqueues it
 * again. A subclass constructor creates the skill and status lists and then calls Init, and
 * CreateDisp makes the UI message control. On each Update the HP and statuses are copied from the
 * actor, icons are laid out, and the message text is rebuilt only when it differs from the msg*
 * snapshot fields. HP changes are animated: the old value is held for a while, then slides toward
 * the new one.
 */
using solritor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Pelrania
{
	public abstract class CharacterStatusDisplay : BattlePartsBase
	{
		private const string IconPath = "status_icon/status_icon.uss";
		/// <summary>
		/// Pool sizes. When a pool is empty, GetSprite returns null and StatusInfo leaves its
		/// Sprite unset, so at most this many icons of each kind are out at once across all
		/// displays.
		/// </summary>
		private const int MAX_SPRITES = 64;
		private const int MAX_SPRITES_2D = 64;
		protected const float MSG_OFS_RATIO_Z = 0.1f;
		/// <summary>
		/// Message canvas height in message units. SetupMessageDisp scales the message by
		/// baseDispSize_.y / 192, so a display 96 high gives scale 0.5.
		/// </summary>
		protected const float MSG_RES_SIZE_Y = 48.0f * 4.0f;
		protected const float STICON_OFS_RATIO_Z = 0.0f;
		protected const float STICON_RES_SIZE_X = 64.0f;
		protected const float STICON_RES_SIZE_Y = 64.0f;
		protected const float STICON_DISP_SIZE_X = 32.0f;
		protected const float STICON_DISP_SIZE_Y = 32.0f;
		/// <summary>
		/// Icon scale relative to the 64-pixel source: 32 / 64 = 0.5 on each axis, which
		/// SetupStatusDisp then multiplies by iconScale_.
		/// </summary>
		protected const float STICON_DISP_SCALE_X = STICON_DISP_SIZE_X / STICON_RES_SIZE_X;
		protected const float STICON_DISP_SCALE_Y = STICON_DISP_SIZE_Y / STICON_RES_SIZE_Y;
		/// <summary>
		/// Frame counts for the HP animation, counted per Update call: the old HP is held for
		/// HP_SIGN_TIME_STD calls, then interpolated over HP_INC_TIME_STD calls.
		/// </summary>
		protected const int HP_SIGN_TIME_STD = 24;
		protected const int HP_INC_TIME_STD = 45;

		protected static UnityEngine.Color g_msgColor = UnityEngine.Color.white;
		protected static UnityEngine.Color g_msgEdgeColor = UnityEngine.Color.black;
		protected static UnityEngine.Color g_msgColor_2D = UnityEngine.Color.black;
		/// <summary>
		/// Template for the message control. CreateDisp clones it and renames each clone so that
		/// every display gets its own control.
		/// </summary>
		protected static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[] {
			new UIMessageBuildInfo("MsgBtSta", Vector3.zero, Vector2.one, null),
		};

		private static solritor.Sprite BaseSprite;
		private static Queue<solritor.Sprite> SpritePool = null;
		private static solritor.Sprite BaseSprite2D;
		private static Queue<solritor.Sprite> SpritePool2D = null;

		protected UIMessageCtrl msgCtrl_;
		protected TextTagParser parser_;

		protected Vector3 baseDispPos_;
		protected Vector2 baseDispSize_;
		protected float iconScale_;
		protected int hp_;
		protected int maxHp_;
		/// <summary>
		/// prevHp_ is the value the HP animation starts from. hpCount_ counts down from hpSignTime_
		/// + hpIncTime_ to zero, and drawing interpolates from prevHp_ to hp_ while the count is
		/// within hpIncTime_.
		/// </summary>
		protected int prevHp_;
		protected int hpSignTime_;
		protected int hpIncTime_;
		protected int hpCount_;
		protected List<SkillInfo> skillInfoes_;
		protected List<StatusInfo> statusInfoes_;
		protected StatusInfo essenceInfo_;

		/// <summary>
		/// The msg* fields record what the message text was last built from. SetupMessageDisp
		/// rebuilds the text only when the current values differ from them.
		/// </summary>
		protected Vector2 msgCanvasSize_;
		protected Vector2 msgHpMaxDrawSize_;
		protected int msgHp_;
		protected int msgMaxHp_;
		protected List<SkillInfo> msgSkillInfoes_;
		protected List<StatusInfo> msgStatusInfoes_;
		protected StatusInfo msgEssenceInfo_;

		/// <summary>
		/// Shared by all instances, so each message control gets a distinct name suffix.
		/// </summary>
		protected static int totalIndex_ = 0;

		/// <summary>
		/// A value type: reading it from a list yields a copy, which is why SetSkillInfo writes the
		/// edited copy back into the list.
		/// </summary>
		protected struct SkillInfo
		{
			public string skillID;
			public int restTurnNum;

			public void Clear()
			{
				skillID = string.Empty;
				restTurnNum = 0;
			}

			public void CopyFrom(SkillInfo skillInfo)
			{
				skillID = skillInfo.skillID;
				restTurnNum = skillInfo.restTurnNum;
			}

			public bool IsEqual(SkillInfo skillInfo)
			{
				return skillInfo.skillID == skillID &&
					skillInfo.restTurnNum == restTurnNum;
			}
		}

		protected abstract void SetupMessageDispImpl(solritor.Font font, StringBuilder builder, Vector2 canvasSize, float scaleRatio);
		protected abstract void SetupMessageStatusDispImpl(solritor.Font font, float scaleRatio);
		protected abstract void SetupStatusDispImpl(bool badStatus, bool goodStatus, ref Vector3 iconBaseOfs, ref Vector3 cursorBad, ref Vector3 cursorGood, ref Vector3 cursorMove, ref bool separate);

		/// <summary>
		/// Runs before the subclass constructor creates the lists. This is fine because
		/// SetStartingHP touches only the HP fields.
		/// </summary>
		protected CharacterStatusDisplay(IBattleActor actor)
		{
			// 開始時のHPを設定する
			SetStartingHP(actor);
		}

		/// <summary>
		/// Runs once before the type is first used, so both pools exist before any StatusInfo asks
		/// for a sprite. Each pooled sprite shares the data loaded by its base sprite and starts
		/// hidden; the 3D pool uses MAT_ADD_REVERSE and the 2D pool the default mode.
		/// </summary>
		static CharacterStatusDisplay()
		{
			BaseSprite = new solritor.Sprite(solritor.Sprite.DISP_MODE.MAT_ADD_REVERSE);
			BaseSprite.Load(IconPath, string.Empty);

			SpritePool = new Queue<solritor.Sprite>(MAX_SPRITES);
			{
				for (int count = 0; count < MAX_SPRITES; count++)
				{
					solritor.Sprite sprite = new solritor.Sprite(solritor.Sprite.DISP_MODE.MAT_ADD_REVERSE);
					sprite.LoadShare(IconPath, BaseSprite, string.Empty);
					sprite.SetDisp(false);

					SpritePool.Enqueue(sprite);
				}
			}

			BaseSprite2D = new solritor.Sprite(default(solritor.Sprite.DISP_MODE));
			BaseSprite2D.Load(IconPath, string.Empty);

			SpritePool2D = new Queue<solritor.Sprite>(MAX_SPRITES_2D);
			{
				for (int count = 0; count < MAX_SPRITES_2D; count++)
				{
					solritor.Sprite sprite = new solritor.Sprite(default(solritor.Sprite.DISP_MODE));
					sprite.LoadShare(IconPath, BaseSprite2D, string.Empty);
					sprite.SetDisp(false);

					SpritePool2D.Enqueue(sprite);
				}
			}
		}

		/// <summary>
		/// 呼び出したら開始時のHPにする
		/// </summary>
		/// <param name="actor">アクター</param>
		private void SetStartingHP(IBattleActor actor)
		{
			// HPゲージが一気に変動しないようにする
			SetHpIncTimeZero();

			// 開始時のHPを設定する
			SetHp((actor.GetBattlePower() != null) ? actor.GetBattlePower().Hp : 0);
			// HPゲージの変動を有効にする
			SetHpIncTimeDefault();
			// 最大HPを設定する
			SetMaxHp((actor.GetBattlePower() != null) ? actor.GetBattlePower().MaxHp : 0);
		}

		/// <summary>
		/// ステータス表示で利用できるスプライトが残っているか
		/// </summary>
		public static bool HasSprites()
		{
			return (SpritePool.Count > 0);
		}

		/// <summary>
		/// ステータス表示で利用できる2D用スプライトが残っているか
		/// </summary>
		public static bool HasSprites2D()
		{
			return (SpritePool2D.Count > 0);
		}

		/// <summary>
		/// ステータス表示に使用するスプライトを取得する
		/// </summary>
		public static solritor.Sprite GetSprite()
		{
			// Returns null when the pool is empty. A sprite taken here goes back through
			// ReturnSprite, not ReturnSprite2D, so each pool keeps its own display mode.
			return (HasSprites()) ? SpritePool.Dequeue() : null;
		}

		/// <summary>
		/// ステータス表示に使用する2D用スプライトを取得する
		/// </summary>
		public static solritor.Sprite GetSprite2D()
		{
			return (HasSprites2D()) ? SpritePool2D.Dequeue() : null;
		}

		/// <summary>
		/// ステータス表示に使用したスプライトを戻す
		/// </summary>
		/// <param name="sprite">スプライト</param>
		public static void ReturnSprite(solritor.Sprite sprite)
		{
			// Hides the sprite and calls its Update before queueing it, so the next borrower
			// receives a hidden sprite. Nothing checks for duplicates, so returning the same
			// sprite twice queues it twice.
			sprite.SetDisp(false);
			sprite.Update();

			SpritePool.Enqueue(sprite);
		}

		/// <summary>
		/// ステータス表示に使用した2D用スプライトを戻す
		/// </summary>
		/// <param name="sprite">スプライト</param>
		public static void ReturnSprite2D(solritor.Sprite sprite)
		{
			sprite.SetDisp(false);
			sprite.Update();

			SpritePool2D.Enqueue(sprite);
		}

		/// <summary>
		/// 再初期化
		/// </summary>
		/// <param name="actor">アクター</param>
		public virtual void Reinitialize(IBattleActor actor)
		{
			// 開始時のHPを設定する
			SetStartingHP(actor);
		}

		/// <summary>
		/// 破棄処理
		/// </summary>
		public void PreDestroy()
		{
			Term();
		}

		/// <summary>
		/// バトルアクターからステータスの反映とメッセージの更新を行う
		/// </summary>
		public void Update(IBattleActor actor)
		{
			//アクション対象のStatusを取得して設定
			SetHp((actor.GetBattlePower() != null) ? actor.GetBattlePower().Hp : 0);
			SetMaxHp((actor.GetBattlePower() != null) ? actor.GetBattlePower().MaxHp : 0);

			// Counts the HP animation down one step per call. On reaching zero, the start value
			// catches up with hp_, so the next change animates from the current HP.
			if (hpCount_ > 0)
			{
				--hpCount_;
				if (hpCount_ <= 0)
				{
					prevHp_ = hp_;
				}
			}

			// 各ステータスアイコンの設定
			IEnumerable<StatusInfo> statusList = actor.GetBattleStatus().GetStatusList();
			{
				// Holds the actor's own StatusInfo objects, so their pooled sprites are the ones
				// positioned below.
				statusInfoes_.Clear();

				foreach (StatusInfo statusInfo in statusList)
				{
					statusInfoes_.Add(statusInfo);
				}
			}

			// Must run before SetupMessageDisp, because it writes each StatusInfo.DispPos, which
			// the subclass uses to place turn counters in the message.
			SetupStatusDisp(actor);

			// メッセージ
			SetupMessageDisp();

			// メッセージ用ステータス情報
			msgStatusInfoes_.Clear();
			// Refreshed after the message is built, so the next Update compares the actor's
			// statuses against this call's state. Clones are needed because the actor's objects
			// can change in place.
			foreach (StatusInfo statusInfo in statusList)
			{
				StatusInfo statusInfoClone = new StatusInfo();
				statusInfoClone.CopyFrom(statusInfo);
				msgStatusInfoes_.Add(statusInfoClone);
			}
			
			// メッセージ用エッセンスの情報
			if (essenceInfo_ != null&&
				msgEssenceInfo_ != null)
			{
				msgEssenceInfo_.CopyFrom(essenceInfo_);
			}
		}

		public void SetUIEnable(bool isUIEnable)
		{
			if (msgCtrl_ != null)
			{
				msgCtrl_.SetEnable(isUIEnable);
			}
		}

		public override void SetDisp(bool isDisp)
		{
			SetDisp(isDisp, false);
		}

		public override void SetDisp(bool isDisp, bool isImmediately)
		{
			// The flag is stored so that later Update calls keep applying it to the icons and the
			// message.
			isDisp_ = isDisp;

			if (statusInfoes_ != null)
			{
				foreach (StatusInfo statusInfo in statusInfoes_)
				{
					if (statusInfo.Sprite != null)
					{
						statusInfo.Sprite.SetDisp(isDisp_, isImmediately);
					}
				}
			}

			if (essenceInfo_ != null &&
				essenceInfo_.Sprite != null)
			{
				essenceInfo_.Sprite.SetDisp(isDisp_, isImmediately);
			}

			if (msgCtrl_ != null)
			{
				msgCtrl_.SetDisp(isDisp_, isImmediately);
			}
		}

		/// <summary>
		/// Called by subclasses once their lists exist. InitParam also restores the standard HP
		/// timings and stops any running HP animation by zeroing hpCount_.
		/// </summary>
		protected void Init()
		{
			isDisp_ = false;
			msgCtrl_ = null;

			CreateTagParser();
			InitParam();
		}

		/// <summary>
		/// Releases the message control and the tag parser, then drops the references to the info
		/// lists and essence entries.
		/// </summary>
		private void Term()
		{
			DestroyDisp();
			DestroyTagParser();

			msgEssenceInfo_ = null;
			essenceInfo_ = null;
			msgStatusInfoes_ = null;
			statusInfoes_ = null;
			msgSkillInfoes_ = null;
			skillInfoes_ = null;
		}

		protected void InitParam()
		{
			iconScale_ = 1.0f;
			baseDispPos_ = Vector3.zero;
			baseDispSize_ = Vector2.zero;
			hpSignTime_ = HP_SIGN_TIME_STD;
			hpIncTime_ = HP_INC_TIME_STD;
			hpCount_ = 0;

			msgCanvasSize_ = Vector2.zero;
			msgHpMaxDrawSize_ = Vector2.zero;
		}

		/// <summary>
		/// Replaces any existing control. The template is cloned, named with the template name plus
		/// a running index (for example "MsgBtSta_3"), registered with UIMng and looked up again by
		/// that name. Layer 0 gets black text with no edge; other layers get white text with a
		/// black edge.
		/// </summary>
		public void CreateDisp(int layer = 0, global::UnityEngine.GameObject parentObj = null)
		{
			DestroyDisp();

			int index = totalIndex_++;

			string name = g_msgInfoList[0].name_ + "_" + index.ToString();
			var buildInfo = g_msgInfoList[0].Clone();
			buildInfo.name_ = name;

			// 生成
			UIMng.GetInstance().AddMessage(buildInfo);
			msgCtrl_ = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(name);
			if (msgCtrl_ != null)
			{
				msgCtrl_.SetLayer(layer);
				msgCtrl_.SetParentGameObject(parentObj);
				if (layer == 0)
				{
					msgCtrl_.SetColor(g_msgColor_2D);
					msgCtrl_.SetEdge(false);
				}
				else
				{
					msgCtrl_.SetColor(g_msgColor);
					msgCtrl_.SetEdgeColor(g_msgEdgeColor);
					msgCtrl_.SetEdge(true);
				}
			}
		}

		public void DestroyDisp()
		{
			if (msgCtrl_ != null)
			{
				UIMng.GetInstance().DeleteControl(msgCtrl_);
				msgCtrl_ = null;
			}
		}

		public void SetDispPos(Vector3 dispPos)
		{
			baseDispPos_ = dispPos;
		}

		public void SetDispSize(Vector2 dispSize)
		{
			baseDispSize_ = dispSize;
		}

		public void SetIconScale(float scale)
		{
			iconScale_ = scale;
		}

		/// <summary>
		/// Ignores an unchanged value, so a running animation is not restarted. Inside the
		/// interpolation phase (count 0 to hpIncTime_) the current hp_ becomes the start value;
		/// during the hold phase the older start value is kept. Example with 24/45: HP 100 → 40
		/// sets hpCount_ to 69, and the text shows 100 until the count reaches 45, then approaches
		/// 40. With both timings zero, prevHp_ equals hp_ at once.
		/// </summary>
		private void SetHp(int hp)
		{
			if (hp == hp_)
			{
				return;
			}
			if (hpIncTime_ >= 0 && hpCount_ >= 0 && hpCount_ <= hpIncTime_)
			{
				prevHp_ = hp_;
			}
			hp_ = hp;
			hpCount_ = hpSignTime_ + hpIncTime_;
			if (hpSignTime_ == 0 && hpIncTime_ == 0)
			{
				prevHp_ = hp_;
			}
		}

		private void SetMaxHp(int maxHp)
		{
			maxHp_ = maxHp;
		}

		/// <summary>
		/// A negative value in either argument sets the sign time to 0. A negative incTime becomes
		/// -1, which SetupMessageDisp treats as holding prevHp_ indefinitely; SetHpIncTimeInfinity
		/// passes (0, -1) and gets exactly that.
		/// </summary>
		private void SetHpIncTime(int signTime, int incTime)
		{
			if (signTime < 0 || incTime < 0)
			{
				signTime = 0;
			}
			if (incTime < 0)
			{
				incTime = -1;
			}

			hpSignTime_ = signTime;
			hpIncTime_ = incTime;
		}

		private void SetHpIncTimeDefault()
		{
			SetHpIncTime(HP_SIGN_TIME_STD, HP_INC_TIME_STD);
		}

		private void SetHpIncTimeZero()
		{
			SetHpIncTime(0, 0);
		}

		private void SetHpIncTimeInfinity()
		{
			SetHpIncTime(0, -1);
		}

		public void SetSkillInfo(int index, string skillID, int restTurnNum)
		{
			// Out-of-range indices fail this assert and are otherwise ignored by the check below.
			solritor.Debug.Assert(index >= 0 && index < skillInfoes_.Count);

			if (skillInfoes_ != null && index >= 0 && index < skillInfoes_.Count)
			{
				SkillInfo skillInfo = skillInfoes_[index];
				{
					skillInfo.skillID = skillID;
					skillInfo.restTurnNum = restTurnNum;
				}
				// Writes the edited copy back; changing the local struct alone would leave the
				// list entry untouched.
				skillInfoes_[index] = skillInfo;
			}
		}

		public void ResetSkillInfo(int index)
		{
			SetSkillInfo(index, string.Empty, 0);
		}

		public void ResetSkillInfoAll()
		{
			for (int index = 0; index < skillInfoes_.Count; ++index)
			{
				ResetSkillInfo(index);
			}
		}

		/// <summary>
		/// Returns the current essence sprite to the pool, then rebuilds the entry as a permanent
		/// Essence effect (duration and remaining turns both int.MaxValue) that carries the given
		/// essence. Init then takes a fresh sprite whose animation is chosen from that essence.
		/// Clear runs first, so Params.Add finds no existing key.
		/// </summary>
		public void SetEssenceInfo(Essence essence)
		{
			if (essenceInfo_ != null)
			{
				essenceInfo_.Term();

				essenceInfo_.Clear();
				essenceInfo_.DurationTurnNum = int.MaxValue;
				essenceInfo_.RestTurnNum = essenceInfo_.DurationTurnNum;
				essenceInfo_.Effect = StatusEffect.Essence;
				essenceInfo_.Params.Add(SkillParameter.Essence, essence);
				essenceInfo_.Init();
			}
		}

		/// <summary>
		/// Only gives the sprite back; the entry keeps its data, and SetupStatusDisp skips it
		/// because its Sprite is now null.
		/// </summary>
		public void ResetEssenceInfo()
		{
			if (essenceInfo_ != null)
			{
				essenceInfo_.Term();
			}
		}

		private bool IsSkillInfoesEqualToMessage()
		{
			// Compares slot by slot and reports equal when either list is null.
			if (skillInfoes_ != null &&
				msgSkillInfoes_ != null)
			{
				for (int i = 0; i < skillInfoes_.Count; i++)
				{
					if (!skillInfoes_[i].IsEqual(msgSkillInfoes_[i]))
					{
						return false;
					}
				}
			}

			return true;
		}

		private bool IsStatusInfoesEqualToMessage()
		{
			if (statusInfoes_ != null &&
				msgStatusInfoes_ != null)
			{
				// A different count means statuses were added or removed. DispPos is part of
				// StatusInfo.IsEqual, so moved icons also force a redraw of their turn counters.
				if (statusInfoes_.Count != msgStatusInfoes_.Count)
				{
					return false;
				}

				for (int i = 0; i < statusInfoes_.Count; i++)
				{
					if (!statusInfoes_[i].IsEqual(msgStatusInfoes_[i]))
					{
						return false;
					}
				}
			}

			return true;
		}

		private bool IsEssenceInfoEqualToMessage()
		{
			if (essenceInfo_ != null &&
				msgEssenceInfo_ != null)
			{
				if (!essenceInfo_.IsEqual(msgEssenceInfo_))
				{
					return false;
				}
			}

			return true;
		}

		private void SetupMessageDisp()
		{
			var dispCtrl = msgCtrl_;
			if (dispCtrl == null) { return; }

			// メッセージ拡大率計算
			float msgScale = (baseDispSize_.y) / MSG_RES_SIZE_Y;

			// メッセージ表示位置計算
			Vector3 msgPos = baseDispPos_;
			msgPos += new Vector3(0.0f, 0.0f, -0.020000001f);
			Vector3 msgScaleVec = new Vector3(msgScale, msgScale, 1.0f);

			// スタティックな設定を適用
			dispCtrl.SetEnable(true);
			dispCtrl.SetDisp(isDisp_);
			dispCtrl.SetPos(msgPos);
			dispCtrl.SetScale(msgScaleVec);

			// メッセージ内部
			{
				// Canvas size in message units; its height always comes out as MSG_RES_SIZE_Y.
				// Example: display (300, 96) gives scale 0.5 and canvas (600, 192).
				Vector2 canvasSize = baseDispSize_ / msgScale;

				int drawHp = 0;
				// Three cases. Infinite timing or the hold phase shows prevHp_; the interpolation
				// phase blends the two values; an idle counter shows hp_. Example: prevHp_ 100,
				// hp_ 40, hpCount_ 30, hpIncTime_ 45 gives rate 0.667, and 40 + (int)(60 × 0.667)
				// = 80.
				if (hpIncTime_ < 0 || hpCount_ > 0)
				{
					if (hpIncTime_ < 0 || hpCount_ > hpIncTime_)
					{
						drawHp = prevHp_;
					}
					else
					{
						float rate = (float)hpCount_ / (float)hpIncTime_;
						drawHp = hp_ + (int)((prevHp_ - hp_) * rate);
					}
				}
				else
				{
					drawHp = hp_;
				}

				// ゼロに丸める
				if (drawHp < 0)
				{
					drawHp = 0;
				}

				int drawMaxHp = maxHp_;
				// The text is rebuilt only when something differs from the values recorded at the
				// previous build.
				if (!canvasSize.Equals(msgCanvasSize_) ||
					drawHp != msgHp_ ||
					drawMaxHp != msgMaxHp_ ||
					!IsSkillInfoesEqualToMessage() ||
					!IsStatusInfoesEqualToMessage() ||
					!IsEssenceInfoEqualToMessage())
				{
					StringBuilder msgbuiler = new StringBuilder();

					solritor.Font font = dispCtrl.GetMessage().GetFont();
					font.ClearDraw();

					msgbuiler.Length = 0;
					// Colour depends on the share of max HP: up to 20% is orangered, up to 50%
					// yellow, anything higher white. With max 200: 40 → orangered, 100 → yellow,
					// 101 → white. A max of 0 with 0 HP gives orangered.
					if (drawHp <= (drawMaxHp * 0.2f))
					{
						msgbuiler.Append("<color=orangered>");
					}
					else if (drawHp <= (drawMaxHp * 0.5f))
					{
						msgbuiler.Append("<color=yellow>");
					}
					else
					{
						msgbuiler.Append("<color=white>");
					}
					msgbuiler.Append(TextMng.GetTextObj("MES_Prop_HP").GetDispText(0));
					msgbuiler.Append(" ");
					msgbuiler.Append(drawHp);
					msgbuiler.Append("/");
					msgbuiler.Append(drawMaxHp);
					msgbuiler.Append("</color>");

					// The subclass draws the HP and skill text, then the turn counters.
					// msgCanvasSize_ is assigned only afterwards, so the subclass still sees the
					// previous canvas size.
					SetupMessageDispImpl(font, msgbuiler, canvasSize, msgScale);
					SetupMessageStatusDispImpl(font, msgScale);

					msgCanvasSize_ = canvasSize;
					msgHp_ = drawHp;
					msgMaxHp_ = drawMaxHp;
					if (skillInfoes_ != null &&
						msgSkillInfoes_ != null)
					{
						// Only the skill snapshot is refreshed here; Update refreshes the status
						// and essence snapshots after this method returns.
						for (int i = 0; i < skillInfoes_.Count; ++i)
						{
							msgSkillInfoes_[i] = skillInfoes_[i];
						}
					}
				}
			}
		}

		private void SetupStatusDisp(IBattleActor actor)
		{
			Vector3 iconBaseOfs = Vector3.zero;
			Vector3 cursorBad = Vector3.zero;
			Vector3 cursorGood = Vector3.zero;
			Vector3 cursorMove = Vector3.zero;
			Vector3 iconScaleVec = new Vector3(STICON_DISP_SCALE_X * iconScale_, STICON_DISP_SCALE_Y * iconScale_, 1.0f);

			bool separate = false;
			// The bad and good flags also count the essence icon, but only when it holds a sprite.
			SetupStatusDispImpl(
				actor.GetBattleStatus().IsStatusTypeExist(false) ||
				((essenceInfo_ != null && essenceInfo_.Sprite != null) && (!essenceInfo_.Effect.IsGood())),
				actor.GetBattleStatus().IsStatusTypeExist(true) ||
				((essenceInfo_ != null && essenceInfo_.Sprite != null) && (essenceInfo_.Effect.IsGood())),
				ref iconBaseOfs,
				ref cursorBad,
				ref cursorGood,
				ref cursorMove,
				ref separate);

			// 各ステータス表示
			List<StatusInfo> statusInfoes = new List<StatusInfo>();
			// The display's essence entry is drawn only when the actor holds no Essence status of
			// its own; otherwise only the actor's entries are laid out.
			if (essenceInfo_ != null &&
				!actor.GetBattleStatus().HasStatus(StatusEffect.Essence))
			{
				statusInfoes.Add(essenceInfo_);
			}
			statusInfoes.AddRange(statusInfoes_);

			foreach (StatusInfo statusInfo in statusInfoes)
			{
				if (statusInfo.Sprite == null)
				{
					continue;
				}

				Vector3 dispPos = Vector3.zero;
				statusInfo.Sprite.SetDisp(isDisp_);
				// Hidden sprites are not positioned and keep DispPos at zero. With separate set,
				// bad and good icons advance on their own cursors; otherwise all icons share
				// cursorBad and form one row.
				if (statusInfo.Sprite.IsDisp())
				{
					if (separate)
					{
						if (!statusInfo.Effect.IsGood())
						{
							dispPos = iconBaseOfs + cursorBad;
							statusInfo.Sprite.SetPos(baseDispPos_ + iconBaseOfs + cursorBad);
							cursorBad += cursorMove;
						}
						else
						{
							dispPos = iconBaseOfs + cursorGood;
							statusInfo.Sprite.SetPos(baseDispPos_ + iconBaseOfs + cursorGood);
							cursorGood += cursorMove;
						}
					}
					else
					{
						dispPos = iconBaseOfs + cursorBad;
						statusInfo.Sprite.SetPos(baseDispPos_ + iconBaseOfs + cursorBad);
						cursorBad += cursorMove;
					}
					statusInfo.Sprite.SetScale(iconScaleVec);
				}
				statusInfo.Sprite.Update();
				// Stored relative to baseDispPos_. SetupMessageStatusDispImpl reads it to place
				// each turn counter beside its icon.
				statusInfo.DispPos = dispPos;
			}
		}

		private void CreateTagParser()
		{
			parser_ = new TextTagParser();
			solritor.Debug.Assert(parser_ != null);
		}

		private void DestroyTagParser()
		{
			if (parser_ != null)
			{
				parser_.PreDestroy();
				parser_ = null;
			}
		}
	}
}
