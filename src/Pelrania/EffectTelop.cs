/*
 * Plays one-off full-screen captions. These are a dungeon-clear and a quest-clear sprite
 * animation, and a town title prefab that stays until TownEnd is called and then fades out. All
 * state is static: while sprite_ is non-null a clear caption is in progress, and every start call
 * returns early. The coroutines run on the EffectManager object found by name, and each releases
 * sprite_ or obj_ when it finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using solritor;
using Sprite = solritor.Sprite;
using Debug = UnityEngine.Debug;

namespace Pelrania
{
public class EffectTelop
{
	private static Sprite	sprite_;				// スプライト.
	/// <summary>
	/// Raised by TownEnd; the town coroutine waits on it before fading.
	/// </summary>
	private static bool		tonwTelopEnd_ = false;	// 町テロップ終了.
	/// <summary>
	/// Current town title instance, destroyed once its fade completes.
	/// </summary>
	private static GameObject	obj_;

	//=========================================================
	//=========================================================
	public static void DungeonClear()
	{
		if( !IsEnd() ) {
			return;
		}

		// Assigned before the coroutine starts, so IsEnd reports busy at once and repeated calls
		// return early.
		sprite_ = new Sprite( 0 );

		GameObject go = GameObject.Find( "EffectManager" );
		if( go ) {
			go.GetComponent<EffectManager>().StartCoroutine( TelopDungeonClear_coroutine() );
		}
	}

	//---------------------------------------------------------
	private static IEnumerator TelopDungeonClear_coroutine()
	{
		sprite_.LoadShare( "result/clear" + ".uss" );
		sprite_.SetAnimNo( "clear_01" );
		sprite_.SetAnimLoop( false );
		sprite_.SetPosZIntervalPerIndex( -0.002f );
		sprite_.SetPos( Vector3.zero );
		sprite_.SetScale( Vector3.one );
		sprite_.SetDisp( true );

		TownSeqObj townSeqObj = SequenceMng.GetTownSeqObj();
		if( townSeqObj != null ) {
			townSeqObj.SetBGMVolume( 0.25f );
		}
		SoundManager.Play( "SD_CLEAR02" );

		// The animation is stepped only if the sprite loaded; otherwise the coroutine goes
		// straight to the fixed wait.
		if( sprite_.IsLoaded() ) {
			while( !sprite_.IsAnimEnd() ) {
				// Advances by a fixed 1.0 per rendered frame, so playback speed follows the frame
				// rate rather than elapsed time.
				sprite_.TickAnim( 1.0f, false );
				sprite_.Update();
				yield return null;
			}
		}
		// Holds the end of the first animation for 1.5 seconds before switching to clear_03.
		yield return new WaitForSeconds( 1.5f );
		sprite_.SetAnimNo( "clear_03" );
		sprite_.SetAnimLoop( false );
		if( sprite_.IsLoaded() ) {
			while( !sprite_.IsAnimEnd() ) {
				sprite_.TickAnim( 1.0f, false );
				sprite_.Update();
				yield return null;
			}
		}

		// Background music stays at a quarter volume until the clear jingle finishes, then returns
		// to full.
		while( SoundManager.IsPlaying( "SD_CLEAR02" ) ) {
			yield return null;
		}
		if( townSeqObj != null ) {
			townSeqObj.SetBGMVolume( 1.0f );
		}

		if( sprite_ != null ) {
			sprite_.PreDestroy();
			sprite_ = null;
		}
	}

	//---------------------------------------------------------
	public static bool IsEnd()
	{
		// True when no clear caption holds sprite_; TownStart checks it as well.
		return ( sprite_ == null ? true : false );
	}

	//=========================================================
	//=========================================================
	public static void QuestClear()
	{
		if( !IsEnd() ) {
			return;
		}

		sprite_ = new Sprite( 0 );

		GameObject go = GameObject.Find( "EffectManager" );
		if( go ) {
			go.GetComponent<EffectManager>().StartCoroutine( TelopQuestClear_coroutine() );
		}
	}

	//---------------------------------------------------------
	private static IEnumerator TelopQuestClear_coroutine()
	{
		sprite_.LoadShare( "result/guild_clear.uss" );
		sprite_.SetAnimNo( "clear_01" );
		sprite_.SetAnimLoop( false );
		sprite_.SetPosZIntervalPerIndex( -0.002f );
		// Unlike the dungeon caption at z 0, this one is placed at z -17.75.
		sprite_.SetPos( new Vector3( 0.0f, 0.0f, -17.75f ) );
		sprite_.SetScale( Vector3.one );
		sprite_.SetDisp( true );

		SoundManager.Play( "SD_CLEAR01" );

		if( sprite_.IsLoaded() ) {
			while( !sprite_.IsAnimEnd() ) {
				sprite_.TickAnim( 1.0f, false );
				sprite_.Update();
				yield return null;
			}
		}
		yield return new WaitForSeconds( 1.5f );
		sprite_.SetAnimNo( "clear_03" );
		sprite_.SetAnimLoop( false );
		if( sprite_.IsLoaded() ) {
			while( !sprite_.IsAnimEnd() ) {
				sprite_.TickAnim( 1.0f, false );
				sprite_.Update();
				yield return null;
			}
		}

		if( sprite_ != null ) {
			sprite_.PreDestroy();
			sprite_ = null;
		}
	}

	//=========================================================
	// 町テロップ表示開始.
	//=========================================================
	public static void TownStart( string townID )
	{
		if( !IsEnd() ) {
			return;
		}
		// Cleared before loading, so a TownEnd left over from an earlier title does not end this
		// one at once.
		tonwTelopEnd_ = false;
		GameObject go = GameObject.Find( "EffectManager" );
		if( go ) {
			// Built from the town ID. For example, an ID of town01 gives
			// town01/title/town01_title_prefab.
			string name = townID + "/title/" + townID + "_title_prefab";
			// The coroutine starts from the load callback, and only when the prefab is found;
			// otherwise the missing name is logged.
			DataLoader.LoadAssetBundleIntoMemory( townID, () => {
				UnityEngine.Object prefab = DataLoader.GetAsset<UnityEngine.Object>( name );
				if( prefab == null ) {
					Debug.Log( "<color=red>" + "EffectTelop: No Prefab " + name + "</color>" );
				}
				else {
					go.GetComponent<EffectManager>().StartCoroutine( TelopTownStart_coroutine( prefab ) );
				}
			} );
		}
	}

	//---------------------------------------------------------
	// 町テロップ表示終了.
	//---------------------------------------------------------
	public static void TownEnd()
	{
		tonwTelopEnd_ = true;
	}

	//---------------------------------------------------------
	// 町テロップコルーチン.
	//---------------------------------------------------------
	private static IEnumerator TelopTownStart_coroutine( UnityEngine.Object prefab )
	{
		obj_ = UnityEngine.Object.Instantiate( prefab ) as GameObject;
		obj_.transform.localPosition = new Vector3( 0.0f, 0.0f, -19.25f );

		float	resoCo = GameConst.GetResolutionRatio();
		float	dpiCo = GameConst.GetDpiRatio();
		// ある解像度の1ピクセルに対して、
		// 実際の端末でサイズを固定する数式
		// x_pixel_size = Screen.width / resolution_x
		// x_world_size = init_size * (dpi / resolution_x)
		// x_set_pixel_size = x_world_size / x_pixel_size
		//                  = init_size * (dpi / resolution_x) / (Screen.width / resolution_x)
		//                  = init_size * (dpi / Screen.width)
		float	s = 100.0f*dpiCo/resoCo*GameConst.scaleByScreenInch;
		obj_.transform.localScale = new Vector3( s, s, 1.0f );

		// The title shows for at least 0.2 seconds, even if TownEnd was already called.
		yield return new WaitForSeconds( 0.2f );

		while( !tonwTelopEnd_ ) {
			yield return null;
		}

		int	count = 1;
		// Fades over 16 frames: alpha is 15/16 on the first frame and 0 on the sixteenth, and then
		// the object is destroyed.
		while( count <= 16 ) {
			SpriteRenderer sp = obj_.GetComponent<SpriteRenderer>();
			sp.color = new Color( 1.0f, 1.0f, 1.0f, 1.0f - ( (float)count/16.0f ) );
			yield return null;
			count++;
		}
		
		UnityEngine.Object.Destroy( obj_ );
		obj_ = null;
	}
}
}
