using UnityEngine;

namespace solritor
{
	/// <summary>
	/// 汎用処理
	/// </summary>
	public static class Util
	{
		//-------------------------------------------
		/// <summary>
		/// 文字列のハッシュ値 (32-bit FNV-1a over the UTF-16 code units). Stable across runs and
		/// platforms; null hashes like the empty string.
		/// </summary>
		public static uint GetStrHash( string str )
		{
			uint hash = 2166136261u;
			if( str != null ){
				for( int i = 0; i < str.Length; ++i ){
					hash = ( hash ^ str[i] ) * 16777619u;
				}
			}
			return hash;
		}

		//-------------------------------------------
		/// <summary>
		/// レイヤーを子孫まで設定する
		/// </summary>
		public static void SetLayer( GameObject obj, int layer )
		{
			obj.layer = layer;
			Transform trans = obj.transform;
			for( int i = 0; i < trans.childCount; ++i ){
				SetLayer( trans.GetChild( i ).gameObject, layer );
			}
		}

		//-------------------------------------------
		/// <summary>
		/// スプライトのα値を子孫まで設定する. Every SpriteRenderer in the hierarchy keeps its
		/// colour and takes the given alpha.
		/// </summary>
		public static void SetSpriteAlphaImpl( GameObject obj, float alpha )
		{
			SetSpriteAlphaImpl( obj.transform, alpha );
		}

		public static void SetSpriteAlphaImpl( Transform trans, float alpha )
		{
			SpriteRenderer renderer = trans.GetComponent<SpriteRenderer>();
			if( renderer ){
				Color color = renderer.color;
				color.a = alpha;
				renderer.color = color;
			}
			for( int i = 0; i < trans.childCount; ++i ){
				SetSpriteAlphaImpl( trans.GetChild( i ), alpha );
			}
		}

		//-------------------------------------------
		/// <summary>
		/// シフトJISでのバイト数 (half-width 1, full-width 2); null counts 0.
		/// </summary>
		public static int GetStrSjisLength( string str )
		{
			return string.IsNullOrEmpty( str ) ? 0 : StringSjis.Sjis.GetByteCount( str );
		}

		//-------------------------------------------
		/// <summary>
		/// 全角数字を半角数字にする (０-９ to 0-9); other characters are kept, null stays null.
		/// </summary>
		public static string StrConvNarrowNum( string str )
		{
			if( str == null ){
				return null;
			}
			char[] chars = str.ToCharArray();
			for( int i = 0; i < chars.Length; ++i ){
				if( chars[i] >= '\uFF10' && chars[i] <= '\uFF19' ){
					chars[i] = (char)( chars[i] - '\uFF10' + '0' );
				}
			}
			return new string( chars );
		}
	}
}
