/*
 * Keeps one shared manager that owns the UI controls in a single list, builds them from build
 * infos, finds them by name hash and removes them. Create must run before any control is added,
 * and Destroy calls PreDestroy on each control before dropping the list. Each Update first
 * re-sorts the list if SetTraverse was called since the last sort. It then sends input either to
 * the one focused control or to every usable control, and finally calls Update on every enabled
 * control. Focus lives in one field that SetFocusControl changes, telling the old control and then
 * the new one.
 */
using System;
using System.Collections.Generic;
using solritor;

namespace Pelrania
{
	public class UIMng
	{
		//! インスタンス
		private static UIMng				instance_ = null;		//!< インスタンス

		//! コントロールリスト
		private List<UICtrl>				ctrlList_ = null;		//! コントロールリスト
		/// <summary>
		/// Null when no control has focus; while it is set, only this control receives UpdateInput.
		/// </summary>
		private UICtrl						focusCtrl_ = null;		//!< フォーカス中のコントロール
		/// <summary>
		/// Set by SetTraverse and cleared once the next Update has re-sorted the list.
		/// </summary>
		private bool						isTraverse_ = false;	//!< トラバースしたフラグ

		//! コンストラクタ
		public UIMng()
		{
		}
	
		//! インスタンス生成
		public static UIMng Create()
		{
			// A second Create logs an error and hands back the existing manager instead of
			// replacing it, so controls already added survive.
			if(instance_ != null)
			{
				solritor.Debug.Error( "シングルトンオブジェクトUIMngを多重生成" );
				return instance_;
			}

			instance_ = new UIMng();

			// Init must run before the instance is returned because every other member method
			// reads ctrlList_.
			instance_.Init();

			return instance_;
		}

		//! インスタンス破棄
		public static void Destroy()
		{
			if(instance_ == null)
			{
				return;
			}

			// Term destroys all controls before the static is cleared, so a later Create starts
			// from an empty list.
			instance_.Term();

			instance_ = null;
		}

		//! インスタンス取得
		public static UIMng GetInstance()
		{
			return instance_;
		}

		//! 初期化
		private void Init()
		{
			ctrlList_ = new List<UICtrl>();
			solritor.Debug.Assert( ctrlList_ != null );

			focusCtrl_ = null;
		}
	
		//! 終了
		private void Term()
		{
			// 制御削除
			DeleteControlAll();

			// リスト破棄
			ctrlList_ = null;
		}
	
		//! 更新
		public void Update()
		{
			// トラバースしたなら整列
			if(isTraverse_ == true)
			{
				// Sorts ascending by input priority, then by index. For example, priorities 2 and
				// 5 give -3, so the priority 2 control comes first and gets UpdateInput earlier in
				// the loop below. Equal priority and index return 0, and List.Sort does not keep
				// the earlier order of such ties.
				ctrlList_.Sort( delegate( UICtrl ui1, UICtrl ui2 )
				{
					// 入力プライオリティ
					int priority_diff = ui1.GetInputPriority() - ui2.GetInputPriority();
					if(priority_diff != 0 )
					{
						return priority_diff;
					}

					// インデックス
					int index_diff = ui1.GetIndex() - ui2.GetIndex();
					if(index_diff != 0 )
					{
						return index_diff;
					}

					return 0;
				} );
				isTraverse_ = false;
			}

			// 入力更新
			UICtrl focus_ctrl = GetFocusControl();
			// With focus set, only the focused control gets input this frame. If that control is
			// disabled, hidden or has input off, focus is cleared and no control gets input until
			// the next Update.
			if(focus_ctrl != null)
			{
				if(focus_ctrl.IsEnable() == true &&
				   focus_ctrl.IsDisp() == true &&
				   focus_ctrl.IsInput() == true )
				{
					// フォーカス入力があるなら入力更新
					focus_ctrl.UpdateInput();
				}
				else
				{
					// なければリセット
					ResetFocusControl();
				}
			}
			else
			{
				// 入力アップデート
				for(int i=0 ; i<ctrlList_.Count ; i++)
				{
					// Without focus, every control that is enabled, shown and accepting input gets
					// UpdateInput, in list order.
					if(ctrlList_[i] == null )
					{
						continue;
					}

					// イネーブルで表示
					if(ctrlList_[i].IsEnable() == true &&
					   ctrlList_[i].IsDisp() == true &&
					   ctrlList_[i].IsInput() == true )
					{
						ctrlList_[i].UpdateInput();
					}
				}
			}
				
			// 制御アップデート
			for(int i=0 ; i<ctrlList_.Count ; i++)
			{
				// This pass runs for every enabled control, hidden ones included, and always after
				// the input pass in the same call.
				if(ctrlList_[i] == null )
				{
					continue;
				}

				// イネーブルなら更新
				if(ctrlList_[i].IsEnable() == true )
				{
					ctrlList_[i].Update();
				}
			}
		}
	
