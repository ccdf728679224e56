using System;
using System.Text;

namespace solritor
{
	/// <summary>
	/// Unicode と Shift-JIS (code page 932) の変換
	/// </summary>
	public static class StringSjis
	{
		static Encoding sjis_;

		/// <summary>
		/// The Shift-JIS encoding; unmappable characters become '?'.
		/// </summary>
		public static Encoding Sjis
		{
			get{
				if( sjis_ == null ){
					Encoding.RegisterProvider( CodePagesEncodingProvider.Instance );
					sjis_ = Encoding.GetEncoding( 932 );
				}
				return sjis_;
			}
		}

		/// <summary>
		/// ユニコード文字列をシフトJISに変換する. Converts the first srcLen characters of src.
		/// With sjis null it only measures: sjisLen gets the byte count. Otherwise it writes at
		/// most sjisLen bytes (the whole array when sjisLen is negative), never splitting a
		/// character, and sets sjisLen to the bytes written and srcLen to the characters used.
		/// No terminator is written.
		/// </summary>
		public static void ConvertUnicodeToSjis( byte[] sjis, ref int sjisLen, string src, ref int srcLen )
		{
			int n = ( src == null ) ? 0 : Math.Clamp( srcLen, 0, src.Length );
			if( sjis == null ){
				sjisLen = ( n > 0 ) ? Sjis.GetByteCount( src.ToCharArray( 0, n ) ) : 0;
				srcLen = n;
				return;
			}
			int cap = ( sjisLen >= 0 ) ? Math.Min( sjisLen, sjis.Length ) : sjis.Length;
			int charsUsed = 0, bytesUsed = 0;
			bool completed;
			try{
				if( n > 0 && cap > 0 ){
					Sjis.GetEncoder().Convert( src.ToCharArray( 0, n ), 0, n, sjis, 0, cap, true, out charsUsed, out bytesUsed, out completed );
				}
			}catch( ArgumentException ){
				// Thrown when not even the first character fits: nothing is written.
			}
			sjisLen = bytesUsed;
			srcLen = charsUsed;
		}
	}
}
