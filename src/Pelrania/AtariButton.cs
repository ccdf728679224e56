/*
 * Wraps an empty UI button registered with UIMng under a per-index name and keeps its own copy of
 * position, size, visibility and input state. Most setters only store a value, and Update pushes
 * everything to the control; SetDisp and SetInputPriority also reach the control at once. The spot
 * type and spot name label the control's GameObject.
 */
using UnityEngine;

using solritor;

namespace Pelrania {
	public class AtariButton {
		// パーツ
		private UIEmptyButtonCtrl winCtrl_;

		private bool isDisp_;
		private bool isOperate_;

		private int index_;
		private string winModifiedName_;
		private Vector3 pos_;
		private Vector2 size_;

		private SpotType spotType_;
		private string spotName_;

		// ライフタイム制御
		public AtariButton(int index, AtariButton shareAtari, int layer = 0) {
			Init(index, shareAtari, layer);
		}
		
		public void PreDestroy() {
			Term();
		}

		// リソース
		const string WIN_NAME = "WinAtBt";
		/// <summary>
		/// Template for the control; Init clones it before renaming, so the static entry keeps its
		/// base name.
		/// </summary>
		static private UIEmptyButtonBuildInfo[] g_winInfoList = new UIEmptyButtonBuildInfo[]{
			new UIEmptyButtonBuildInfo(WIN_NAME, Vector3.zero, Vector2.zero),
		};

		// 更新処理
		public void Update() {
			// 表示更新
			SetupWindowDisp();
		}

		// 表示設定
		public void SetDisp(bool isDisp) {
			SetDisp(isDisp, false);
		}

		public void SetDisp(bool isDisp, bool isImmediately) {
			isDisp_ = isDisp;

			if(winCtrl_ != null) {
				winCtrl_.SetDisp(isDisp, isImmediately);
			}
		}

		// 入力可能状態を設定
		public void SetInputPriority(int inputPrio) {
			if( winCtrl_ != null) {
				winCtrl_.SetInputPriority(inputPrio);
			}
		}

		// 設定
		public void SetOperate(bool isOperate) {
			isOperate_ = isOperate;
		}

		public void SetPos(Vector3 pos) {
			pos_ = pos;
		}

		public Vector3 GetPos() {
			return pos_;
		}

		public void SetSize(Vector2 size) {
			size_ = size;
		}

		public Vector2 GetSize() {
			return size_;
		}

		public void SetSpotType(SpotType spotType) {
			spotType_ = spotType;
		}

		public SpotType GetSpotType() {
			return spotType_;
		}

		/// <summary>
		/// With no name, the GameObject is named after the spot type, so SetSpotType must come
		/// first for that fallback to use the right type.
		/// </summary>
		public void SetSpotName(string spotName) {
			spotName_ = spotName;
			if(winCtrl_ != null && winCtrl_.GetGameObject() != null) {
				if(string.IsNullOrEmpty(spotName)) {
					winCtrl_.GetGameObject().name = "Spot_" + spotType_.ToString();
				} else {
					winCtrl_.GetGameObject().name = "Spot_" + spotName;
				}
			}
		}

		public string GetSpotName() {
			return spotName_;
		}

		// 取得
		public void ResetButton() {
			if(winCtrl_ != null) {
				winCtrl_.Reset();
			}
		}

		public bool IsButtonOperating() {
			if(winCtrl_ != null) {
				return winCtrl_.IsOperating();
			}

			return false;
		}

		public bool IsButtonDecide() {
			if(winCtrl_ != null) {
				return winCtrl_.IsDecide();
			}

			return false;
		}

		// 初期化・開放処理
		private void Init(int index, AtariButton shareAtari, int layer) {
			isDisp_ = false;
			isOperate_ = false;

			index_ = index;
			winModifiedName_ = g_winInfoList[0].name_ + "_" + index_;
			pos_ = Vector3.zero;
			size_ = Vector2.zero;

			spotType_ = SpotType.None;
			spotName_ = null;

			// 作成
			UIEmptyButtonBuildInfo winInfo = g_winInfoList[0].Clone(); {
				winInfo.name_ = winModifiedName_;
			}
			UIMng.GetInstance().AddEmptyButton(winInfo);
			// If the lookup fails, winCtrl_ stays null, and every method that forwards to the
			// control then does nothing.
			winCtrl_ = (UIEmptyButtonCtrl)UIMng.GetInstance().SearchControlByName(winModifiedName_);
			if(winCtrl_ != null) {
				winCtrl_.SetLayer(layer);
			}
		}
		
		private void Term() {
			if(winCtrl_ != null) {
				UIMng.GetInstance().DeleteControl(winCtrl_);
				winCtrl_ = null;
			}
		}

		private void SetupWindowDisp() {
			var winCtrl = winCtrl_;
			if(winCtrl == null) {
				return;
			}

			// Reapplied on each Update, so values stored by SetOperate, SetPos and SetSize take
			// effect here.
			winCtrl.SetEnable(true);
			winCtrl.SetDisp(isDisp_);
			winCtrl.SetInput(isOperate_);
			winCtrl.SetPos(pos_);
			winCtrl.SetSize(size_);
		}
	}
}