		//! コントロールリスト取得
		public List<UICtrl> GetControlList()
		{
			// Returns the live list, not a copy; adding to it directly bypasses the duplicate-name
			// check in the Add methods.
			return ctrlList_;
		}

		//! リセット
		public void Reset()
		{
			for(int i=0 ; i<ctrlList_.Count ; i++)
			{
				if(ctrlList_[i] == null )
				{
					continue;
				}

				// リセット
				ctrlList_[i].Reset();
			}
		}

		//! 全制御削除
		public void DeleteControlAll()
		{
			// Removes from the front one entry at a time, calling PreDestroy on each non-null
			// control before its slot is dropped; null slots are just removed.
			while(ctrlList_.Count > 0)
			{
				if(ctrlList_[0] != null )
				{
					ctrlList_[0].PreDestroy();
					ctrlList_[0] = null;
				}

				ctrlList_.RemoveAt(0);
			}

			solritor.Debug.Assert( ctrlList_.Count <= 0 );
		}

		//! 制御削除
		public void DeleteControl(UICtrl ctrl)
		{
			// リストから該当コントロールを破棄して削除
			int erase_index = -1;
			// Matches by reference and removes only the first match, after calling its PreDestroy.
			// A null ctrl, or one not in the list, changes nothing, since null slots are skipped.
			for(int i=0 ; i<ctrlList_.Count ; i++)
			{
				if(ctrlList_[i] == null )
				{
					continue;
				}
	
				if(ctrlList_[i] == ctrl)
				{
					ctrlList_[i].PreDestroy();
					ctrlList_[i] = null;
					erase_index = i;
					break;
				}
			}
			if(erase_index >= 0 )
			{
				ctrlList_.RemoveAt(erase_index);
			}
		}

		//! 制御追加(スプライト)
		public void AddSprite(UISpriteBuildInfo info)
		{
			// Adding is a no-op when any control of any type already has the same name hash, so
			// the first info with a given name wins.
			UICtrl ctrl = SearchControlByName(info.name_);
			if(ctrl != null )
			{
				return;
			}

			UISpriteCtrl sprite_ctrl = new UISpriteCtrl(info);
			ctrlList_.Add(sprite_ctrl);
		}

		//! 制御追加(スプライト一括)
		public void AddSpriteList(UISpriteBuildInfo[] infoList)
		{
			// Infos are added in array order, so within one batch a repeated name keeps its first
			// entry.
			for(int i=0 ; i<infoList.Length ; i++)
			{
				AddSprite(infoList[i]);
			}
		}

		//! 制御削除(スプライト)
		public void DeleteSprite(UISpriteBuildInfo info)
		{
			// Deletion goes by the info's name, not the info object, so any info carrying the same
			// name removes the control.
			UISpriteCtrl sprite_ctrl = (UISpriteCtrl)SearchControlByName(info.name_);
			if(sprite_ctrl != null )
			{
				DeleteControl(sprite_ctrl);
			}
		}
	
		//! 制御削除(スプライト一括)
		public void DeleteSpriteList(UISpriteBuildInfo[] infoList)
		{
			for(int i=0 ; i<infoList.Length ; i++)
			{
				DeleteSprite(infoList[i]);
			}
		}

		//! 制御追加(オブジェクトボタン)
		public void AddObjButton(UIObjButtonBuildInfo info)
		{
			UICtrl ctrl = SearchControlByName(info.name_);
			if(ctrl != null )
			{
				return;
			}

			UIObjButtonCtrl sprite_ctrl = new UIObjButtonCtrl(info);
			ctrlList_.Add(sprite_ctrl);
		}
	
		//! 制御追加(オブジェクトボタン一括)
		public void AddObjButtonList(UIObjButtonBuildInfo[] infoList)
		{
			for(int i=0 ; i<infoList.Length ; i++)
			{
				AddObjButton(infoList[i]);
			}
		}

		//! 制御削除(オブジェクトボタン)
		public void DeleteObjButton(UIObjButtonBuildInfo info)
		{
			UIObjButtonCtrl sprite_ctrl = (UIObjButtonCtrl)SearchControlByName(info.name_);
			if(sprite_ctrl != null )
			{
				DeleteControl(sprite_ctrl);
			}
		}
	
