/*
 * Drives the enemy encyclopedia screen as two states, a scrollable enemy list and an enemy detail
 * view, that share one frame loop. Init creates the scroll state, the stock list and the detail
 * display. Each Update shows and enables only the part for the current state, moves the list by
 * scroll input, plays a sound on clicks, and switches to detail when an enemy icon is chosen,
 * building EnemyData from that entry's monster data. The navigation bar's return button, passed in
 * by the sequence, switches back to the list. The manual popup on the current sequence's home
 * scene follows the detail display.
 */
using UnityEngine;

namespace Pelrania {
/*****************************************************************
 * @brief  敵図鑑シーン.
 *****************************************************************/
public class EnemyEncycScene 
{
#region PRIVATE_ENUM
  // 状態.
  private enum State {
      /// <summary>
      /// EnemyList is the zero value, so a new scene starts on the list because state_ defaults to
      /// it.
      /// </summary>
      EnemyList = 0, // 敵一覧表示.
      EnemyDetail,   // 敵詳細表示.
  }
#endregion
#region PUBLIC_METHOD
  /// コンストラクタ.
  public EnemyEncycScene() {
  }
  
  /// 更新.
  public void Update() {
    // 表示情報を更新.
    SetupDisp();
    SetupManualPopup();
  }
  
  /// 初期化.
  public void Init() {
  
    scrollInfo_ = new ScrollInfo();
    solritor.Debug.Assert(scrollInfo_ != null); 

    // ストックリストを作る.
    CreateStockList();
    // 敵表示を作る.
    CreateEnemyDisplay();
  }

  /// 終了.
  public void Term() {
    // 敵表示を破棄する.
    DestroyEnemyDisplay();
    // ストックリストを破棄する.
    DestroyStockList();

    scrollInfo_ = null;
  }
  /// HOMEナビバーのボタンコマンドを実行する.
  public void DoHomeNaviBarButtonCommand(HomeNaviBar.BTN_ID id) {
     // 状態ごとに分ける.
    switch (state_) {
    // In the list state no navigation command is handled here.
    case State.EnemyList :
      break;
    case State.EnemyDetail :
      switch (id) {
      case HomeNaviBar.BTN_ID.RETURN :
        // 戻るを選択.
        ChangeState(State.EnemyList);

        break;
      }
      break;
    }
  }

#endregion
#region PRIVATE_METHOD
  /// 表示情報を更新する.
  private void SetupDisp() {
    // ストックリストの表示を更新する.
    SetupStockListDisp();
    // 敵表示の表示を更新する.
    SetupEnemyDisplayDisp();
  }

  /// 説明ポップアップの更新.
  private void SetupManualPopup() {
    string manualItemID = null;
    Vector3 manualPos = Vector3.zero;
    // Outside the detail view the popup receives a null item ID and a zero position.
    if (enemyDisp_ != null && IsEnemyDetailViewing()) {
      manualItemID = enemyDisp_.GetManualItemID();
      manualPos = enemyDisp_.GetManualPos();
    }

    // The cast requires the current sequence to be an EnemyEncycSeqObj; any other type throws
    // InvalidCastException.
    var seqObj = (EnemyEncycSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
    seqObj.GetHomeScene().GetManualPopup().SetItemID(manualItemID);
    seqObj.GetHomeScene().GetManualPopup().SetPos(manualPos);
  }

  /// ストックリストを作る.
  private void CreateStockList() {
    // ストックリストを破棄する.
    DestroyStockList();

    // ストックリストを作る.
    stockList_ = new EnemyStockList(null);
    solritor.Debug.Assert(stockList_ != null);
  }

  /// ストックリストを破棄する.
  private void DestroyStockList() {
    if (stockList_ != null) {
      stockList_.PreDestroy();
      stockList_ = null;
    }
  }

  /// ストックリストの表示を更新する.
  private void SetupStockListDisp() {
 
    // Scroll state is updated first, so the position passed to the list this frame is current.
    scrollInfo_.Update();

    if (stockList_ != null) {
      if (scrollInfo_.IsScrollDone()) {
        stockList_.ResetAllButton();
      }
      
      stockList_.SetDisp(IsEnemyListViewing());
      stockList_.SetOperate(IsEnemyListViewing());
      stockList_.SetScrollPos(scrollInfo_.GetScrollPos());
	  
      stockList_.Update();

      // Only an icon click opens the detail view; a general decide plays the sound and is cleared.
      if (stockList_.IsDecide()) {
        stockList_.ResetDecide();
        // 予備アイテムをクリック.
        SoundManager.Play("KET01", null, 0.0f);
      }
      else if (stockList_.IsIconButtonDecide()) {
        stockList_.ResetIconButtonDecide();
        // アバターアイコンをクリック.
        SoundManager.Play("KET01", null, 0.0f);

				// The chosen item ID is used as the key to load MonsterData, which is wrapped as
				// EnemyData for the detail display.
				var monsterData = DataLoader.GetData<MonsterData>(stockList_.GetResultItemID());
				selectEnemyData_ = new EnemyData(monsterData);
        ChangeState(State.EnemyDetail);
      }
      // The scroll limit comes from the list after it updates, so the next frame clamps to the
      // list's latest bounds.
      scrollInfo_.SetScrollLimit(stockList_.GetScrollLimitRect());
      scrollInfo_.ApplyScrollLimit();
      
    }
  }

  /// 敵表示を作る.
  private void CreateEnemyDisplay() {
    // 敵表示を破棄する.
    DestroyEnemyDisplay();

    // 敵表示を作る.
    enemyDisp_ = new TimelineEnemyDisplay();
    solritor.Debug.Assert(enemyDisp_ != null);
  }

  /// 敵表示を破棄する.
  private void DestroyEnemyDisplay() {

    if (enemyDisp_ != null) {
      enemyDisp_.PreDestroy();
      enemyDisp_ = null;
    }
  }

  /// 敵表示の表示を更新する.
  private void SetupEnemyDisplayDisp() {
    if (enemyDisp_ != null) {
      enemyDisp_.SetDisp(IsEnemyDetailViewing());
      enemyDisp_.SetOperate(IsEnemyDetailViewing());
      // selectEnemyData_ stays null until the first icon click, and it is still passed to the
      // display while the list is shown.
      enemyDisp_.SetEnemyData(selectEnemyData_);
      enemyDisp_.Update();
    }
  }

  /// 状態を変更する.
  private void ChangeState(State state) {
    state_ = state;
  }

#endregion
#region PRIVATE_MEMBER_VALUE

  // ストックリスト.
  private EnemyStockList          stockList_;

  // 敵表示.
  private TimelineEnemyDisplay    enemyDisp_;

  // 状態.
  private State                   state_;

  // 選択された敵データ,
  private EnemyData               selectEnemyData_;

  private ScrollInfo              scrollInfo_;
#endregion
#region PUBLIC_METHOD
  /// リストを表示しているかどうかの判定.
  public bool IsEnemyListViewing() { return state_ == State.EnemyList; }
  
  /// 敵の詳細画面があるかどうか.
  public bool IsEnemyDetailViewing() { return state_ == State.EnemyDetail; }
#endregion
}
}
