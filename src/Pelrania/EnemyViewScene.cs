/*
 * Runs the enemy model viewer. It holds a menu, the enemy data and a model, and it shows the model
 * at a fixed spot. Each Update first handles button presses, which change the enemy ID or the
 * animation, then turns the menu on, updates it, updates the model and refreshes the frame counter
 * text. Changing the enemy rebuilds the model and re-applies the current animation. The value
 * texts are rewritten only after a change.
 */
using UnityEngine;

namespace Pelrania {

// 敵モデルビューワー用シーン.
public class EnemyViewScene {

	// 操作用メニュー.
	private EnemyViewMenu					menu_;

	// 敵データ
	private EnemyData						enemy_;

	// 表示用モデルデータ.
	private EnemyModel						model_;

	// 設定中のアニメーション種別
	private EnemyModel.AnimType animType_;


	// 更新.
	public void Update() {
		// 操作を処理.
		ProcOperate();

		// メニューの各フラグを設定
		menu_.SetDisp(true);
		// The flags are set every frame, so the panel turns visible and usable on the first Update
		// after Init hid it.
		menu_.SetOperate(true);

		// メニューを更新.
		menu_.Update();

		// 表示を設定.
		SetupDisp();

		// メニュー操作用メッセージの表示を設定.
		SetupMenuControlMessage();
	}

	// 初期化.
	public void Init() {
		// メニューの初期化.
		menu_ = new EnemyViewMenu();
		menu_.Init();

		// 表示する敵の初期化.
		enemy_ = new EnemyData("enemy_Fishman");

		// 表示用モデルを生成する.
		model_  = new EnemyModel(enemy_);

		// 各種初期値設定
		animType_ = EnemyModel.AnimType.Wait;

		// A new model needs its animation started and AddAtari called. AddEnemyIDValue repeats
		// both steps after it rebuilds the model.
		model_.StartAnim(animType_);
		model_.AddAtari(null);

		// メニューのプロパティ値のメッセージ設定
		SetupMenuValueMessage();

		// 表示を設定.
		SetupDisp();
	}

	// 後始末.
	public void Term() {
		// 敵モデルデータのプレ解放.
		if (model_ != null) {
			model_.PreDestroy();
			model_ = null;
		}

		// 敵データ解放.
		if(enemy_ != null) {
			enemy_ = null;
		}

		// メニューを解放.
		menu_.Term();
		menu_ = null;
	}

	// 操作を処理.
	private void ProcOperate() {

		// 各ボタン入力の処理.
		for (int i = (int)EnemyViewMenu.BTN_ID.PROP_TOP; i <= (int)EnemyViewMenu.BTN_ID.PROP_BTM; ++i) {
			// After a press, every menu button is reset, so the press is not handled again on the
			// next frame.
			if (menu_.IsButtonDecide((EnemyViewMenu.BTN_ID)i)) {
				// ボタンの押された状態をリセット.
				menu_.ResetAllButton();

				switch((EnemyViewMenu.BTN_ID)i){

					//モンスターID：Prev
				case EnemyViewMenu.BTN_ID.ENEMYID_PREV:
					AddEnemyIDValue(-1);
					break;
					//モンスターID：Next
				case EnemyViewMenu.BTN_ID.ENEMYID_NEXT:
					AddEnemyIDValue(1);
					break;
					//モーション：Prev
				case EnemyViewMenu.BTN_ID.MOTION_PREV:
					AddMotionValue(-1);
					break;
					//モーション：Next
				case EnemyViewMenu.BTN_ID.MOTION_NEXT:
					AddMotionValue(1);
					break;
					//制御：Play
				case EnemyViewMenu.BTN_ID.CONTROL_PLAY:
					// A step of 0 leaves animType_ unchanged and only calls StartAnim again, which
					// replays the current motion.
					AddMotionValue(0);
					break;
				}

				// メニューのプロパティ値のメッセージ設定
				// プロパティを変更したので、更新する
				SetupMenuValueMessage();

			}
		}
	}

	//! モンスターIDを変更する ==============================
	private void AddEnemyIDValue(int diff){
		// DataLoader moves diff places from the current ID. The old model is destroyed before the
		// new one is built for that ID.
		enemy_.EnemyID = DataLoader.GetIDOffset<MonsterData>(enemy_.EnemyID, diff);


		// モデルの更新処理を実行
		// 既にあるほうは消す
		if (model_ != null) {
		  model_.PreDestroy();
		  model_ = null;
		}
		model_ = new EnemyModel(enemy_);
		solritor.Debug.Assert(model_ != null);

		// アニメを設定して、当たりも再設定する
		model_.StartAnim(animType_);
		model_.AddAtari(null);

	}

	//! アニメーションを変更する =============================
	private void AddMotionValue(int diff)
	{
		// The type is moved one place per step in the sign's direction, wrapping at both ends. For
		// example, −1 from Wait gives Status.
		int newAnim = (int)animType_;
		if(diff<0)
		{
			for( int i = 0; i < (-diff); i++)
			{
				newAnim--;
				if(newAnim < 0){
					// Stepping back from Wait wraps to Status, the last type, and stepping forward
					// past Status wraps to Wait.
					newAnim = (int)(EnemyModel.AnimType.Status);
				}
			}
		}else if(diff > 0)
		{
			for( int i = 0; i < diff; i++)
			{
				newAnim++;
				if(newAnim >= (int)EnemyModel.AnimType.Num){
					newAnim = (int)EnemyModel.AnimType.Wait;
				}
			}
		}

		animType_ = (EnemyModel.AnimType)newAnim;

		// アニメ再生している最中のモデルに、アニメを指示する.
		model_.StartAnim( animType_ );

	}

	// メニューのプロパティ値のメッセージ設定 (set message on menu)
	private void SetupMenuValueMessage() {
		// 現在のプロパティ設定情報から、テキストを設定する

		// 敵データを取得
		MonsterData data = DataLoader.GetData<MonsterData>(enemy_.EnemyID);
		// If no MonsterData is found for the ID, the enemy value text is left empty.
		menu_.SetValueMessage(EnemyViewMenu.PROP_ID.ENEMYID , data != null ? data.ID : string.Empty );

		EnemyDataHelper.ModelAnimInfo modelAnimInfo = EnemyDataHelper.SearchModelAnimInfoByAnimType(animType_);
		menu_.SetValueMessage(EnemyViewMenu.PROP_ID.MOTION, modelAnimInfo.animName );

	}

	// メニュー操作用メッセージの表示を設定.
	private void SetupMenuControlMessage() {
		// プロパティ表示用メッセージのテキストを設定

		int animFrame	 = 0;
		int animMaxFrame = 0;
		// Without a model or sprite, the text reads 0/0. Otherwise it reads current/total frames,
		// for example 12/40.
		if ( model_ != null && model_.GetSprite() != null) {
			// モデルが存在する
			animFrame		= (int)model_.GetSprite().GetAnimCurrentFrame();
			animMaxFrame	= model_.GetSprite().GetAnimFrame();
		}
		menu_.SetValueMessage(EnemyViewMenu.PROP_ID.CONTROL, (animFrame).ToString() + "/" + (animMaxFrame).ToString() );
	}

	// 表示を設定.
	private void SetupDisp() {

		// モデル位置・大きさの設定
		if (model_ != null) {

			Vector3 pos;
			{

				//ノーマル状態
				{
					pos = new Vector3(0.0f, -240.0f, 0.0f);
				}
			}

			model_.SetPos(pos);

			model_.SetScale(new Vector3(1.5f,1.5f, 1.0f));

			// モデルを更新.
			// updating model.
			model_.Update();

		}
	}

}

}