		//! 制御削除(オブジェクトボタン一括)
		public void DeleteObjButtonList(UIObjButtonBuildInfo[] infoList)
		{
			for(int i=0 ; i<infoList.Length ; i++)
			{
				DeleteObjButton(infoList[i]);
			}
		}

		//! 制御追加(ボタン)
		public void AddSpriteButton(UISpriteButtonBuildInfo info)
		{
			UICtrl ctrl = SearchControlByName(info.name_);
			if(ctrl != null )
			{
				return;
			}

			UISpriteButtonCtrl sprite_ctrl = new UISpriteButtonCtrl(info);
			ctrlList_.Add(sprite_ctrl);
		}

		//! 制御追加(ボタン一括)
		public void AddSpriteButtonList(UISpriteButtonBuildInfo[] infoList)
		{
			for(int i=0 ; i<infoList.Length ; i++)
			{
				AddSpriteButton(infoList[i]);
			}
		}

		//! 制御削除(ボタン)
		public void DeleteSpriteButton(UISpriteButtonBuildInfo info)
		{
			UISpriteButtonCtrl sprite_ctrl = (UISpriteButtonCtrl)SearchControlByName(info.name_);
			if(sprite_ctrl != null )
			{
				DeleteControl(sprite_ctrl);
			}
		}
	
		//! 制御削除(ボタン一括)
		public void DeleteSpriteButtonList(UISpriteButtonBuildInfo[] infoList)
		{
			for(int i=0 ; i<infoList.Length ; i++)
			{
				DeleteSpriteButton(infoList[i]);
			}
		}

		//! 制御追加(ウィンドウ)
		public void AddWindow(UIWindowBuildInfo info)
		{
			UICtrl ctrl = SearchControlByName(info.name_);
			if(ctrl != null )
			{
				return;
			}

			UIWindowCtrl window_ctrl = new UIWindowCtrl(info);
			ctrlList_.Add(window_ctrl);
		}
	
		//! 制御追加(ウィンドウ一括)
		public void AddWindowList(UIWindowBuildInfo[] infoList)
		{
			for(int i=0 ; i<infoList.Length ; i++)
			{
				AddWindow(infoList[i]);
			}
		}

		//! 制御削除(ウィンドウ)
		public void DeleteWindow(UIWindowBuildInfo info)
		{
			UIWindowCtrl window_ctrl = (UIWindowCtrl)SearchControlByName(info.name_);
			if(window_ctrl != null )
			{
				DeleteControl(window_ctrl);
			}
		}
	
		//! 制御削除(ウィンドウ一括)
		public void DeleteWindowList(UIWindowBuildInfo[] infoList)
		{
			for(int i=0 ; i<infoList.Length ; i++)
			{
				DeleteWindow(infoList[i]);
			}
		}

		//! 制御追加(ウィンドウボタン)
		public void AddWindowButton(UIWindowButtonBuildInfo info)
		{
			UICtrl ctrl = SearchControlByName(info.name_);
			if(ctrl != null )
			{
				return;
			}

			UIWindowButtonCtrl window_button_ctrl = new UIWindowButtonCtrl(info);
			ctrlList_.Add(window_button_ctrl);
		}

		//! 制御追加(ウィンドウボタン一括)
		public void AddWindowButtonList(IEnumerable<UIWindowButtonBuildInfo> infoList)
		{
			foreach( UIWindowButtonBuildInfo info in infoList )
			{
				AddWindowButton(info);
			}
		}

		//! 制御削除(ウィンドウボタン)
		public void DeleteWindowButton(UIWindowButtonBuildInfo info)
		{
			UIWindowButtonCtrl window_button_ctrl = (UIWindowButtonCtrl)SearchControlByName(info.name_);
			if(window_button_ctrl != null )
			{
				DeleteControl(window_button_ctrl);
			}
		}
	
		//! 制御削除(ウィンドウボタン一括)
		public void DeleteWindowButtonList(IEnumerable<UIWindowButtonBuildInfo> infoList)
		{
			foreach( UIWindowButtonBuildInfo info in infoList )
			{
				DeleteWindowButton(info);
			}
		}

		//! 制御追加(空ボタン)
		public void AddEmptyButton(UIEmptyButtonBuildInfo info)
		{
			UICtrl ctrl = SearchControlByName(info.name_);
			if(ctrl != null )
			{
				return;
			}

			UIEmptyButtonCtrl empty_button_ctrl = new UIEmptyButtonCtrl(info);
			ctrlList_.Add(empty_button_ctrl);
		}
	
