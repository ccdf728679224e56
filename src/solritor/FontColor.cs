using UnityEngine;

namespace solritor
{
	/// <summary>
	/// フォントの色名. Resolves the parameter of a font colour tag.
	/// </summary>
	public static class FontColor
	{
		/// <summary>
		/// 名前から色を取得する. Accepts the HTML/CSS colour names (case-insensitive, e.g. red,
		/// DimGray, orangered), "Transparency" (fully transparent, text keeps its width) and
		/// "#RRGGBB" or "#RRGGBBAA". Anything else gives alpha -1, which Font reads as "no
		/// colour set".
		/// </summary>
		public static Color GetColorByName( string name )
		{
			if( string.IsNullOrEmpty( name ) ){
				return new Color( 0.0f, 0.0f, 0.0f, -1.0f );
			}
			if( string.Equals( name, "Transparency", System.StringComparison.OrdinalIgnoreCase ) ){
				return new Color( 1.0f, 1.0f, 1.0f, 0.0f );
			}
			uint rgba;
			if( name[0] == '#' && ( name.Length == 7 || name.Length == 9 )
			&&  uint.TryParse( name.Substring( 1 ), System.Globalization.NumberStyles.HexNumber, null, out rgba ) ){
				if( name.Length == 7 ){
					rgba = ( rgba << 8 ) | 0xFF;
				}
				return new Color( ( rgba >> 24 ) / 255.0f, ( ( rgba >> 16 ) & 255 ) / 255.0f, ( ( rgba >> 8 ) & 255 ) / 255.0f, ( rgba & 255 ) / 255.0f );
			}
			System.Drawing.Color c = System.Drawing.Color.FromName( name );
			if( !c.IsKnownColor ){
				return new Color( 0.0f, 0.0f, 0.0f, -1.0f );
			}
			return new Color( c.R / 255.0f, c.G / 255.0f, c.B / 255.0f, c.A / 255.0f );
		}
	}
}
