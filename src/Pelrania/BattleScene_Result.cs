/*
 * Handles the end of a battle for BattleScene as step machines that are advanced once per call.
 * ProcResultDisp shows the win or lose result and offers a paid continue; it returns true only
 * when it reaches step 90. ProcPartyLeaveCheck moves players who are no longer present into the
 * leave list and then switches to ProcInventoryCheck, which handles inventory overflow and ends
 * the scene by going to a town or shop. Every dialog uses the single dlgWin_: one step starts a
 * dialog and the next step polls IsDialogEnd. Dungeon progress is written to GameSave under string
 * keys; the restore methods match party entries by PlayerID and enemies by list position.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Pelrania
{
	/// <summary>
	/// バトルシーンビヘイビア
	/// </summary>
	public partial class BattleScene
	{
		/// <summary>
		/// ターシャリステップ 結果表示処理
		/// </summary>
		private bool ProcResultDisp()
		{
			// The only way out of this machine is step 90; every other step returns false, so the
			// caller keeps calling each frame until then.
			bool isEnd = false;

			switch( terStep_ )
			{
			case 0:
				resultDisp_.SetupIngredientItems();
				ChangeTertiaryStep( terStep_ + 1 );
				break;
			case 1:
				// Holds at step 1 until the step counter reaches 30, after the ingredient items
				// have been set up in step 0.
				if( terStepCount_ >= 30 )
				{
					if( GetBattleResult() == BattleResult.Win )
					{
						ChangeTertiaryStep( 10 );
					}
					else
					{
						// A loss by give-up or by turn limit skips the lose screen and the
						// continue offer and goes straight to the return steps. It clears both
						// flags first so that IsBattleEnd is no longer held back by
						// isForbidBattleEnd_.
						if( isGiveUp_ || isExceedTurnLimit_ )
						{
							isDeferNet_             = false;
							isForbidBattleEnd_      = false;
							ChangeTertiaryStep( STEP_COLLECT );
						}
						else
						{
							ChangeTertiaryStep( 30 );
						}
					}
				}
				break;

				// 勝利 (経験値表示)
			case 10:
				{
					// Picks the town whose blacksmith shop the result display links to. A won trip
					// with a destination uses dstTownID_; otherwise srcTownID_ is used if it is
					// set. Example: travelling, win, dstTownID_ "T2", srcTownID_ "T1" gives "T2".
					// If neither is set, SetShopID is not called.
					string townID = null;
					if( IsTravel() &&
						GetBattleResult() == BattleResult.Win &&
						! string.IsNullOrEmpty( dstTownID_ ) )
					{
						townID = dstTownID_;
					}
					else
					if( ! string.IsNullOrEmpty( srcTownID_ ) )
					{
						townID = srcTownID_;
					}

					resultDisp_.SetMode( BattleResultDisplay.Mode.Win_Exp );
					resultDisp_.InitMove();

					if( ! string.IsNullOrEmpty( townID ) )
					{
						TownDataHelper.TownInfo townInfo = TownDataHelper.SearchTownInfoByTownID( townID );
						string blacksmithShopID = ShopDataHelper.GetShopID( townInfo.townType, SpotType.Blacksmith );
						resultDisp_.SetShopID( blacksmithShopID );
					}

					isResultViewing_ = true;
					// Starting the fade here and then polling IsFading in step 11 makes StartMove
					// wait until the fade has finished.
					FadeMng.GetInstance().StartFade( 0.0f, 16 );
					ChangeTertiaryStep( terStep_ + 1 );
				}
				break;
			case 11:
				if( ! FadeMng.GetInstance().IsFading() )
				{
					resultDisp_.StartMove();
					ChangeTertiaryStep( terStep_ + 1 );
				}
				break;
			case 12:
				// Waits until terStepCount_ reaches the value of STEP_ESCAPE and then restarts the
				// town BGM through the current sequence, which is cast to TownSeqObj.
				if( terStepCount_ >= STEP_ESCAPE )
				{
					( SequenceMng.GetInstance().GetCurrentSequence() as TownSeqObj ).PlayBGM( true );
					ChangeTertiaryStep( terStep_ + 1 );
				}
				break;
			case 13:
				if( resultDisp_.IsButtonDecide( BattleResultDisplay.BTN_ID.DECIDE ) )
				{
					// Both win screens check the same DECIDE button, so it is reset here to make
					// step 21 wait for a new press.
					resultDisp_.ResetAllButton();
					SoundManager.Play( "KET02" );
					ChangeTertiaryStep( 20 );
				}
				break;

			case 20:
				resultDisp_.SetMode( BattleResultDisplay.Mode.Win_Ing );
				resultDisp_.InitMove();
				resultDisp_.StartMove();
				ChangeTertiaryStep( terStep_ + 1 );
				break;
			case 21:
				if( resultDisp_.IsButtonDecide( BattleResultDisplay.BTN_ID.DECIDE ) )
				{
					resultDisp_.ResetAllButton();
					SoundManager.Play( "KET02" );
					( SequenceMng.GetInstance().GetCurrentSequence() as TownSeqObj ).PlayBGM( false );
					// Turns the BGM off and fades out. Step 22 waits for the fade to end before it
					// clears isResultViewing_ and leaves.
					FadeMng.GetInstance().StartFade( -1.0f, 16 );
					ChangeTertiaryStep( terStep_ + 1 );
				}
				break;
			case 22:
				if( ! FadeMng.GetInstance().IsFading() )
				{
					isResultViewing_ = false;
					ChangeTertiaryStep( STEP_COLLECT );
				}
				break;

				// 勝利以外 (敗北)
			case 30:
				// The lose branch mirrors steps 10 and 11. Unlike the win branch, it starts the
				// BGM at the same time as the fade instead of after a wait.
				resultDisp_.SetMode( BattleResultDisplay.Mode.Lose );
				resultDisp_.InitMove();

				// フェードイン
				isResultViewing_ = true;
				( SequenceMng.GetInstance().GetCurrentSequence() as TownSeqObj ).PlayBGM( true );
				FadeMng.GetInstance().StartFade( 0.0f, 16 );
				ChangeTertiaryStep( terStep_ + 1 );
				break;
			case 31:
				if( ! FadeMng.GetInstance().IsFading() )
				{
					resultDisp_.StartMove();
					ChangeTertiaryStep( terStep_ + 1 );
				}
				break;
			case 32:
				// After the lose animation has had time to play, control goes to the step
				// STEP_PHYSICAL names. Steps 43, 50, 51 and 60 also come back there.
				if( terStepCount_ >= STEP_ESCAPE )
				{
					ChangeTertiaryStep( STEP_PHYSICAL ); // 継続or脱出確認の判断
				}
				break;

			case 40:
				StartContinueConfirmDialog();
				ChangeTertiaryStep( terStep_ + 1 );
				break;
			case 41:
				if( dlgWin_.IsDialogEnd() )
				{
					// Decide with enough gold sets isContinue_. Example: fee 100 and gold 120
					// continues; gold 80 goes to STEP_MAGIC to offer a gold purchase. Any other
					// result asks again in step 42.
					if( dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide )
					{
						// ゴールド残高が足りる場合
						if( InventoryData.Inventory.Gold >= DungeonMng.GetInstance().GetContinueFee() )
						{
							isContinue_ = true;
							ChangeTertiaryStep( STEP_ENFEEBLE );
						}
						// ゴールド残高が足りない場合
						else
						{
							ChangeTertiaryStep( STEP_MAGIC ); // 課金処理を促すメッセージ
						}
					}
					else
					{
						ChangeTertiaryStep( terStep_ + 1 ); // 再確認
					}
				}
				break;
			case 42:
				StartNotContinueReconfirmDialog();
				ChangeTertiaryStep( terStep_ + 1 );
				break;
			case 43:
				if( dlgWin_.IsDialogEnd() )
				{
					if( dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide )
					{
						// Confirming the quit clears isContinue_. Both answers to the continue
						// question end at the same STEP_ENFEEBLE step, which then branches on this
						// flag.
						isContinue_ = false;
						ChangeTertiaryStep( STEP_ENFEEBLE ); // 脱出準備
					}
					else
					{
						ChangeTertiaryStep( STEP_PHYSICAL ); // 継続or脱出確認へ戻る
					}
				}
				break;

			case 50:
				List<string> productList = BillingServiceLocator.GetService().GetProductList();
				// With no billing products there is nothing to offer. The step logs a warning and
				// returns to the continue question instead of opening an empty purchase dialog.
				if( productList != null && productList.Count > 0 )
				{
					FollowUty.StartBuyGoldConfirmDialog( dlgWin_ );
					ChangeTertiaryStep( terStep_ + 1 );
				}
				else
				{
					solritor.Debug.Warning( "BattleScene: no billing product data for platform \"" + BillingServiceLocator.GetService().Platform + "\"" );
					ChangeTertiaryStep( STEP_PHYSICAL ); // 継続or脱出確認へ戻る
				}
				break;
			case 51:
				if( dlgWin_.IsDialogEnd() )
				{
					productID_ = FollowUty.GetBuyGoldConfirmDialogResultProductID( dlgWin_ );
					// An empty product ID means the buy dialog closed without a choice, so the
					// continue question is asked again.
					if( ! string.IsNullOrEmpty( productID_ ) )
					{
						ChangeTertiaryStep( 60 ); // 課金処理
					}
					else
					{
						ChangeTertiaryStep( STEP_PHYSICAL ); // 継続or脱出確認へ戻る
					}
				}
				break;
			case 60:
				// Purchase is started and the machine goes back at once without waiting for its
				// result. Step 41 reads InventoryData.Inventory.Gold again the next time the
				// player confirms.
				BillingServiceLocator.GetService().Purchase( productID_ );
				ChangeTertiaryStep( STEP_PHYSICAL );// 継続or脱出確認へ戻る
				break;

				// 脱出準備
			case 70:
				// どちらにしてもダンジョン内ダンジョン道具が使用不能になるので、通信フラグを制御。
				if( ! isContinue_ )
				{
					// isDeferNet_ stays set when continuing and is cleared only when quitting,
					// before the fade-out starts.
					isDeferNet_ = false;
				}
				( SequenceMng.GetInstance().GetCurrentSequence() as TownSeqObj ).PlayBGM( false );
				FadeMng.GetInstance().StartFade( -1.0f, 16 );
				ChangeTertiaryStep( terStep_ + 1 );
				break;
			case 71:
				if( ! FadeMng.GetInstance().IsFading() )
				{
					isResultViewing_ = false;
					if( isContinue_ )
					{
						// The request is sent only after the fade has finished. isResultViewing_
						// is already cleared, and step 72 then idles until a callback changes the
						// state or step.
						NetRequest request = NetRequestFactory.BuildContinueDungeonRequest( GameSave.PlayerID );
						request.Block                 = true;
						// This callback runs when the continue response arrives, while step 72
						// idles. Together with the error callback it is an exit from that wait.
						request.Callback             += delegate( IDictionary<string, System.Object> response )
						{
							// If the response has no "gold" value, the local balance is left
							// unchanged. The value is converted through its string form, so any
							// numeric type the response holds is accepted.
							if( response.ContainsKey( "gold" ) && response[ "gold" ] != null )
							{
								InventoryData.Inventory.Gold = System.Convert.ToInt32( response[ "gold" ].ToString() );
							}
							DungeonMng.GetInstance().Recorder.Continue();
							DungeonMng.GetInstance().LocalRecorder.Continue();

							DungeonMng.GetInstance().SetFinish( false );
							DungeonMng.GetInstance().SetAuto( false );
							// Continuing moves to the next turn: the dungeon turn index goes up by
							// one and the battle manager is given the same value. Example: turn 7
							// becomes 8 in both.
							DungeonMng.GetInstance().SetCurrentTurnIndex( DungeonMng.GetInstance().GetCurrentTurnIndex() + 1 );
							BattleMng.GetInstance().SetTurn( DungeonMng.GetInstance().GetCurrentTurnIndex() );

							// プレイヤー状態異常解除／プレイヤーHP全回復
							if( avatarInfoes_ != null )
							{
								// Each avatar is revived if it is not alive, has every action
								// charge reset to 0 and gets HP set to MaxHp. Example: 0 of 250 HP
								// becomes 250.
								for( int i = 0; i < avatarNum_; i ++ )
								{
									PlayerData player = avatarInfoes_[ i ].actor as PlayerData;
									if( player.GetBattleStatus().AliveState != BattleAliveState.Alive )
									{
										player.GetBattleStatus().ChangeAliveState( BattleAliveState.Alive );
									}
									player.GetActionStatus().SetActionChargeAll( 0 );
									player.GetBattlePower().Hp = player.GetBattlePower().MaxHp;
								}
							}
							
							// Saving happens after the revival so that the saved party progress
							// holds the restored HP and states rather than the defeated ones.
							SaveDungeonProgress();

							TimelineDataHelper.ParseCurrentRecordsAndAddToReceiveTimelines();
							
							// InitLogic resets the result to None and the phase to Start.
							// ChangeState then leaves this result machine, so the battle resumes
							// from the finish check with the revived party.
							InitLogic();
							ClearResult();
							InitPartyAnim();
							InitEnemyAnim();
							ChangeState( State.FinishCheck );
						};
						// On error the lose screen is shown again and the continue offer repeats.
						request.ErrorCallback         += delegate( IDictionary<string, System.Object> response )
						{
							ChangeTertiaryStep( 30 );
						};
						NetServiceLocator.GetService().SendRequest( request );
						ChangeTertiaryStep( terStep_ + 1 );
					}
					else
					{
						ChangeTertiaryStep( STEP_COLLECT ); // 帰りの処理
					}
				}
				break;
			case 72:
				// NetRequest処理中
				break;

				// 帰りの処理
			case 80:
				// Uses the same destination-before-source rule as step 10 to choose between the
				// arrival log and the return log. With no town ID at all, it goes straight to the
				// STEP_ESCAPE step without any log.
				if( IsTravel() &&
					GetBattleResult() == BattleResult.Win &&
					! string.IsNullOrEmpty( dstTownID_ ) )
				{
					SetupArriveTownLog( dstTownID_ );
					log_.SetFront( true );
					ChangeTertiaryStep( terStep_ + 1 );
				}
				else
				if( ! string.IsNullOrEmpty( srcTownID_ ) )
				{
					SetupReturnTownLog( srcTownID_ );
					log_.SetFront( true );
					ChangeTertiaryStep( terStep_ + 1 );
				}
				else
				{
					ChangeTertiaryStep( STEP_ESCAPE );
				}
				break;
			case 81:
				// ログタイムラインの停止チェック
				if( ! log_.IsLogTimelineExist() )
				{
					log_.SetFront( false );
					ChangeTertiaryStep( STEP_ESCAPE );
				}
				break;
			// 脱出処理
			case 90:
				isEnd = true;
				break;
			}

			return isEnd;
		}

		/// <summary>
		/// プレイヤー離脱確認処理
		/// </summary>
		private void ProcPartyLeaveCheck()
		{
			switch( step_ )
			{
			case 0:
				// Without a valid player ID there is no party check; step 10 only empties
				// LeavePlayers and moves on to the inventory check.
				if( ! GameSave.IsPlayerIDValid() )
				{
					ChangeStep( 10 );
				}
				else
				{
					PlayerData myPlayer = PlayerMng.GetInstance().MyPlayer;
					List<PlayerData> partyPlayerList = PlayerMng.GetInstance().PartyPlayers.GetPlayerList();

					List<PlayerData> aliveMemberList = new List<PlayerData>();
					List<PlayerData> leaveMemberList = new List<PlayerData>();
					// A party member stays only if TownPlayers still contains their PlayerID;
					// everyone else is moved to the leave list. Example: party list [B, C] with
					// only B in town gives party [me, B] and leave [C].
					foreach( PlayerData player in partyPlayerList )
					{
						if( PlayerMng.GetInstance().TownPlayers.ContainsPlayer( player.PlayerID ) )
						{
							aliveMemberList.Add( player );
						}
						else
						{
							leaveMemberList.Add( player );
						}
					}

					// メンバーリストを再作成
					PlayerMng.GetInstance().PartyPlayers.DeletePlayerAll();

					// 自分
					PlayerMng.GetInstance().PartyPlayers.AddPlayer( myPlayer );

					// 生存しているメンバー
					foreach( PlayerData player in aliveMemberList )
					{
						PlayerMng.GetInstance().PartyPlayers.AddPlayer( player );
					}

					// 退出するプレイヤーは離脱リストへ
					PlayerMng.GetInstance().LeavePlayers.DeletePlayerAll();
					foreach( PlayerData player in leaveMemberList )
					{
						PlayerMng.GetInstance().LeavePlayers.AddPlayer( player );
					}

					// 退出が発生した場合はログリストを積む
					int leaveNum = PlayerMng.GetInstance().LeavePlayers.GetPlayerNum();
					// One leave log is queued for each departed player, and step 1 waits until all
					// of them have played.
					if( leaveNum <= 0 )
					{
						ChangeStep( 10 );
					}
					else
					{
						for( int i = 0; i < leaveNum; i ++ )
						{
							SetupPartyLeaveLog( PlayerMng.GetInstance().LeavePlayers.GetPlayerByIndex( i ) );
						}
						log_.SetFront( true );
						ChangeStep( step_ + 1 );
					}
				}
				break;
			case 1:
				// ログタイムラインの停止チェック
				if( ! log_.IsLogTimelineExist() )
				{
					log_.SetFront( false );
					ChangeStep( 10 );
				}
				break;
			case 10:
				// 離脱処理の終了
				PlayerMng.GetInstance().LeavePlayers.DeletePlayerAll();
				ChangeState( State.InventoryCheck );
				break;
			}
		}

		/// <summary>
		/// インベントリ関連チェック処理
		/// </summary>
		private void ProcInventoryCheck()
		{
			switch( step_ )
			{
			case 0:
				// Without a valid player ID, the check skips straight to step 60, which ends the
				// scene.
				if( ! GameSave.IsPlayerIDValid() )
				{
					ChangeStep( 60 );
				}
				else
				{
					ChangeStep( 10 );
				}
				break;
			case 10:
				// インベントリ拡張の必要性の確認
				if( InventoryData.Inventory.IsUsedSlotOver() )
				{
					StartAddSlotConfirmDialog();
					ChangeStep( step_ + 1 );
				}
				else
				{
					ChangeStep( 60 );
				}
				break;
			case 11:
				if( dlgWin_.IsDialogEnd() )
				{
					if( dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide )
					{
						// ゴールド残高が足りる場合
						if( InventoryData.Inventory.Gold >= STEP_FLEE )
						{
							ChangeStep( STEP_PHYSICAL );
						}
						// ゴールド残高が足りない場合
						else
						{
							ChangeStep( 20 );
						}
					}
					else
					{
						// Declining leaves the overflow unresolved. Step 60 then sends the player
						// to the goods shop of the current town.
						ChangeStep( 60 );
					}
				}
				break;
			case 20:
				List<string> productList = BillingServiceLocator.GetService().GetProductList();
				// Every way out of the purchase steps goes back to step 10, which checks the
				// overflow again and asks the question again.
				if( productList != null && productList.Count > 0 )
				{
					FollowUty.StartBuyGoldConfirmDialog( dlgWin_ );
					ChangeStep( step_ + 1 );
				}
				else
				{
					solritor.Debug.Warning( "BattleScene: no billing product data for platform \"" + BillingServiceLocator.GetService().Platform + "\"" );
					ChangeStep( 10 );
				}
				break;
			case 21:
				if( dlgWin_.IsDialogEnd() )
				{
					productID_ = FollowUty.GetBuyGoldConfirmDialogResultProductID( dlgWin_ );
					if( ! string.IsNullOrEmpty( productID_ ) )
					{
						ChangeStep( 30 );
					}
					else
					{
						ChangeStep( 10 );
					}
				}
				break;
			case 30:
				BillingServiceLocator.GetService().Purchase( productID_ );
				ChangeStep( 10 );
				break;
			case 40:
				// Asks the server to add 5 slots, the same number written into parser_ preset 0
				// for the dialog text. On success, SlotNum and Gold are taken from the response,
				// the town inventory list is rebuilt and the machine goes to STEP_MAGIC. On error
				// it goes back to step 10.
				NetRequest request = NetRequestFactory.BuildAddInventorySlotsRequest( GameSave.PlayerID, 5 );
				request.Block                 = true;
				request.Callback             += delegate( IDictionary<string, System.Object> response )
				{
					if( response.ContainsKey( "size" ) && response[ "size" ] != null )
					{
						InventoryData.Inventory.SlotNum = System.Convert.ToInt32( response[ "size" ].ToString() );
					}
					if( response.ContainsKey( "gold" ) && response[ "gold" ] != null )
					{
						InventoryData.Inventory.Gold = System.Convert.ToInt32( response[ "gold" ].ToString() );
					}

					TownSeqObj seqObj = SequenceMng.GetInstance().GetCurrentSequence() as TownSeqObj;
					seqObj.SetupInventoryList();
					ChangeStep( STEP_MAGIC );
				};
				request.ErrorCallback         += delegate( IDictionary<string, System.Object> response )
				{
					ChangeStep( 10 );
				};
				NetServiceLocator.GetService().SendRequest( request );
				// The step advances right after sending, so step 41 idles and one of the callbacks
				// then sets the next step.
				ChangeStep( step_ + 1 );
				break;
			case 41:
				// ここでは通信終了を待つだけ
				break;
			case 50:
				StartAddSlotNotifyDialog();
				ChangeStep( step_ + 1 );
				break;
			case 51:
				if( dlgWin_.IsDialogEnd() )
				{
					// After the notice is shown, step 10 runs again. If the inventory is still
					// over its size, the add-slot question is asked once more.
					ChangeStep( 10 );
				}
				break;
			case 60:
				// インベントリ拡張すべき状態で、インベントリ拡張できない場合に
				// 次の処理が実行されずゲームが進行不能となることをさけるため、
				// ここでストアの行きつけの街に戻す処理を追加した(BTS#84 対応)
				TownSeqObj townSeqObj = SequenceMng.GetInstance().GetCurrentSequence() as TownSeqObj;
				// End() is called before the town sequence switches. If the inventory is still
				// over its size, the player is sent to the goods shop of
				// TownData.Town.CurrentLocation; otherwise to that town.
				objectWorld_ = null;
				End();
				if( InventoryData.Inventory.IsUsedSlotOver() )
				{
					TownDataHelper.TownInfo townInfo = TownDataHelper.SearchTownInfoByTownID( TownData.Town.CurrentLocation );
					townSeqObj.ChangeToShop( townInfo.townType, SpotType.GoodsShop );
				}
				else
				{
					townSeqObj.ChangeToTown( TownData.Town.CurrentLocation );
				}
				break;
			}
		}

		/// <summary>
		/// 解放
		/// </summary>
		private void ProcUnload()
		{
			// The event is ended first, then every battle display object is destroyed, and finally
			// BattleMng. The next state, End, goes on to ProcEnd, which removes the dialog window.
			EventManager.EndEvent();

			DestroyItemDisplay();
			DestroyResultDisplay();
			DestroyEyecatch();
			DestroyEffect();
			DestroyLog();
			DestroyMenu();
			DestroyTargetMarker();
			DestroyEnemy();
			DestroyParty();
			DestroySkillWindow();
			DestroyBg();
			BattleMng.Destroy();

			ChangeState( State.End );
		}

		/// <summary>
		/// 解放 (オート処理)
		/// </summary>
		private void ProcUnloadForAutoBattle()
		{
			// The auto-battle version destroys only the log, enemies, party and BattleMng, which
			// are the parts this path creates.
			DestroyLog();
			DestroyEnemy();
			DestroyParty();
			BattleMng.Destroy();

			ChangeState( State.End );
		}

		/// <summary>
		/// 後処理
		/// </summary>
		private void ProcEnd()
		{
			// The dialog window is destroyed here rather than in ProcUnload, and parser_ is
			// dropped here as well. State None ends the sequence Unload, End, None.
			DestroyDialogWindow();
			parser_ = null;

			ChangeState( State.None );
		}

		/// <summary>
		/// 後処理 (オート処理)
		/// </summary>
		private void ProcEndForAutoBattle()
		{
			parser_ = null;

			ChangeState( State.None );
		}

		/// <summary>
		/// 通信ダイアログ作成
		/// </summary>
		private void StartNetDialog()
		{
			// Like every dialog helper below, this calls StartDialog first and then sets position,
			// scale, tail and layering on the open dialog. This one uses the centred network-wait
			// type with no text key.
			dlgWin_.SetFullWidth( false );

			dlgWin_.StartDialog(
				DialogWindow.DlgType.Net_WaitResponse,
				string.Empty,
				null );

			dlgWin_.SetPos( Vector3.zero );
			dlgWin_.SetScale( Vector3.one );

			dlgWin_.SetTailAlign( DialogWindow.TailAlign.Center );
			dlgWin_.SetTailDisp( false );

			dlgWin_.SetForefront( true );
			dlgWin_.SetTransparent( false );
			dlgWin_.SetEnterType( DialogWindow.EnterType.None );
		}

		/// <summary>
		/// ギブアップ確認ダイアログ開始
		/// </summary>
		private void StartGiveUpConfirmDialog()
		{
			dlgWin_.SetFullWidth( true );

			dlgWin_.StartDialog(
				DialogWindow.DlgType.YesNo,
				"MES_Battle_Confirm_GiveUp",
				null );

			// Full-width Yes/No dialog at y -400 that enters upward. The continue, reconfirm and
			// inventory dialogs below use the same layout.
			dlgWin_.SetPos( new Vector3( 0, -400, 0 ) );
			dlgWin_.SetScale( Vector3.one );

			dlgWin_.SetTailAlign( DialogWindow.TailAlign.Bottom );
			dlgWin_.SetTailDisp( false );

			dlgWin_.SetForefront( true );
			dlgWin_.SetTransparent( false );
			dlgWin_.SetEnterType( DialogWindow.EnterType.Upward );
		}

		/// <summary>
		/// スキル説明ダイアログ開始
		/// </summary>
		/// <param name="skillID">スキルID</param>
		/// <param name="restTurnNum">スキル発動までの残りターン数 (ターン毎チャージ)</param>
		private void StartSkillManualDialog( string skillID, int restTurnNum )
		{
			dlgWin_.SetFullWidth( false );

			// A positive restTurnNum selects the not-ready text and passes the count. Zero or a
			// negative value selects the ready text with 0. Example: 2 shows the not-ready text
			// with 2, and -1 shows the ready text.
			if( restTurnNum > 0 )
			{
				dlgWin_.StartDialog(
					DialogWindow.DlgType.SkillManual,
					"MES_Battle_SkillWin_Turn_NotReady",
					skillID,
					restTurnNum );
			}
			else
			{
				dlgWin_.StartDialog(
					DialogWindow.DlgType.SkillManual,
					"MES_Battle_SkillWin_Turn_Ready",
					skillID,
					0 );
			}

			dlgWin_.SetPos( Vector3.zero );
			// The dialog is scaled by GameConst.scaleByScreenInch on x and y only, keeping z at 1.
			// Unlike the confirm dialogs, it is transparent and not forefront.
			dlgWin_.SetScale( new Vector3(
					GameConst.scaleByScreenInch,
					GameConst.scaleByScreenInch,
					1.0f ) );

			dlgWin_.SetTailAlign( DialogWindow.TailAlign.Center );
			dlgWin_.SetTailDisp( false );

			dlgWin_.SetForefront( false );
			dlgWin_.SetTransparent( true );
			dlgWin_.SetEnterType( DialogWindow.EnterType.None );
		}

		/// <summary>
		/// 継続確認ダイアログ開始
		/// </summary>
		private void StartContinueConfirmDialog()
		{
			// Preset slot 0 is filled with the fee before StartDialog is called. Step 41 later
			// compares gold against the value GetContinueFee returns at that time.
			int fee = DungeonMng.GetInstance().GetContinueFee();
			dlgWin_.SetPresetText( 0, fee.ToString() );

			DialogWindow.DlgType type = DialogWindow.DlgType.YesNo;
			string text = "MES_Battle_Confirm_Continue";
			dlgWin_.SetFullWidth( true );

			dlgWin_.StartDialog(
				type,
				text,
				null );

			dlgWin_.SetPos( new Vector3( 0, -400, 0 ) );
			dlgWin_.SetScale( Vector3.one );

			dlgWin_.SetTailAlign( DialogWindow.TailAlign.Bottom );
			dlgWin_.SetTailDisp( false );

			dlgWin_.SetForefront( true );
			dlgWin_.SetTransparent( false );
			dlgWin_.SetEnterType( DialogWindow.EnterType.Upward );
		}

		/// <summary>
		/// 中断再確認ダイアログ開始
		/// </summary>
		private void StartNotContinueReconfirmDialog()
		{
			DialogWindow.DlgType type = DialogWindow.DlgType.YesNo;
			string text = "MES_Battle_Reconfirm_NotContinue";
			dlgWin_.SetFullWidth( true );

			dlgWin_.StartDialog(
				type,
				text,
				null );

			dlgWin_.SetPos( new Vector3( 0, -400, 0 ) );
			dlgWin_.SetScale( Vector3.one );

			dlgWin_.SetTailAlign( DialogWindow.TailAlign.Bottom );
			dlgWin_.SetTailDisp( false );

			dlgWin_.SetForefront( true );
			dlgWin_.SetTransparent( false );
			dlgWin_.SetEnterType( DialogWindow.EnterType.Upward );
		}

		/// <summary>
		/// 拡張数確認ダイアログ開始
		/// </summary>
		private void StartAddSlotConfirmDialog()
		{
			int num  = InventoryData.Inventory.GetUsedSlotNum();
			int size = InventoryData.Inventory.SlotNum;
			// Preset 0 is the number of slots over the limit. Example: 23 used of 20 shows "3".
			// parser_ fills the body text with 5 and STEP_FLEE and passes it with the button label
			// as the Yes/No parameter.
			dlgWin_.SetPresetText( 0, ( num - size ).ToString() );
			parser_.SetPresetText( 0, 5.ToString() );
			parser_.SetPresetText( 1, STEP_FLEE.ToString() );
			string text = parser_.ParseText( TextMng.GetTextObj( "MES_Inventory_Item_AddSlot" ).GetDispText( 0 ) );
			string buttonText = TextMng.GetTextObj( "MES_Inventory_Item_ToGoodsShop" ).GetDispText( 0 );
			DialogYesNoParam yesNoParam = new DialogYesNoParam( text, buttonText );
			// The Yes button uses the Important style and the No button the Affirmative style.
			// Step 11 treats only Decide as the request to add slots.
			yesNoParam.yesButtonType = GameConst.CommonButtonType.Important;
			yesNoParam.noButtonType  = GameConst.CommonButtonType.Affirmative;

			DialogWindow.DlgType type = DialogWindow.DlgType.YesNo;
			string textTag            = "MES_Battle_Confirm_AddSlot";
			dlgWin_.SetFullWidth( true );

			dlgWin_.StartDialog(
				type,
				textTag,
				yesNoParam );

			dlgWin_.SetPos( new Vector3( 0, -400, 0 ) );
			dlgWin_.SetScale( Vector3.one );

			dlgWin_.SetTailAlign( DialogWindow.TailAlign.Bottom );
			dlgWin_.SetTailDisp( false );

			dlgWin_.SetForefront( true );
			dlgWin_.SetTransparent( false );
			dlgWin_.SetEnterType( DialogWindow.EnterType.Upward );
		}

		/// <summary>
		/// 拡張完了通知ダイアログ開始
		/// </summary>
		private void StartAddSlotNotifyDialog()
		{
			// Shows the SlotNum value at the time of the call, so it shows the new size only if
			// the add-slot callback has already updated it.
			dlgWin_.SetPresetText( 0, InventoryData.Inventory.SlotNum.ToString() );

			DialogWindow.DlgType type = DialogWindow.DlgType.OK;
			string text               = "MES_Inventory_Notify_AddSlot";
			dlgWin_.SetFullWidth( true );

			dlgWin_.StartDialog(
				type,
				text,
				null );

			dlgWin_.SetPos( new Vector3( 0, -400, 0 ) );
			dlgWin_.SetScale( Vector3.one );

			dlgWin_.SetTailAlign( DialogWindow.TailAlign.Bottom );
			dlgWin_.SetTailDisp( false );

			dlgWin_.SetForefront( true );
			dlgWin_.SetTransparent( false );
			dlgWin_.SetEnterType( DialogWindow.EnterType.Upward );
		}

		/// <summary>
		/// デバッグ用仲間プレイヤーセットアップ
		/// </summary>
		private void SetupDebugPartyPlayer()
		{
			// Clears the party and adds four test players. Indexes 0 to 2 and the final else fix
			// their IDs and jobs, and each player gets the initial equipment for its job.
			PlayerMng.GetInstance().PartyPlayers.DeletePlayerAll();

			int debugMemberNum = 4;
			for( int i = 0; i < debugMemberNum; i ++ )
			{
				PlayerData player = new PlayerData();
				solritor.Debug.Assert( player != null );

				if( i == 0 )
				{
					player.PlayerID = "battle_player_test_00";
					player.Name     = "せんし";
					player.Job      = PlayerJob.Warrior;
				}
				else
				if( i == 1 )
				{
					player.PlayerID = "battle_player_test_01";
					player.Name     = "まほうつかい";
					player.Job      = PlayerJob.Mage;
				}
				else
				if( i == 2 )
				{
					player.PlayerID = "battle_player_test_02";
					player.Name     = "そうりょ";
					player.Job      = PlayerJob.Priest;
				}
				else
				{
					player.PlayerID = "battle_player_test_03";
					player.Name     = "とうぞく";
					player.Job      = PlayerJob.Thief;
				}

				PlayerDataHelper.SetupInitialEquipmentByJob( player );

				PlayerMng.GetInstance().PartyPlayers.AddPlayer( player );
			}
		}

		/// <summary>
		/// ロジック初期化
		/// </summary>
		private void InitLogic()
		{
			// Resets the result, the end, auto and log-skip flags and skill selection, then sets
			// the phase to Start. The continue callback calls this to restart the battle.
			SetBattleResult( BattleResult.None );

			SetBattleEnd( false );
			SetAutoBattle( false );
			SetLogSkip( false );

			SetSkillSelecting( false );
			SetSkillSelectingCharacterIndex( 0 );

			ChangePhase( BattleMng.Phase.Start );

			// Init is called before Clear.
			actionInfo_.Init();
			actionInfo_.Clear();
		}

		/// <summary>
		/// ロジック終了
		/// </summary>
		private void TermLogic()
		{
			actionInfo_.Term();
		}

		/// <summary>
		/// ロジック処理
		/// </summary>
		private void ProcLogic()
		{
			BattleMng.Phase phase = GetPhase();

			switch( phase )
			{
			case Pelrania.BattleMng.Phase.Start:
				ProcStartPhase();
				break;

			case Pelrania.BattleMng.Phase.Select:
				ProcSelectPhase();
				break;

			case Pelrania.BattleMng.Phase.Action:
				ProcActionPhase();
				break;

			case Pelrania.BattleMng.Phase.End:
				ProcEndPhase();
				break;
			}

			// phaseCount_ counts in sixtieths of a second whatever the frame rate. Example: at 30
			// fps, deltaTime is about 0.033, so each call adds about 2. It is increased after the
			// phase handler, so the handler sees the value from before this frame.
			phaseCount_ += 60.0f * Time.deltaTime;
		}

		/// <summary>
		/// バトル結果をセット
		/// </summary>
		/// <param name="battleResult">バトル結果</param>
		private void SetBattleResult( BattleResult battleResult )
		{
			battleResult_ = battleResult;
		}

		/// <summary>
		/// バトル結果を取得
		/// </summary>
		/// <returns>バトル結果</returns>
		public BattleResult GetBattleResult()
		{
			return battleResult_;
		}

		/// <summary>
		/// バトルが終了したことをセット
		/// </summary>
		/// <param name="isBattleEnd">バトルが終了したか</param>
		private void SetBattleEnd( bool isBattleEnd )
		{
			isBattleEnd_ = isBattleEnd;
		}

		/// <summary>
		/// バトルが終了したか
		/// </summary>
		/// <returns>バトルが終了したらtrue</returns>
		public bool IsBattleEnd()
		{
			// isForbidBattleEnd_ holds back the end only here. Example: with isBattleEnd_ true and
			// the forbid flag set, this returns false while the isBattleEnd property returns true.
			return isBattleEnd_ && ! isForbidBattleEnd_;
		}

		/// <summary>
		/// バトルが終了したか
		/// </summary>
		/// <returns>バトルが終了したらtrue</returns>
		public bool isBattleEnd
		{
			get
			{
				// Returns the raw flag and ignores ForbidBattleEnd.
				return isBattleEnd_;
			}
		}

		/// <summary>
		/// バトル終了を抑止
		/// </summary>
		/// <param name="isForbidBattleEnd">バトル終了を抑止したか</param>
		public void ForbidBattleEnd( bool isForbidBattleEnd )
		{
			isForbidBattleEnd_ = isForbidBattleEnd;
		}

		/// <summary>
		/// オートバトルがセットされていることをセットする
		/// </summary>
		/// <param name="isAutoBattle">オートバトルか</param>
		private void SetAutoBattle( bool isAutoBattle )
		{
			isAutoBattle_ = isAutoBattle;
		}

		/// <summary>
		/// オートバトルか
		/// </summary>
		/// <returns>オートバトルならtrue</returns>
		private bool IsAutoBattle()
		{
			return isAutoBattle_;
		}

		/// <summary>
		/// ログをスキップしていることをセットする
		/// </summary>
		/// <param name="isLogSkip">ログをスキップしているか</param>
		private void SetLogSkip( bool isLogSkip )
		{
			isLogSkip_ = isLogSkip;
		}

		/// <summary>
		/// ログをスキップしているか
		/// </summary>
		/// <returns>スキップしていたらtrue</returns>
		private bool IsLogSkip()
		{
			return isLogSkip_;
		}

		/// <summary>
		/// ダンジョンの進行状況の保存（セットアップのみ）
		/// </summary>
		/// <param name="isClearParty">パーティはクリアするのか</param>
		/// <param name="isClearEnemy">エネミーはクリアするのか</param>
		public void SetupDungeonProgress( bool isClearParty = false, bool isClearEnemy = false )
		{
			// ダンジョン情報
			GameSave.SetDungeonProgress( "dungeon", DungeonMng.GetInstance().GetDungeonData() );

			// プレイヤー
			if( isClearParty )
			{
				ClearDungeonProgressPartyStatus();
			}
			else
			{
				// Party progress is keyed by PlayerID; Dictionary.Add throws an ArgumentException
				// if two avatars share an ID. Restore matches entries by the same key.
				Dictionary<string, System.Collections.IDictionary> partyProgressList = new Dictionary<string, System.Collections.IDictionary>();
				for( int i = 0; i < avatarNum_; i ++ )
				{
					PlayerData player = avatarInfoes_[ i ].actor as PlayerData;
					partyProgressList.Add( player.PlayerID, player.GetProgressData() );
				}
				GameSave.SetDungeonProgress( "partyList", partyProgressList );
			}

			// エネミー
			if( isClearEnemy )
			{
				ClearDungeonProgressEnemyStatus();
			}
			else
			{
				// Enemy progress is stored in enemy index order, because
				// RestoreEnemyStatusFromDungeonProgress pairs entries with enemies by position.
				List<System.Collections.IDictionary> enemyProgressList = new List<System.Collections.IDictionary>();
				for( int i = 0; i < enemyNum_; i ++ )
				{
					EnemyData enemy = enemyInfoes_[ i ].actor as EnemyData;
					enemyProgressList.Add( enemy.GetProgressData() );
				}
				GameSave.SetDungeonProgress( "enemyList", enemyProgressList );
			}

			// ダンジョン情報
			GameSave.SetDungeonProgress( "acquisition",    BattleAcquisitionData.Acquisition.GetProgressData() );
			GameSave.SetDungeonProgress( "highestFloor",   DungeonMng.GetInstance().GetHighestFloor() );
			GameSave.SetDungeonProgress( "targetFloor",    DungeonMng.GetInstance().GetTargetFloor() );
			GameSave.SetDungeonProgress( "autoPilotFloor", DungeonMng.GetInstance().GetAutoPilotFloor() );
			GameSave.SetDungeonProgress( "spentStamina",   DungeonMng.GetInstance().GetSpentStamina() );
			GameSave.SetDungeonProgress( "battleIndex",    DungeonMng.GetInstance().GetCurrentBattleIndex() );
			GameSave.SetDungeonProgress( "turnIndex",      DungeonMng.GetInstance().GetCurrentTurnIndex() );
			GameSave.SetDungeonProgress( "auto",           DungeonMng.GetInstance().IsAuto() );
			GameSave.SetDungeonProgress( "finish",         DungeonMng.GetInstance().IsFinish() );
			GameSave.SetDungeonProgress( "win",            DungeonMng.GetInstance().IsWin() );
			GameSave.SetDungeonProgress( "timelineKey",    DungeonMng.GetInstance().GetTimelineKey() );
			GameSave.SetDungeonProgress( "records",        DungeonMng.GetInstance().Recorder.Records );
			GameSave.SetDungeonProgress( "localRecords",   DungeonMng.GetInstance().LocalRecorder.Records );
		}

		/// <summary>
		/// ダンジョンの進行状況の保存
		/// </summary>
		/// <param name="isClearParty">パーティはクリアするのか</param>
		/// <param name="isClearEnemy">エネミーはクリアするのか</param>
		public void SaveDungeonProgress( bool isClearParty = false, bool isClearEnemy = false, bool isSaveEvent = false )
		{
			// SaveDungeonProgress fills the whole progress set and then saves. With the default
			// arguments, the current party and enemy states are both written.
			SetupDungeonProgress( isClearParty, isClearEnemy );

			// セーブ
			GameSave.Save( isSaveEvent );
		}

		/// <summary>
		/// ダンジョンの進行状況を削除
		/// </summary>
		/// <param name="isSaveEvent">ゲーム情報をセーブするのと同時に、イベントもセーブするかどうか</param>
		public void DeleteDungeonProgress( bool isSaveEvent = false )
		{
			// Every progress key is removed, not only the status keys, before saving.
			GameSave.DungeonProgress.Clear();

			// セーブ
			GameSave.Save( isSaveEvent );
		}

		/// <summary>
		/// ダンジョンの進行状況のステータスをクリア
		/// </summary>
		public void ClearDungeonProgressStatus()
		{
			ClearDungeonProgressPartyStatus();
			ClearDungeonProgressEnemyStatus();
		}

		/// <summary>
		/// ダンジョンの進行状況のプレイヤーのステータスをクリア
		/// </summary>
		public void ClearDungeonProgressPartyStatus()
		{
			// プレイヤー
			Dictionary<string, System.Collections.IDictionary> partyProgressList = new Dictionary<string, System.Collections.IDictionary>();
			// The avatars' PlayerIDs are kept as keys with null values, so restore still finds
			// each key but passes null to ParseProgressData.
			for( int i = 0; i < avatarNum_; i ++ )
			{
				PlayerData player = avatarInfoes_[ i ].actor as PlayerData;
				partyProgressList.Add( player.PlayerID, null );
			}
			GameSave.SetDungeonProgress( "partyList", partyProgressList );
		}

		/// <summary>
		/// ダンジョンの進行状況のエネミーのステータスをクリア
		/// </summary>
		public void ClearDungeonProgressEnemyStatus()
		{
			// エネミー
			List<System.Collections.IDictionary> enemyProgressList = new List<System.Collections.IDictionary>();
			// An empty enemy list makes restore leave every enemy unchanged, because the bound i <
			// Count is never met.
			GameSave.SetDungeonProgress( "enemyList", enemyProgressList );
		}

		/// <summary>
		/// ダンジョンの進行状況のステータスを復元
		/// </summary>
		private void RestoreStatusFromDungeonProgress()
		{
			RestorePartyStatusFromDungeonProgress();
			RestoreEnemyStatusFromDungeonProgress();
		}

		/// <summary>
		/// ダンジョンの進行状況のプレイヤーのステータスを復元
		/// </summary>
		private void RestorePartyStatusFromDungeonProgress()
		{
			// プレイヤー
			System.Collections.IDictionary partyProgressList = GameSave.GetDungeonProgress( "partyList" ) as System.Collections.IDictionary;
			// If "partyList" is missing or is not a dictionary, nothing is restored; avatars whose
			// ID has no entry are skipped.
			if( partyProgressList != null )
			{
				for( int i = 0; i < avatarNum_; i ++ )
				{
					PlayerData player = avatarInfoes_[ i ].actor as PlayerData;
					if( partyProgressList.Contains( player.PlayerID ) )
					{
						player.ParseProgressData( partyProgressList[ player.PlayerID ] as System.Collections.IDictionary );
					}
				}
			}
		}

		/// <summary>
		/// ダンジョンの進行状況のエネミーのステータスを復元
		/// </summary>
		private void RestoreEnemyStatusFromDungeonProgress()
		{
			// エネミー
			System.Collections.IList enemyProgressList = GameSave.GetDungeonProgress( "enemyList" ) as System.Collections.IList;
			if( enemyProgressList != null )
			{
				for( int i = 0; i < enemyNum_; i ++ )
				{
					EnemyData enemy = enemyInfoes_[ i ].actor as EnemyData;
					// Only the first min(enemyNum_, Count) enemies are restored. Example: 3
					// enemies and 2 saved entries restore enemies 0 and 1 only.
					if( i < enemyProgressList.Count )
					{
						enemy.ParseProgressData( enemyProgressList[ i ] as System.Collections.IDictionary );
					}
				}
			}
		}

		/// <summary>
		/// ダンジョンの進行状況の獲得情報をクリア
		/// </summary>
		public void ClearDungeonProgressAcquisition()
		{
			// An empty dictionary replaces the acquisition entry, so the restore below still finds
			// a dictionary and passes it to ParseProgressData.
			System.Collections.IDictionary acquisitionData = new Dictionary<string, System.Object>();
			GameSave.SetDungeonProgress( "acquisition",    acquisitionData );
		}

		/// <summary>
		/// ダンジョンの進行状況の獲得情報を復元
		/// </summary>
		private void RestoreAcquisitionFromDungeonProgress()
		{
			// 獲得情報
			System.Collections.IDictionary acquisitionData = GameSave.GetDungeonProgress( "acquisition" ) as System.Collections.IDictionary;
			if( acquisitionData != null )
			{
				BattleAcquisitionData.Acquisition.ParseProgressData( acquisitionData );
			}
		}

		/// <summary>
		/// 残りターン数をセットアップ
		/// </summary>
		/// <param name="allyIndex">味方インデックス</param>
		/// <param name="equipSlot">装備スロット</param>
		/// <param name="skillIndexInEquip">装備スロット内でのスキルインデックス</param>
		/// <param name="restTurnNum">残りターン数</param>
		public void SetAllySkillCharge( int allyIndex, PlayerEquipSlot equipSlot, int skillIndexInEquip, int restTurnNum )
		{
			if( avatarInfoes_ != null && ( allyIndex >= 0 && allyIndex < avatarNum_ ) )
			{
				// Each equip slot has four skill positions, so the flat index is 4 times the
				// slot's enum value plus the position. Example: enum value 2 and position 1 gives
				// 9. An out-of-range ally index or a missing avatar array is silently ignored.
				int skillIndex = 4 * ( int )equipSlot + skillIndexInEquip;
				avatarInfoes_[ allyIndex ].actor.GetActionStatus().SetActionCharge( skillIndex, restTurnNum );
			}
		}

		/// <summary>
		/// 残りターン数をセットアップ
		/// </summary>
		/// <param name="enemyIndex">エネミーインデックス</param>
		/// <param name="skillIndex">スキルインデックス</param>
		/// <param name="restTurnNum">残りターン数</param>
		public void SetEnemySkillCharge( int enemyIndex, int skillIndex, int restTurnNum )
		{
			if( enemyInfoes_ != null && ( enemyIndex >= 0 && enemyIndex < enemyNum_ ) )
			{
				// Same bounds check as the ally version, but skillIndex is used directly with no
				// slot mapping.
				enemyInfoes_[ enemyIndex ].actor.GetActionStatus().SetActionCharge( skillIndex, restTurnNum );
			}
		}

		/// <summary>
		/// 残りターン数を取得
		/// </summary>
		/// <param name="enemyIndex">エネミーインデックス</param>
		/// <param name="skillIndex">スキルインデックス</param>
		/// <returns>残りターン数</returns>
		public int GetEnemySkillCharge( int enemyIndex, int skillIndex )
		{
			if( enemyInfoes_ != null && ( enemyIndex >= 0 && enemyIndex < enemyNum_ ) )
			{
				// Returns the remaining turns for a valid enemy. For a missing enemy it returns
				// -1, which callers can tell apart from 0 remaining turns.
				return enemyInfoes_[ enemyIndex ].actor.GetActionStatus().ActionInfos[ skillIndex ].RestTurnNum;
			}

			return -1;
		}
	}
}
