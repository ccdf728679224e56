/*
 * Draws an enemy's status box in battle on top of CharacterStatusDisplay. The message pass draws
 * the builder's text as the top line, then one line per skill with its name and either a ready
 * message or the turns left, each shortened to the canvas width. The icon pass lays icons in a row
 * above the box, and the final pass writes each status's remaining turns beside its icon. Four
 * skill slots exist from construction, and Reinitialize rebuilds them for a new actor.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using solritor;
using Font = solritor.Font;

/// <summary>
/// バトル中緑線の敵用ステータス表示.
/// </summary>
namespace Pelrania
{
	public class EnemyStatusDisplay : CharacterStatusDisplay
	{		
		public EnemyStatusDisplay( IBattleActor actor ) : base( actor )
		{
			// メンバ変数初期化
			skillInfoes_	   = new List<SkillInfo>( 4 );
			// Both lists start with capacity 4, so the loop below adds four empty slots to each.
			msgSkillInfoes_    = new List<SkillInfo>( 4 );

			for( int i = 0; i < skillInfoes_.Capacity; ++i )
			{
				skillInfoes_.Add( new SkillInfo() );
				msgSkillInfoes_.Add( new SkillInfo() );
			}
			statusInfoes_      = new List<StatusInfo>();
			msgStatusInfoes_   = new List<StatusInfo>();
			essenceInfo_       = new StatusInfo();
			msgEssenceInfo_    = new StatusInfo();
			Init();
		}

		public override void Reinitialize( IBattleActor actor )
		{
			base.Reinitialize( actor );

			// メンバ変数初期化
			skillInfoes_.Clear();
			msgSkillInfoes_.Clear();
			// After Clear the capacity is set back to 4, so the loop again adds exactly four fresh
			// slots per list; InitParam runs here rather than Init.
			skillInfoes_.Capacity   = 4;
			msgSkillInfoes_.Capacity    = 4;

			for( int i = 0; i < skillInfoes_.Capacity; ++i )
			{
				skillInfoes_.Add( new SkillInfo() );
				msgSkillInfoes_.Add( new SkillInfo() );
			}
			statusInfoes_.Clear();
			msgStatusInfoes_.Clear();
			essenceInfo_.Clear();
			msgEssenceInfo_.Clear();
			InitParam();
		}

		protected override void SetupMessageDispImpl( Font font, StringBuilder builder, Vector2 canvasSize, float scaleRatio )
		{
			Vector2 offset = Vector2.zero;
			Vector2 drawSize = Vector2.zero;

			if( builder.Length > 0 )
			{
				string text = builder.ToString();
				drawSize = font.GetStringDrawSize( text );
				// The first line is shortened to the canvas width and drawn at the top edge, y
				// being minus half the canvas height.
				text = TimelineDataHelper.GetSizeReducedString( text, drawSize.x, canvasSize.x );
				drawSize = font.GetStringDrawSize( text );
				font.DrawString( text, new Vector2( 0, canvasSize.y * -0.5f ), true );
				offset.y += drawSize.y;

				Vector2 drawSizeOnCanvas = drawSize * scaleRatio;
				// The largest scaled size is kept across calls and starts over from zero whenever
				// the canvas size differs from msgCanvasSize_.
				if( !canvasSize.Equals( msgCanvasSize_ ) )
				{
					msgHpMaxDrawSize_ = Vector2.zero;
				}
				if( drawSizeOnCanvas.x > msgHpMaxDrawSize_.x ) msgHpMaxDrawSize_.x = drawSizeOnCanvas.x;
				if( drawSizeOnCanvas.y > msgHpMaxDrawSize_.y ) msgHpMaxDrawSize_.y = drawSizeOnCanvas.y;
			}			

			// Skill lines come from skillInfoes_; slots with an empty skill ID draw nothing.
			foreach( SkillInfo msgSkillInfo in skillInfoes_ )
			{
				string skillID = msgSkillInfo.skillID;

				if( !string.IsNullOrEmpty( skillID ) )
				{
					builder.Length = 0;

					// スキル名
					SkillData skillData	 = DataLoader.GetData<SkillData>( skillID );
					// Without skill data or an ID, the attack skill's text is shown instead.
					TextObj textObj = skillData != null && skillData.ID != null ? TextMng.GetTextObj( "MES_" + skillData.ID, TextMng.TextSetID.Game ) : TextMng.GetTextObj( "MES_skill_Attack", TextMng.TextSetID.Game );
					// タイムライン文字列変換
					builder.Append( textObj.GetDispText( 0 ) );

					// 空白
					builder.Append( " " );

					// スキル発動ターン数
					int restTurnNum = msgSkillInfo.restTurnNum;

					if ( restTurnNum <= 0 )
					{
						textObj = TextMng.GetTextObj( "MES_Battle_SkillWin_Turn_Ready" );
						builder.Append( textObj.GetDispText( 0 ) );
					}
					else
					{
						textObj = TextMng.GetTextObj( "MES_Battle_SkillWin_Turn_NotReady" );
						// The remaining turn count fills preset slot 0 of the not-ready message; a
						// count of 0 or less shows the ready message.
						parser_.SetPresetText( 0, restTurnNum.ToString() );	// 差し込みツールで「ターン数」設定
						builder.Append( parser_.ParseText( textObj.GetDispText( 0 ) ) );
					}

					// ワイド文字によるオーバーフロー対策
					string text = builder.ToString();
					drawSize = font.GetStringDrawSize( text );
					float textWidth = drawSize.x;
					float maxWidth = canvasSize.x;

					builder.Length = 0;

					// 長さオーバー時処理(ワイド文字注意)
					if( textWidth > maxWidth )
					{
						text = TimelineDataHelper.GetSizeReducedString( text, textWidth, maxWidth );
					}

					builder.Append( text );

					if( builder.Length > 0 )
					{
						string nameString = builder.ToString();
						drawSize = font.GetStringDrawSize( nameString );
						font.DrawString( nameString, new Vector2( 0, canvasSize.y * -0.5f + offset.y ), true );
						// Each line is placed below the previous one by its own draw height.
						offset.y += drawSize.y;
					}
				}
			}
		}

		protected override void SetupStatusDispImpl( bool badStatus, bool goodStatus, ref Vector3 iconBaseOfs, ref Vector3 cursorBad, ref Vector3 cursorGood, ref Vector3 cursorMove, ref bool separate )
		{
			// The skill lines fill the box from its top, so the icons run rightward in a row just
			// above it; with both kinds present the good ones take the row above the bad ones.
			float sizeX = STICON_DISP_SIZE_X * iconScale_;
			float sizeY = STICON_DISP_SIZE_Y * iconScale_;
			iconBaseOfs = new Vector3( ( sizeX - baseDispSize_.x ) * 0.5f, ( sizeY + baseDispSize_.y ) * 0.5f, STICON_OFS_RATIO_Z );
			cursorMove = new Vector3( sizeX, 0.0f, 0.0f );
			separate = badStatus && goodStatus;
			// cursorBad is not assigned, so it keeps the value passed in.
			cursorGood = separate ? new Vector3( 0.0f, sizeY, 0.0f ) : Vector3.zero;
		}

		protected override void SetupMessageStatusDispImpl( Font font, float scaleRatio )
		{
			foreach( StatusInfo msgStatusInfo in statusInfoes_ )
			{
				// Statuses whose remaining turns are int.MaxValue get no number.
				if ( msgStatusInfo.RestTurnNum >= int.MaxValue ) continue;

				string restTurn = "<size=75>" + msgStatusInfo.RestTurnNum.ToString() + "</size>";
				Vector2 drawSize = font.GetStringDrawSize( restTurn );

				// The number ends at the icon's position plus half a 32-unit icon at iconScale_,
				// divided by scaleRatio, with y negated. With DispPos (40, 20), iconScale_ 1,
				// scaleRatio 2 and text width 10, it is drawn at x 18, y -18.
				font.DrawString( restTurn, new Vector2(
					( msgStatusInfo.DispPos.x + ( 32 * iconScale_ ) * 0.5f ) / scaleRatio - drawSize.x,
					-( msgStatusInfo.DispPos.y + ( 32 * iconScale_ ) * 0.5f ) / scaleRatio ), true );
			}
		}
	}

} // namespace
