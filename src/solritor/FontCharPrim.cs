namespace solritor
{
	/// <summary>
	/// フォントセル情報. One 10-byte record of the font cell table: character code (Shift-JIS,
	/// one or two bytes packed into 16 bits), then the glyph's top-left x, y and width, height in
	/// texture pixels; each field a little-endian ushort. Records are sorted by code.
	/// </summary>
	public class FONT_CHAR_PRIM
	{
		public int		charCode;					// 文字コード
		public float	posX;						// 左上X [pixel]
		public float	posY;						// 左上Y [pixel]
		public float	sizeX;						// 幅 [pixel]
		public float	sizeY;						// 高さ [pixel]

		byte[]			data_;						// セルテーブル

		/// <summary>
		/// セルテーブルを設定する (the array is kept, not copied)
		/// </summary>
		public void SetData( byte[] data )
		{
			data_ = data;
		}

		/// <summary>
		/// 指定バイト位置のレコードを読み込む
		/// </summary>
		public void Seek( int pos )
		{
			int offset = 0;
			charCode	= Converter.GetUShort( data_, pos, ref offset );
			posX		= Converter.GetUShort( data_, pos, ref offset );
			posY		= Converter.GetUShort( data_, pos, ref offset );
			sizeX		= Converter.GetUShort( data_, pos, ref offset );
			sizeY		= Converter.GetUShort( data_, pos, ref offset );
		}
	}
}
