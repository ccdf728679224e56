/*
 * Shows status icons in the timeline without message text: a single row of icons with each
 * status's remaining turns drawn beside its icon. Only the two StatusInfo lists are allocated
 * here.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using solritor;
using Font = solritor.Font;

/// <summary>
/// タイムライン用ステータス表示.
/// </summary>

namespace Pelrania
{
	public class TimelineStatusDisplay : CharacterStatusDisplay
	{		
		public TimelineStatusDisplay( IBattleActor actor ) : base( actor )
		{
			// メンバ変数初期化
			statusInfoes_		 = new List<StatusInfo>();
			msgStatusInfoes_     = new List<StatusInfo>();

			Init();
		}

		protected override void SetupMessageDispImpl( Font font, StringBuilder builder, Vector2 canvasSize, float scaleRatio )
		{
		}

		protected override void SetupStatusDispImpl( bool badStatus, bool goodStatus, ref Vector3 iconBaseOfs, ref Vector3 cursorBad, ref Vector3 cursorGood, ref Vector3 cursorMove, ref bool separate )
		{
			// No text here: one row of icons from the left edge, centred vertically, bad and good
			// mixed in list order.
			float sizeX = STICON_DISP_SIZE_X * iconScale_;
			iconBaseOfs = new Vector3( ( sizeX - baseDispSize_.x ) * 0.5f, 0.0f, STICON_OFS_RATIO_Z );
			cursorMove = new Vector3( sizeX, 0.0f, 0.0f );
			// With separate false, good and bad icons share the one row and cursorGood and
			// cursorBad keep the values passed in.
			separate = false;
		}

		protected override void SetupMessageStatusDispImpl( Font font, float scaleRatio )
		{
			// 効果塔用
			foreach( StatusInfo msgStatusInfo in statusInfoes_ )
			{
				if ( msgStatusInfo.RestTurnNum >= int.MaxValue ) continue;

				// The number is drawn larger than in the enemy view and shifted left by only a
				// quarter of its width, so it overlaps the anchor point; a width of 8 moves it 2
				// units left.
				string restTurn = "<size=87.5>" + msgStatusInfo.RestTurnNum.ToString() + "</size>";
				Vector2 drawSize = font.GetStringDrawSize( restTurn );

				font.DrawString( restTurn, new Vector2(
					( msgStatusInfo.DispPos.x + ( 32 * iconScale_ ) * 0.5f ) / scaleRatio - drawSize.x * 0.25f,
					-( msgStatusInfo.DispPos.y + ( 32 * iconScale_ ) * 0.5f ) / scaleRatio ), true );
			}
		}
	}
} // namespace
