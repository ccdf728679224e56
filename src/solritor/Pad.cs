using UnityEngine;

namespace solritor
{
	/// <summary>
	/// タッチ入力 (the primary pointer: mouse button 0, or the first touch as Unity maps it).
	/// Points are screen pixels, origin bottom-left. There is no per-frame update: every call reads
	/// Input, and the press and release points are remembered when a call sees the press or
	/// release frame.
	/// </summary>
	public static class Pad
	{
		static Vector2	touchOnPoint_;						// 押した位置
		static Vector2	touchOffPoint_;						// 離した位置

		//-------------------------------------------
		/// <summary>
		/// このフレームで押されたか
		/// </summary>
		public static bool IsTouchOn()
		{
			Sync();
			return Input.GetMouseButtonDown( 0 );
		}

		/// <summary>
		/// このフレームで離されたか
		/// </summary>
		public static bool IsTouchOff()
		{
			Sync();
			return Input.GetMouseButtonUp( 0 );
		}

		/// <summary>
		/// 押されているか
		/// </summary>
		public static bool IsTouched()
		{
			Sync();
			return Input.GetMouseButton( 0 );
		}

		//-------------------------------------------
		/// <summary>
		/// 現在の位置
		/// </summary>
		public static Vector2 GetTouchPoint()
		{
			Sync();
			return CurrentPoint();
		}

		/// <summary>
		/// 押し始めた位置
		/// </summary>
		public static Vector2 GetTouchOnPoint()
		{
			Sync();
			return touchOnPoint_;
		}

		/// <summary>
		/// 離した位置
		/// </summary>
		public static Vector2 GetTouchOffPoint()
		{
			Sync();
			return touchOffPoint_;
		}

		//-------------------------------------------
		static void Sync()
		{
			if( Input.GetMouseButtonDown( 0 ) ){
				touchOnPoint_ = CurrentPoint();
			}
			if( Input.GetMouseButtonUp( 0 ) ){
				touchOffPoint_ = CurrentPoint();
			}
		}

		static Vector2 CurrentPoint()
		{
			Vector3 pos = Input.mousePosition;
			return new Vector2( pos.x, pos.y );
		}
	}
}
