using UnityEngine;

using solritor;

namespace Pelrania {
	/// <summary>
	/// Invisible tap area attached to a character (avatar, attendant or enemy). It is an empty
	/// button parented to the character's sprite root, so it follows the character's position,
	/// scale and flip; position and size are in the character's local units.
	/// </summary>
	public class AvatarAtari {
		// パーツ
		private UIEmptyButtonCtrl winCtrl_;

		private bool isDisp_;
		private bool isOperate_;

		private Vector3 pos_;
		private Vector3 dispOfs_;
		private Vector2 size_;

		// Every area gets its own control name, since the control is looked up by name.
		private static int totalIndex_ = 0;

		// ライフタイム制御
		// The share argument is kept for the sibling form of the model classes; an empty button
		// has no material to share.
		public AvatarAtari(solritor.Sprite parent, AvatarAtari shareAtari, int layer = 0) {
			Init((parent != null) ? parent.FindGameObject("root") : null, layer);
		}

		public AvatarAtari(GameObject parent, AvatarAtari shareAtari, int layer = 0) {
			Init(parent, layer);
		}

		public void PreDestroy() {
			Term();
		}

		// 更新処理
		public void Update() {
			var winCtrl = winCtrl_;
			if (winCtrl == null) {
				return;
			}

			winCtrl.SetEnable(true);
			winCtrl.SetDisp(isDisp_);
			winCtrl.SetInput(isOperate_);
			winCtrl.SetPos(pos_ + dispOfs_);
			winCtrl.SetSize(size_);
		}

		// 表示設定
		public void SetDisp(bool isDisp) {
			SetDisp(isDisp, false);
		}

		public void SetDisp(bool isDisp, bool isImmediately) {
			isDisp_ = isDisp;

			if (winCtrl_ != null) {
				winCtrl_.SetDisp(isDisp, isImmediately);
			}
		}

		// 設定
		public void SetOperate(bool isOperate) {
			isOperate_ = isOperate;
		}

		public void SetPos(Vector3 pos) {
			pos_ = pos;
		}

		public void SetSize(Vector2 size) {
			size_ = size;
		}

		// Added to the position each frame; the models pass their scale-corrected offsets here.
		public void SetDispOffset(Vector3 dispOfs) {
			dispOfs_ = dispOfs;
		}

		// 取得
		public void ResetButton() {
			if (winCtrl_ != null) {
				winCtrl_.Reset();
			}
		}

		public bool IsButtonDecide() {
			if (winCtrl_ != null) {
				return winCtrl_.IsDecide();
			}

			return false;
		}

		// 初期化・開放処理
		private void Init(GameObject parent, int layer) {
			isDisp_ = true;
			isOperate_ = false;
			pos_ = Vector3.zero;
			dispOfs_ = Vector3.zero;
			size_ = Vector2.zero;

			string name = "WinAvAt_" + (totalIndex_++);
			UIMng.GetInstance().AddEmptyButton(new UIEmptyButtonBuildInfo(name, Vector3.zero, Vector2.zero));
			winCtrl_ = (UIEmptyButtonCtrl)UIMng.GetInstance().SearchControlByName(name);
			if (winCtrl_ != null) {
				winCtrl_.SetParentGameObject(parent);
				winCtrl_.SetLayer(layer);
			}
		}

		private void Term() {
			if (winCtrl_ != null) {
				winCtrl_.SetParentGameObject(null);
				UIMng.GetInstance().DeleteControl(winCtrl_);
				winCtrl_ = null;
			}
		}
	}
}
