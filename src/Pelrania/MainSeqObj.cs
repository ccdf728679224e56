using UnityEngine;
using solritor;

namespace Pelrania
{
public class MainSeqObj : SequenceObj
{
    public MainSeqObj(SEQID seqID)
    {
        Init(seqID);
    }

    void Init(SEQID seqID)
    {
        seqID_ = seqID;
        isPause_ = false;
    }
    void Term()
    {
    }

	public override void Update() {}

	public override void OnInit(SEQID prevSeqID, int param)
	{
		// フェードマネージャをリセット
		FadeMng.GetInstance().Reset();

		// テキスト出力
		TextObj txobj = TextMng.GetTextObj("MES_Title");
		// Page 0 of the title text is shown as the welcome message.
		string text = txobj.GetDispText( 0 );	// ※日本語

		// メッセージを出力
		// A message of its own: slot 0 belongs to whichever control created a message first.
		MessageMng.GetInstance().CreateMessage().StartMessage(text, new Vector3(-0.5f,0.5f,-0.01f), Vector2.one, true ); 
	}

	public override void OnTerm( bool isAbort )
	{
		// メッセージを破棄する
		MessageMng.GetInstance().StopMessageAll();
	}

	public override void OnReturn( SEQID retSeqID, int param )
	{
	}
}

} // namespace Pelrania
