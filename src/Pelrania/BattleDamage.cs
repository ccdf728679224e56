/*
 * Shows a floating damage or heal number as a UI message. CreateDisp makes a uniquely named
 * message control; SetDispPos, SetDispSize and SetDamage give its anchor, height and value; and
 * StartMove begins a timed rise and fall. Update must be called each frame: it advances the Enter,
 * Ascend, Descend, Leave state machine through a UIMoveCtrl, then positions, scales and shows the
 * control. The message text restarts only when its value, heal flag or canvas size changes. The
 * control is visible only while the state is not None.
 */
using UnityEngine;

namespace Pelrania
{
	// ダメージ（またはHeal）メッセージを表示する
	public class BattleDamage : BattlePartsBase
	{
		private enum MoveState: int
		{
			None = 0,
			Enter,
			Ascend,
			Descend,
			Leave,
			Num
		}
		
		private static UnityEngine.Color g_msgDamageColor = new UnityEngine.Color(1.0f, 0.5f, 0.5f);
		private static UnityEngine.Color g_msgHealColor = new UnityEngine.Color(0.5f, 1.0f, 0.5f);
		private static UnityEngine.Color g_msgEdgeColor = UnityEngine.Color.black;
	
		// 表示メッセージの作成情報
		private static UIMessageBuildInfo[] g_msgInfoList = {
			new UIMessageBuildInfo("MsgBtDmg", Vector3.zero, UnityEngine.Vector2.one, null)
		};

		/// <summary>
		/// Static counter shared by all instances; each CreateDisp takes the next value, so control
		/// names differ between instances and between repeated calls.
		/// </summary>
		protected static int totalIndex_ = 0;
		
		private const float 	MSG_OFS_RATIO_Z = 0.2f;			// 引き算用Z値（レイヤー値計算用）
		private const float 	MSG_RES_SIZE_Y = 32.0f;			// メッセージリソースサイズY
		private const float 	MSG_MOVE_OFS_Y = 80.0f;			// メッセージ移動量Y
		private const float 	MSG_EFFECT_OFS_Y = 20.0f;		// メッセージ残影ちょっとだけ上に
		
		private const int 		MOVE_ENTER_TIME = 1;			// メッセージ出現時間
		private const int 		MOVE_ASCEND_TIME = 16;			// メッセージ移動時間
		private const int		MOVE_DESCEND_TIME = 16;			// メッセージ移動時間
		private const int		MOVE_EFFECT_TIME = 16;			// メッセージ残影時間
		private const int 		MOVE_LEAVE_TIME = 1;			// メッセージ消滅時間
		
		private UIMessageCtrl msgCtrl_;
		
		private Vector3 baseDispPos_;
		private Vector2 baseDispSize_;
		private int damage_;
		private bool isHeal_;
		
		private Vector2 msgCanvasSize_;
		private int msgDamage_;
		private bool msgIsHeal_;
		
		private UIMoveCtrl move_;
		private MoveState moveState_;
		private float moveCount_;
		private Vector3 moveOfs_;

		// コンストラクタ
		public BattleDamage()
		{
			Init();
		}
		
		// 消滅前処理
		public void PreDestroy()
		{
			Term();
		}

		public void SetUIEnable(bool isUIEnable)
		{
			if (msgCtrl_ != null)
				msgCtrl_.SetEnable(isUIEnable);
		}

		public override void SetDisp(bool isDisp)
		{
			SetDisp(isDisp, false);
		}
		/// <summary>
		/// Visibility combines the caller's flag with IsMoving, so SetDisp(true) on an idle
		/// instance still hides the message.
		/// </summary>
		public override void SetDisp(bool isDisp, bool isImmediately)
		{
			isDisp_ = isDisp;
			if (msgCtrl_ != null)
				msgCtrl_.SetDisp(isDisp_ && IsMoving(), isImmediately);
		}

		// ダメージ移動ルーチン
		public void Update()
		{
			// UpdateMove must run first so that SetupMessageDisp applies this frame's offset, not
			// the previous one.
			UpdateMove();
			SetupMessageDisp();
		}
		
		public void Reinitialize()
		{
			InitParam();
		}

		private void Init()
		{
			isDisp_ = false;
		
			msgCtrl_ = null;
			
			move_ = new UIMoveCtrl();
			solritor.Debug.Assert(move_ != null);
			
			InitParam();
		}
		
		private void Term()
		{
			DestroyDisp();
			move_ = null;
		}

		private void InitParam()
		{
			baseDispPos_ = Vector3.zero;
			baseDispSize_ = Vector2.zero;
			damage_ = 0;
			isHeal_ = false;
			
			msgCanvasSize_ = Vector2.zero;
			msgDamage_ = 0;
			msgIsHeal_ = false;
			
			ChangeMoveState(MoveState.None);
			moveOfs_ = Vector3.zero;
		}
		
