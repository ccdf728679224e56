//
//	SequenceObj.cs
//	シーケンス基底クラス
//

using UnityEngine;

namespace Pelrania
{
/// <summary>
/// The base class for every sequence. OnInit, OnTerm, OnReturn and Update are empty hooks, and the
/// protected helpers forward to the SequenceMng singleton with this object as requester, so the
/// manager can first drop any sequences stacked above it.
/// </summary>
public class SequenceObj
{
	protected SEQID seqID_;			// シーケンスID
	/// <summary>
	/// SequenceMng sets this on a call and clears it on a return or abort; this class only stores
	/// it.
	/// </summary>
	protected bool	isPause_;		// ポーズ状態か？
	protected bool 	isDisp_;		// シーケンスが表示状態か
	protected bool 	isOperate_;		// シーケンスが操作状態か

	public SequenceObj()
	{
		Init( SEQID.NONE );
	}
	
	public SequenceObj( SEQID seqID )
	{
		Init( seqID );
	}

	private void Init( SEQID seqID )
	{
		this.seqID_		= seqID;
		this.isPause_	= false;
		this.isDisp_	= false;
		this.isOperate_	= false;
	}

	private void Term()
	{
	}

	// 更新
	public virtual void Update()
	{
	}

	// OnInit
	public virtual void OnInit( SEQID prevSeqID , int param )
	{
	}

	// OnTerm
	public virtual void OnTerm( bool isAbort )
	{
	}

	// OnReturn
	public virtual void OnReturn( SEQID retSeqID , int param )
	{
	}

	// シーケンスID取得
	public SEQID GetSequenceID()
	{
		return( this.seqID_ );
	}

	// ポーズ設定
	public void SetPause( bool isPause )
	{
		this.isPause_ = isPause;
	}

	// ポーズ状態か？
	public bool IsPause()
	{
		return( this.isPause_ );
	}

	// 表示状態か
	public virtual void SetDisp( bool isDisp )
	{
		this.isDisp_ = isDisp;
	}

	public virtual bool IsDisp()
	{
		return( this.isDisp_ );
	}

	// 操作状態か
	public virtual void SetOperate( bool isOperate )
	{
		this.isOperate_ = isOperate;
	}

	public virtual bool IsOperate()
	{
		return( this.isOperate_ );
	}


	// シーケンス遷移
	protected void JumpSequence( SEQID seqID )
	{
		JumpSequence( seqID, 0 );
	}

	protected void JumpSequence( SEQID seqID, int param )
	{
		// Queued only; the jump happens on the manager's next Update and is silently rejected if
		// another request is pending.
		SequenceMng.GetInstance().JumpSequence( this, seqID, param );
	}

	// シーケンスコール
	protected void CallSequence( SEQID seqID )
	{
		CallSequence( seqID, 0 );
	}

	protected void CallSequence( SEQID seqID, int param )
	{
		SequenceMng.GetInstance().CallSequence( this, seqID, param );
	}

	// シーケンス戻る
	protected void ReturnSequence()
	{
		ReturnSequence( 0 );
	}

	protected void ReturnSequence( int param )
	{
		// Queued like a jump, the param reaches the resumed sequence's OnReturn or, if the stack
		// empties, GetLastReturnParam.
		SequenceMng.GetInstance().ReturnSequence( this, param );
	}

	// シーケンス打ち切り
	protected void AbortTo( int depth )
	{
		// Aborts carry no requester and overwrite any pending request.
		SequenceMng.GetInstance().AbortTo( depth );
	}

	// シーケンス打ち切り
	protected void Abort()
	{
		SequenceMng.GetInstance().Abort();
	}
};

}
