//
//	SequenceMng.cs
//	シーケンスマネージャクラス
//

using UnityEngine;
using solritor;

namespace Pelrania
{
/// <summary>
/// A singleton holding a stack of up to eight sequences. Jump, call, return and abort requests are
/// only queued and are carried out on the next Update, one per Update; Start is the one operation
/// applied at once.
/// </summary>
public class SequenceMng
{
	// シーケンスリクエストタイプ
	enum REQTYPE
	{
		NONE,		// なし
		JUMP,		// 遷移
		CALL,		// コール
		RETURN,		// 戻る
		ABORT,		// 打ち切り
	};
	
	// シーケンスリクエストパラメータ
	struct ReqParam
	{
		public REQTYPE reqType;			// リクエストタイプ
		public SequenceObj reqSeqObj;	// リクエスト元のシーケンスオブジェクト
		public SEQID nextSeqID;			// 次のシーケンスID
		public int param;				// パラメータ

		public void Clear()
		{
			this.reqType = REQTYPE.NONE;
			this.reqSeqObj = null;
			this.nextSeqID = SEQID.NONE;
			this.param = 0;
		}
	};
	
	/// <summary>
	/// When this many sequences are stacked, DoStart silently starts nothing.
	/// </summary>
	const int SEQ_DEPTH_MAX = 8;

	static SequenceMng instance_ = null;		// インスタンス
	SequenceFactory factory_ = null;			// シーケンスオブジェクト生成クラスオブジェクト
	SequenceObj curSeqObj_ = null;				// カレントシーケンスオブジェクト
	SequenceObj[] seqObjStack_ = null;			// シーケンスオブジェクト待避用スタック
	/// <summary>
	/// Depth is seqNum_ - 1, so one stacked sequence is depth 0 and an empty stack is depth -1;
	/// curSeqObj_ is the top entry whenever seqNum_ &gt; 0.
	/// </summary>
	int seqNum_ = 0;							// シーケンスオブジェクト数（シーケンスオブジェクト待避用スタックの深さ）
	/// <summary>
	/// This is set only when a return or abort leaves the stack empty.
	/// </summary>
	int returnParam_ = 0;						// 戻りパラメータ
	/// <summary>
	/// At most one request is pending at a time.
	/// </summary>
	ReqParam reqParam_;							// リクエストパラメータ構造体
	/// <summary>
	/// This is true only while DoAbort's loop runs and is passed to each OnTerm it triggers.
	/// </summary>
	bool isAborting_ = false;					// 打ち切り処理中か？

	// インスタンス生成
	public static SequenceMng Create()
	{
		if( instance_ != null ){
			// A second Create logs an error and returns the existing instance.
			solritor.Debug.Error( "シングルトンオブジェクトSequenceMngを多重生成" );
			return instance_;
		}

		instance_ = new SequenceMng();
		instance_.Init();
		return instance_;
	}

	// インスタンス削除
	public static void Destroy()
	{
		if( instance_ == null ) return;

		instance_.Term();
		instance_ = null;
	}

	// インスタンス取得
	public static SequenceMng GetInstance()
	{
		return instance_;
	}


	////////////////////////////////////////////////////////////////////////
	// 各フェーズ関数

	// 初期化
	void Init()
	{
		this.factory_ = new SequenceFactory();
		this.curSeqObj_ = null;
		this.seqObjStack_ = new SequenceObj[SEQ_DEPTH_MAX];
		this.seqNum_ = 0;
		this.returnParam_ = 0;
		this.reqParam_.Clear();
		this.isAborting_ = false;
	}

	// 終了
	void Term()
	{
		this.seqObjStack_ = null;
		this.factory_ = null;
	}

	// 更新
	public void Update()
	{
		// リクエスト処理
		if( reqParam_.reqType != REQTYPE.NONE ) HandleRequest( reqParam_ );
	}


	////////////////////////////////////////////////////////////
	// インターフェース（最初の起動）

	// 開始
	public void Start( SEQID startSeqID, int param )
	{
		// This is applied immediately with no previous sequence, not queued.
		DoStart( startSeqID, SEQID.NONE, param );
	}


	////////////////////////////////////////////////////////////
	// インターフェース（シーケンスオブジェクトからの呼び出し）

	// 遷移
	public void JumpSequence( SequenceObj reqSeqObj, SEQID nextSeqID, int param )
	{
		ThrowRequest( REQTYPE.JUMP, reqSeqObj, nextSeqID, param );
	}

