//
//	SequenceFactory.cs
//	シーケンスオブジェクト生成クラス
//

using UnityEngine;

namespace Pelrania
{
/// <summary>
/// Each call builds a new sequence object; nothing is cached or reused.
/// </summary>
public class SequenceFactory
{

	public SequenceFactory()
	{
	}

	// シーケンスオブジェクト生成
	public SequenceObj CreateSequence( SEQID seqID )
	{
		// Any SEQID without a case, NONE included, yields null, which SequenceMng.DoStart asserts
		// on and then leaves off the stack.
		SequenceObj seqObj = null;

		switch( seqID ){
		case SEQID.MAIN:
			seqObj = new MainSeqObj( seqID );
			break;
		case SEQID.TITLE:
			seqObj = new TitleSeqObj( seqID );
			break;
		case SEQID.PROLOGUE:
			seqObj = new PrologueSeqObj( seqID );
			break;
		case SEQID.TOWN:
			seqObj = new TownSeqObj( seqID );
			break;
		case SEQID.AVATAR_EDIT:
			seqObj = new AvatarEditSeqObj( seqID );
			break;
		case SEQID.AVATAR_VIEW:
			seqObj = new AvatarViewSeqObj( seqID );
			break;
		case SEQID.ENEMY_ENCYC:
			seqObj = new EnemyEncycSeqObj( seqID );
			break;
		case SEQID.ENEMY_VIEW:
			seqObj = new EnemyViewSeqObj( seqID );
			break;
		case SEQID.EFFECT_VIEW:
			seqObj = new EffectViewSeqObj( seqID );
			break;
		case SEQID.ITEM_VIEW:
			seqObj = new ItemViewSeqObj( seqID );
			break;
		}

		return seqObj;
	}
	
};

}