		public void CreateDisp(int layer = 0)
		{
			// とりあえずDestroy
			DestroyDisp();
			
			// 表示オブジェクトを作る
			int index = totalIndex_;
			++totalIndex_;
			string name = g_msgInfoList[0].name_ + "_" + index;
			UIMessageBuildInfo info = g_msgInfoList[0].Clone();
			info.name_ = name;
			
			UIMng.GetInstance ().AddMessage (info);
			msgCtrl_ = (UIMessageCtrl)UIMng.GetInstance ().SearchControlByName (name);
			
			// If the name lookup finds nothing, msgCtrl_ stays null and the display methods return
			// early.
			if (msgCtrl_ != null)
			{
				msgCtrl_.SetLayer(layer);
				msgCtrl_.SetColor(g_msgDamageColor);
				msgCtrl_.SetEdgeColor(g_msgEdgeColor);
				msgCtrl_.SetEdge(true);
			}
		}
		
		public void DestroyDisp()
		{
			if (msgCtrl_ != null)
			{
				UIMng.GetInstance ().DeleteControl (msgCtrl_);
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
		
		public void SetDamage(int damage, bool isHeal)
		{
			damage_ = damage;
			isHeal_ = isHeal;
		}
		
		public void StartMove()
		{
			ChangeMoveState(MoveState.Enter);
		}
		
		public bool IsMoving()
		{
			return (moveState_ != MoveState.None);
		}
		
		private void SetupMessageDisp()
		{
			if (msgCtrl_ == null)
				return;
			
			// Scale maps the 32-unit message resource to the requested height; for example, height
			// 64 gives scale 2. Z is offset by -(0.2 * 0.2) = -0.04.
			float scale = baseDispSize_.y / MSG_RES_SIZE_Y;
			
			Vector3 pos = baseDispPos_ + moveOfs_ + new Vector3(0.0f, 0.0f, -(MSG_OFS_RATIO_Z * MSG_OFS_RATIO_Z));
			Vector3 localScale = new Vector3(scale, scale, 1.0f);
			
			msgCtrl_.SetEnable(true);
			msgCtrl_.SetDisp(isDisp_ && IsMoving());
			msgCtrl_.SetPos(pos);
			msgCtrl_.SetScale(localScale);
			
			// Dividing by the same scale makes y equal 32 for any nonzero height; for example,
			// size (100, 64) gives (50, 32). Only a change in width relative to height alters it.
			Vector2 msgCanvasSize = baseDispSize_ / scale;
			
			// Restarting only on change keeps StartMessage from rerunning every frame; the cached
			// values record what was last shown.
			if (!msgCanvasSize.Equals(msgCanvasSize_) ||
				damage_ != msgDamage_ ||
				isHeal_ != msgIsHeal_)
			{
				msgCtrl_.SetColor(isHeal_ ? g_msgHealColor : g_msgDamageColor);
				msgCtrl_.StartMessage(damage_.ToString());
				
				msgCanvasSize_ = msgCanvasSize;
				msgDamage_ = damage_;
				msgIsHeal_ = isHeal_;
			}
		}
		
		private void UpdateMove()
		{
			if (move_ == null)
				return;
			
			// The offset is zeroed on each call, so it stays zero whenever move_ is not moving,
			// including in Enter and Leave.
			moveOfs_ = Vector3.zero;
			
			switch (moveState_)
			{
			case MoveState.Enter:
				// 待ち
				if (moveCount_ >= MOVE_ENTER_TIME)
				{
					// Enter waits one count, then rises from 0 to 80 units over 16 counts in Sine
					// mode.
					move_.StartMove (Vector2.zero,
					                 new Vector2(0.0f, MSG_MOVE_OFS_Y),
					                 0.0f,
					                 UIMoveCtrl.MoveMode.Sine,
					                 MOVE_ASCEND_TIME, 0, 0, 0);
					ChangeMoveState(MoveState.Ascend);
				}
				break;
			
			case MoveState.Ascend:
				// 上昇
				if (!move_.IsMoving ())
				{
					// Descend runs from 80 back to 0 in Linear_Bound mode, passing
					// MSG_EFFECT_OFS_Y and MOVE_EFFECT_TIME alongside the 16-count duration.
					move_.StartMove (new Vector2(0.0f, MSG_MOVE_OFS_Y),
					                 Vector2.zero,
					                 MSG_EFFECT_OFS_Y,
					                 UIMoveCtrl.MoveMode.Linear_Bound,
					                 MOVE_DESCEND_TIME, MOVE_EFFECT_TIME, 0, 0);
					ChangeMoveState(MoveState.Descend);
				}
				break;

			case MoveState.Descend:
				// 下降
				if (!move_.IsMoving ())
				{
					ChangeMoveState(MoveState.Leave);
				}
				break;

			case MoveState.Leave:
				// 消滅
				if (moveCount_ >= MOVE_LEAVE_TIME)
				{
					ChangeMoveState(MoveState.None);
				}
				break;
				
			default:
				break;
			}

			if (move_.IsMoving ())
			{
				move_.Update();
				moveOfs_.x = move_.GetMovePos().x;
				moveOfs_.y = move_.GetMovePos().y;
			}

			// Counts are in 60-per-second units independent of frame rate: at 30 frames per second
			// each call adds 2, so MOVE_ENTER_TIME of 1 passes after one frame.
			moveCount_ += (60.0f * Time.deltaTime);
		}
		
		private void ChangeMoveState(MoveState moveState)
		{
			moveState_ = moveState;
			// Every state change resets the count, so each wait is measured from entering its
			// state.
			moveCount_ = 0.0f;
		}
    }
}