	// コール
	public void CallSequence( SequenceObj reqSeqObj, SEQID nextSeqID, int param )
	{
		ThrowRequest( REQTYPE.CALL, reqSeqObj, nextSeqID, param );
	}

	// 戻る
	public void ReturnSequence( SequenceObj reqSeqObj, int param )
	{
		ThrowRequest( REQTYPE.RETURN, reqSeqObj, SEQID.NONE, param );
	}

	// 打ち切り
	public void AbortTo( int depth )
	{
		ThrowRequest( REQTYPE.ABORT, null, SEQID.NONE, depth );
	}

	// 打ち切り
	public void Abort()
	{
		// A depth of -1 makes DoAbort pop until the stack is empty.
		ThrowRequest( REQTYPE.ABORT, null, SEQID.NONE, -1 );
	}


	////////////////////////////////////////////////////////////
	// インターフェース

	// カレントシーケンスオブジェクト取得
	public SequenceObj GetCurrentSequence()
	{
		return curSeqObj_;
	}

	// カレント深さ取得
	public int GetCurrentDepth()
	{
		return( seqNum_ - 1 );	// 深さ取得
	}

	// シーケンスオブジェクト深さ取得
	public int GetSequenceDepth( SequenceObj seqObj )
	{
		for( int i = seqNum_ - 1; i >= 0; i-- ){
			// The stack index is the depth, and the search runs from the top down.
			if( seqObjStack_[ i ] == seqObj ) return( i );	// 深さ取得
		}
		
		return( -1 );	// 該当オブジェクトなし
	}

	// 戻りパラメータ取得
	public int GetLastReturnParam()
	{
		return( returnParam_ );
	}


	////////////////////////////////////////////////////////////
	// スタティック・インターフェース

	// シーケンスオブジェクト取得
	public static SequenceObj GetSeqObj( SEQID seqID )
	{
		if( instance_ == null ) return( null );
		if( instance_.curSeqObj_ == null ) return( null );
		// Returns null unless the requested ID is the current top sequence.
		if( instance_.curSeqObj_.GetSequenceID() != seqID ) return( null );

		return( instance_.curSeqObj_ );
	}

	// TOWNシーケンスオブジェクトを取得
	public static TownSeqObj GetTownSeqObj()
	{
		return( (TownSeqObj)GetSeqObj( SEQID.TOWN ) );
	}


	////////////////////////////////////////////////////////////
	// プライベート処理

	// リクエスト投げ
	bool ThrowRequest( REQTYPE reqType, SequenceObj reqSeqObj, SEQID nextSeqID, int param )
	{
		// 打ち切り処理以外はリクエストが重なったらエラー
		if( reqParam_.reqType != REQTYPE.NONE && reqType != REQTYPE.ABORT ){
			// A pending request blocks every later one except an abort, which overwrites it; the
			// public wrappers discard this result, so a rejected request is lost without notice.
			return( false );	// リクエスト失敗
		}

		// リクエストの登録
		reqParam_.reqType = reqType;
		reqParam_.reqSeqObj = reqSeqObj;
		reqParam_.nextSeqID = nextSeqID;
		reqParam_.param = param;

		return( true );		// リクエスト成功
	}


