/*
 * Runs the title screen as one sequence on the sequence stack: OnInit resets the fade and builds
 * and starts a TitleScene, Update feeds it the inherited display and operate flags and ticks it
 * each frame, and OnTerm tears it down. Once the scene reports it is no longer busy, Update picks
 * the next sequence from the saved player ID, an event flag, the loaded dungeon and the inventory
 * state, then asks SequenceMng to jump there from the current sequence.
 */
using UnityEngine;

namespace Pelrania
{
	public class TitleSeqObj : SequenceObj
	{
		/// <summary>
		/// Holds a scene only between OnInit and OnTerm, and Update dereferences it without a null
		/// check, so Update must run only while this sequence is on the stack.
		/// </summary>
		private TitleScene						scene_;

		//-------------------------------------------------------------------------
		public TitleSeqObj(SEQID seqID)
		{
			Init(seqID);
		}
		//メンバ変数初期化
		private void Init(SEQID seqID)
		{
			seqID_								= seqID;
			isPause_							= false;
			isDisp_								= true;
			isOperate_							= true;
		}
		//メンバ変数破棄
		private void Term()
		{
		}

		//-------------------------------------------------------------------------
		public override void Update()
		{
			scene_.SetDisp(isDisp_);
			scene_.SetOperate(isOperate_);
			scene_.Update();

			if (!scene_.IsBusy())
			{
				if (GameSave.IsPlayerIDValid())
				{
					//冒険ダンジョンロードしているかどうか
					bool isLoadedDungeon	= DungeonMng.GetInstance().IsDungeonLoaded;
					bool isLoadedManual		= false;
					bool isLoadedAuto		= false;
					// A loaded dungeon counts as manual unless IsAuto is true. An auto dungeon
					// counts only when TownDataHelper has travel info for its ID, so an auto
					// dungeon with no travel info leaves both flags false.
					if (isLoadedDungeon)
					{
						if (!DungeonMng.GetInstance().IsAuto())
						{
							isLoadedManual	= true;
						}
						else
						{
							string dungeonID	= DungeonMng.GetInstance().GetDungeonID();
							if (TownDataHelper.IsTravelInfoExistByDungeonID(dungeonID))
							{
								isLoadedAuto	= true;
							}
						}
					}
					//所持数超過しているかどうか
					bool isOverItem			= false;
					if (InventoryData.Inventory.IsUsedSlotOver())
					{
						isOverItem		= true;
					}

					// The else-if order sets the priority: an unset Opening1 flag goes to the
					// prologue even with a dungeon loaded or items over the limit, then manual
					// dungeon, auto dungeon, item overflow and plain town follow. The last
					// JumpSequence argument tells the town which case applied: 5, 1, 4 or 0.
					if (!EventFlag.Get("Opening1"))
					{
						//初回起動のとき、プロローグシーケンスへ
						SequenceMng.GetInstance().JumpSequence(SequenceMng.GetInstance().GetCurrentSequence(),SEQID.PROLOGUE,0);
					}
					else if (isLoadedManual)
					{
						//ダンジョン中断しているとき、街シーケンスへ
						SequenceMng.GetInstance().JumpSequence(SequenceMng.GetInstance().GetCurrentSequence(),SEQID.TOWN,5);
					}
					else if (isLoadedAuto)
					{
						//冒険中でダンジョンが見つからないとき、自動探索の街シーケンスへ
						SequenceMng.GetInstance().JumpSequence(SequenceMng.GetInstance().GetCurrentSequence(),SEQID.TOWN,1);
					}
					else if (isOverItem)
					{
						//所持数超過のとき、街シーケンスへ
						SequenceMng.GetInstance().JumpSequence(SequenceMng.GetInstance().GetCurrentSequence(),SEQID.TOWN,4);
					}
					else
					{
						//通常、街シーケンスへ
						SequenceMng.GetInstance().JumpSequence(SequenceMng.GetInstance().GetCurrentSequence(),SEQID.TOWN,0);
					}
				}
				else
				{
					//プレイヤーIDが無効なとき、アバター設定シーケンスへ
					SequenceMng.GetInstance().JumpSequence(SequenceMng.GetInstance().GetCurrentSequence(),SEQID.AVATAR_EDIT,0);
				}
			}
		}
		//スタック積み込み時
		public override void OnInit(SEQID prevSeqID,int param)
		{
			//闇演出リセット
			FadeMng.GetInstance().Reset();
			//タイトルシーンオブジェクト生成
			{
				scene_						= new TitleScene();
				scene_.Init();
				scene_.SetUIEnable(true);
				scene_.SetDisp(true);
				scene_.SetOperate(true);
				scene_.Start();
			}
		}
		//スタック取り出し時
		public override void OnTerm(bool isAbort)
		{
			//タイトルシーンオブジェクト破棄
			{
				scene_.Term();
				scene_						= null;
			}
		}
		//子シーケンスから戻ってきたとき
		public override void OnReturn(SEQID retSeqID,int param)
		{
		}

		//-------------------------------------------------------------------------
		public TitleScene GetTitleScene()				{ return scene_; }
	}
}