		//! 制御追加(空ボタン一括)
		public void AddEmptyButtonList(UIEmptyButtonBuildInfo[] infoList)
		{
			for(int i=0 ; i<infoList.Length ; i++)
			{
				AddEmptyButton(infoList[i]);
			}
		}

		//! 制御削除(空ボタン)
		public void DeleteEmptyButton(UIEmptyButtonBuildInfo info)
		{
			UIEmptyButtonCtrl empty_button_ctrl = (UIEmptyButtonCtrl)SearchControlByName(info.name_);
			if(empty_button_ctrl != null )
			{
				DeleteControl(empty_button_ctrl);
			}
		}
	
		//! 制御削除(空ボタン一括)
		public void DeleteEmptyButtonList(UIEmptyButtonBuildInfo[] infoList)
		{
			for(int i=0 ; i<infoList.Length ; i++)
			{
				DeleteEmptyButton(infoList[i]);
			}
		}
	
		//! 制御追加(メッセージ)
		public void AddMessage(UIMessageBuildInfo info)
		{
			// Only the message variants check info for null; a null info is ignored here.
			if(info == null || SearchControlByName(info.name_) != null)
			{
				return;
			}

			UIMessageCtrl message_ctrl = new UIMessageCtrl(info);
			ctrlList_.Add(message_ctrl);
		}
	
		//! 制御追加(メッセージ一括)
		public void AddMessageList(IEnumerable<UIMessageBuildInfo> infoList)
		{
			foreach( UIMessageBuildInfo info in infoList )
			{
				AddMessage(info);
			}
		}

		//! 制御削除(メッセージ)
		public void DeleteMessage(UIMessageBuildInfo info)
		{
			// A null info is skipped, so DeleteMessageList also tolerates null entries.
			if(info == null)	return;

			UIMessageCtrl message_ctrl = (UIMessageCtrl)SearchControlByName(info.name_);
			if(message_ctrl != null )
			{
				DeleteControl(message_ctrl);
			}
		}
	
		//! 制御削除(メッセージ一括)
		public void DeleteMessageList(IEnumerable<UIMessageBuildInfo> infoList)
		{
			foreach( UIMessageBuildInfo info in infoList )
			{
				DeleteMessage(info);
			}
		}
	
		//! 名前でコントロール検索
		public UICtrl SearchControlByName(string name)
		{
			// 名前はハッシュで比較
			uint hash = solritor.Util.GetStrHash(name);

			// Names are compared by the value from solritor.Util.GetStrHash, not as strings. The
			// first non-null control in list order with a matching hash is returned, or null if
			// none matches.
			for(int i=0 ; i<ctrlList_.Count ; i++)
			{
				if(ctrlList_[i] == null )
				{
					continue;
				}

				if(ctrlList_[i].GetNameHash() == hash )
				{
					return ctrlList_[i];
				}
			}

			return null;
		}
	
		//! フォーカス制御設定
		public void SetFocusControl(UICtrl ctrl)
		{
			// A non-null control must already be in the list; otherwise a warning is logged and
			// focus stays as it was. Null always passes and clears focus.
			if(ctrl != null )
			{
				if(GetControlIndex(ctrl) < 0 )
				{
					solritor.Debug.Warning( "UIMng: ctrl not found" );
					return;
				}
			}

			// Setting the current focus again does nothing, so no duplicate notifications are
			// sent.
			if(focusCtrl_ != ctrl)
			{
				UICtrl prev = focusCtrl_;

				// フォーカス用変数書き換え
				focusCtrl_ = ctrl;

				// 以前のフォーカスにOFF通知、新しいフォーカスにON通知
				if(prev != null )
				{
					// The field is updated before either notification, so both handlers already
					// see the new focus through GetFocusControl; the old control hears false
					// before the new one hears true.
					prev.OnFocusChanged(false);
				}
				if(focusCtrl_ != null )
				{
					focusCtrl_.OnFocusChanged(true);
				}
			}
		}
	
		//! フォーカス制御リセット
		public void ResetFocusControl()
		{
			SetFocusControl(null);
		}
	
		//! フォーカス制御取得
		public UICtrl GetFocusControl()
		{
			return focusCtrl_;
		}

		//! 制御検索(インデックス)
		private int GetControlIndex(UICtrl ctrl)
		{
			// Compares references, so null slots never match a non-null control; returns -1 when
			// the control is absent.
			for(int i=0 ; i<ctrlList_.Count ; i++ )
			{
				if(ctrlList_[i] == ctrl )
				{
					return i;
				}
			}

			return -1;
		}
	
		//! トラバース
		public void SetTraverse()
		{
			// Only marks the list; the sort happens at the start of the next Update.
			isTraverse_ = true;
		}
	}
}