	// リクエストハンドリング
	void HandleRequest( ReqParam reqParam )
	{
		ReqParam workReqParam = reqParam;
		// The request is copied and cleared before handling, so any request queued from OnInit,
		// OnTerm or OnReturn during it survives and runs on the next Update.
		reqParam_.Clear();

		// jump/call/returnは依存性チェック＆依存関係解消
		if( workReqParam.reqType == REQTYPE.JUMP || workReqParam.reqType == REQTYPE.CALL || workReqParam.reqType == REQTYPE.RETURN ){
			// 依存しているシーケンスよりも深いシーケンスがあれば削除する
			SequenceObj depSeqObj = workReqParam.reqSeqObj;	// 依存しているシーケンスオブジェクト
			if( depSeqObj != null && depSeqObj != curSeqObj_ ){
				int depDepth = GetSequenceDepth( depSeqObj );
				// If the requester is paused below the top, everything above it is removed first,
				// so the jump, call or return applies to the requester.
				if( depDepth >= 0 && depDepth < GetCurrentDepth() ){
					// 依存しているシーケンスの一つ上から消していく
					DoAbort( depDepth, SEQID.NONE );
				}
			}
		}

		switch( workReqParam.reqType ){
		case REQTYPE.JUMP:	// 遷移
			// A jump replaces the top sequence at the same depth, and the new one receives the
			// removed one's ID in OnInit.
			SEQID prevSeqID = DoStop( false );			// 現在のObjをTerm
			DoStart( workReqParam.nextSeqID, prevSeqID, workReqParam.param );	// 新しいObjをInit
			break;
		case REQTYPE.CALL:	// コール
			SEQID retSeqID = SEQID.NONE;
			if( curSeqObj_ != null ){
				// The caller stays on the stack, paused, and its ID becomes the callee's
				// prevSeqID.
				curSeqObj_.SetPause( true );			// 現在のObjをPause状態に
				retSeqID = curSeqObj_.GetSequenceID();
			}
			DoStart( workReqParam.nextSeqID, retSeqID, workReqParam.param );	// 新しいObjをInit
			break;
		case REQTYPE.RETURN:	// 戻る
			SEQID prevSeqID2 = DoStop( false );			// 現在のObjをTerm
			if( curSeqObj_ != null ){
				curSeqObj_.SetPause( false );			// 復帰するObjのPause状態を解除
				// The resumed sequence learns which sequence returned and the returned param.
				curSeqObj_.OnReturn( prevSeqID2, workReqParam.param );	// 復帰するObjの戻り値設定を通知
			}else{
				returnParam_ = workReqParam.param;		// 戻りパラメータ設定
			}
			break;
		case REQTYPE.ABORT:		// 打ち切り
			DoAbort( workReqParam.param, workReqParam.nextSeqID );
			break;
		}
	}


	// 打ち切り処理
	void DoAbort( int targetDepth, SEQID targetSeqID )
	{
		// Example: with four sequences (depth 3), a target of 1 pops two and resumes depth 1 with
		// OnReturn(last popped ID, 0); a target at or above the current depth does nothing.
		if( targetDepth >= GetCurrentDepth() ){
			return;	// 打ち切りの必要なし
		}

		SEQID retSeqID = SEQID.NONE;
		if( curSeqObj_ != null ) retSeqID = curSeqObj_.GetSequenceID();

		isAborting_ = true;

		while( targetDepth < GetCurrentDepth() ){
			// When a target ID is given, popping stops early once that sequence is on top, even
			// above the target depth.
			if( targetSeqID != SEQID.NONE && curSeqObj_ != null && curSeqObj_.GetSequenceID() == targetSeqID ){
				break;
			}

			retSeqID = DoStop( isAborting_ );	// 現在のObjをTerm
		}

		isAborting_ = false;

		if( curSeqObj_ != null ){
			curSeqObj_.SetPause( false );				// 復帰するObjのPause状態を解除
			curSeqObj_.OnReturn( retSeqID, 0 );			// 復帰するObjの戻り値設定を通知
		}else{
			returnParam_ = 0;	// 戻りパラメータ設定
		}
	}


	// シーケンス開始
	void DoStart( SEQID seqID, SEQID prevSeqID, int param )
	{
		if( seqNum_ >= SEQ_DEPTH_MAX ){
			return;
		}

		SequenceObj newSeqObj = this.factory_.CreateSequence( seqID );
		solritor.Debug.Assert( newSeqObj != null );

		if( newSeqObj != null ){
			// seqNum_ indexes the free slot, and DoStart's guard keeps it below SEQ_DEPTH_MAX.
			seqObjStack_[ (int)seqNum_ ] = newSeqObj;
			seqNum_++;

			this.curSeqObj_ = newSeqObj;
			// OnInit runs only after the new object is the top, so GetCurrentSequence already
			// returns it there.
			this.curSeqObj_.OnInit( prevSeqID, param );
		}
	}


	// シーケンス終了
	SEQID DoStop( bool isAbort )
	{
		SEQID prevSeqID = SEQID.NONE;

		// On an empty stack this is a no-op that returns NONE.
		if( this.curSeqObj_ != null && seqNum_ > 0 ){
			prevSeqID = this.curSeqObj_.GetSequenceID();
			this.curSeqObj_.OnTerm( isAbort );
			this.curSeqObj_ = null;
			seqObjStack_[ (int)(seqNum_ - 1) ] = null;
			seqNum_--;

			if( seqNum_ > 0 ){
				// The sequence below becomes current but stays paused; callers clear the pause
				// themselves.
				this.curSeqObj_ = seqObjStack_[ (int)(seqNum_ - 1) ];
			}
		}

		return( prevSeqID );
	}

};

}
