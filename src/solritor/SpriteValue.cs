using System.Globalization;

namespace solritor
{
	/// <summary>
	/// 形状依存の値. Holds one of string, int, float, bool, hash (SpriteHashElem[]) or array
	/// (SpriteValue[]), as read from an animation key.
	/// </summary>
	public class SpriteValue
	{
		object	value_;								// 値

		//-------------------------------------------
		// コンストラクタ/デストラクタ
		//-------------------------------------------
		public SpriteValue( string value )				{ value_ = value; }
		public SpriteValue( int value )					{ value_ = value; }
		public SpriteValue( float value )				{ value_ = value; }
		public SpriteValue( bool value )				{ value_ = value; }
		public SpriteValue( SpriteHashElem[] value )	{ value_ = value; }
		public SpriteValue( SpriteValue[] value )		{ value_ = value; }

		//-------------------------------------------
		/// <summary>
		/// 前削除. Releases nested values too; a second call does nothing more.
		/// </summary>
		public void PreDestroy()
		{
			SpriteHashElem[] hash = value_ as SpriteHashElem[];
			if( hash != null ){
				for( int i = 0; i < hash.Length; ++i ){
					if( hash[i] != null && hash[i].Value != null ){
						hash[i].Value.PreDestroy();
					}
				}
			}
			SpriteValue[] arr = value_ as SpriteValue[];
			if( arr != null ){
				for( int i = 0; i < arr.Length; ++i ){
					if( arr[i] != null ){
						arr[i].PreDestroy();
					}
				}
			}
			value_ = null;
		}

		//-------------------------------------------
		/// <summary>
		/// クローンを作成する. Hash and array values are copied deeply; null entries stay null.
		/// </summary>
		public SpriteValue Clone()
		{
			SpriteValue dest = new SpriteValue( 0 );
			dest.value_ = value_;
			SpriteHashElem[] hash = value_ as SpriteHashElem[];
			if( hash != null ){
				SpriteHashElem[] h = new SpriteHashElem[hash.Length];
				for( int i = 0; i < hash.Length; ++i ){
					if( hash[i] != null ){
						h[i] = new SpriteHashElem();
						h[i].Key = hash[i].Key;
						h[i].Value = hash[i].Value != null ? hash[i].Value.Clone() : null;
					}
				}
				dest.value_ = h;
			}
			SpriteValue[] arr = value_ as SpriteValue[];
			if( arr != null ){
				SpriteValue[] a = new SpriteValue[arr.Length];
				for( int i = 0; i < arr.Length; ++i ){
					a[i] = arr[i] != null ? arr[i].Clone() : null;
				}
				dest.value_ = a;
			}
			return dest;
		}

		//-------------------------------------------
		/// <summary>
		/// 数値として取得する. int and float as is, bool as 1 or 0, a string parsed as an
		/// invariant-culture number; anything else (hash, array, unparsable text) gives 0.
		/// </summary>
		public float GetValueFloat()
		{
			if( value_ is float ){ return (float)value_; }
			if( value_ is int ){ return (int)value_; }
			if( value_ is bool ){ return (bool)value_ ? 1.0f : 0.0f; }
			float ret;
			if( value_ is string && float.TryParse( (string)value_, NumberStyles.Float, CultureInfo.InvariantCulture, out ret ) ){
				return ret;
			}
			return 0.0f;
		}

		//-------------------------------------------
		/// <summary>
		/// 文字列として取得する. Numbers and bools are formatted in the invariant culture; hash
		/// and array values give null.
		/// </summary>
		public string GetValueString()
		{
			if( value_ is string ){ return (string)value_; }
			if( value_ is float ){ return ((float)value_).ToString( CultureInfo.InvariantCulture ); }
			if( value_ is int || value_ is bool ){ return value_.ToString(); }
			return null;
		}

		//-------------------------------------------
		/// <summary>
		/// ハッシュ値を取得する. Null when the value is not a hash.
		/// </summary>
		public SpriteHashElem[] GetHashValue()
		{
			return value_ as SpriteHashElem[];
		}
	}

	/// <summary>
	/// ハッシュ値の要素
	/// </summary>
	public class SpriteHashElem
	{
		public string		Key;					// キー
		public SpriteValue	Value;					// 値
	}
}
