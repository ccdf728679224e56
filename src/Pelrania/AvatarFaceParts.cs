/*
 * Static lookup between a part type, its part number and its net name. GetPartsNum gives the list
 * length per type. GetNetNameByPartsNo builds the name from a fixed table or a numbered pattern,
 * and GetPartsNoByNetName reverses it by trying every number. Left and right parts, and front and
 * back hair, take the same number, so one stored value drives both halves of a pair.
 */
using UnityEngine;

namespace Pelrania
{
	//========================================================================
	// アバター顔パーツ情報
	// Part numbers (the AFLFaceData values) against the names the server stores in the avatar
	// table, which are also the art names under avatar/face/. Counts follow AFLDef.
	//========================================================================
	public static class AvatarFaceParts
	{
		public enum PARTS_TYPE
		{
			FACELINE = 0,
			HAIR_F,
			HAIR_B,
			EYEBROW_L,
			EYEBROW_R,
			EYE_L,
			EYE_R,
			NOSE,
			MOUTH,
			ACCESSORY,
			NUM,
		};

		/// <summary>
		/// Skin and hair colours, indexed by FacelineColor and HairColor (0..7).
		/// </summary>
		public static readonly Color[] g_facelineColors = {
			new Color( 1.00f, 0.89f, 0.80f ), new Color( 1.00f, 0.84f, 0.71f ), new Color( 0.96f, 0.78f, 0.62f ), new Color( 0.90f, 0.70f, 0.55f ),
			new Color( 0.80f, 0.60f, 0.45f ), new Color( 0.66f, 0.48f, 0.35f ), new Color( 0.52f, 0.37f, 0.27f ), new Color( 0.85f, 0.90f, 1.00f ),
		};
		/// <summary>
		/// Same index rule as g_facelineColors. AvatarEditFace puts these on its swatches in hair
		/// mode.
		/// </summary>
		public static readonly Color[] g_hairColors = {
			new Color( 0.20f, 0.16f, 0.14f ), new Color( 0.45f, 0.30f, 0.18f ), new Color( 0.75f, 0.55f, 0.30f ), new Color( 0.95f, 0.85f, 0.55f ),
			new Color( 0.70f, 0.25f, 0.15f ), new Color( 0.85f, 0.85f, 0.85f ), new Color( 0.30f, 0.40f, 0.75f ), new Color( 0.40f, 0.65f, 0.35f ),
		};

		/// <summary>
		/// Indexed by part number. The range check uses the count from AFLDef, not the length of
		/// this table.
		/// </summary>
		static readonly string[] g_faceNames = { "face_oval_01", "face_oval_02", "face_round_01", "face_round_02", "face_square_01", "face_square_02" };
		static readonly string[] g_accessoryNames = { "ear001", "ear002", "ear003", "hige001", "hige002", "hige003", "hige004", "scar001", "scar002", "tatto001", "tatto002", "teak001", "teak002" };

		//------------------------------------------------------------------------
		// 種類ごとのパーツ数
		//------------------------------------------------------------------------
		public static int GetPartsNum( PARTS_TYPE type )
		{
			switch( type )
			{
			case PARTS_TYPE.FACELINE:	return (int)AFLDef.FacelineType_Num;
			case PARTS_TYPE.HAIR_F:
			case PARTS_TYPE.HAIR_B:		return (int)AFLDef.HairType_Num;
			case PARTS_TYPE.EYEBROW_L:
			case PARTS_TYPE.EYEBROW_R:	return (int)AFLDef.EyebrowType_Num;
			case PARTS_TYPE.EYE_L:
			case PARTS_TYPE.EYE_R:		return (int)AFLDef.EyeType_Num;
			case PARTS_TYPE.NOSE:		return (int)AFLDef.NoseType_Num;
			case PARTS_TYPE.MOUTH:		return (int)AFLDef.MouthType_Num;
			case PARTS_TYPE.ACCESSORY:	return (int)AFLDef.AccessoryType_Num;
			}
			// Types with no count, NUM included, report zero parts, which puts every part number
			// out of range.
			return 0;
		}

		//------------------------------------------------------------------------
		// パーツ番号→通信名（範囲外は空文字）
		//------------------------------------------------------------------------
		public static string GetNetNameByPartsNo( PARTS_TYPE type, int partsNo )
		{
			// An out-of-range number gives an empty name, and AvatarFacePrefab treats an empty
			// name as an empty slot.
			if( partsNo < 0 || partsNo >= GetPartsNum( type ) ) return string.Empty;
			switch( type )
			{
			case PARTS_TYPE.FACELINE:	return g_faceNames[ partsNo ];
			// Example: part 3 gives hair_03_front and hair_03_back.
			case PARTS_TYPE.HAIR_F:		return "hair_" + partsNo.ToString( "00" ) + "_front";
			case PARTS_TYPE.HAIR_B:		return "hair_" + partsNo.ToString( "00" ) + "_back";
			case PARTS_TYPE.EYEBROW_L:
			// Names are 1-based with three digits, so part 0 is eyeblow_001. Both sides share the
			// name.
			case PARTS_TYPE.EYEBROW_R:	return "eyeblow_" + ( partsNo + 1 ).ToString( "000" );
			case PARTS_TYPE.EYE_L:
			// The eye art skips one number (eye_021 is in use with 20 types); eye_020 is taken
			// as the missing one.
			case PARTS_TYPE.EYE_R:		return "eye_" + ( partsNo + ( ( partsNo >= 19 )? 2 : 1 ) ).ToString( "000" );
			case PARTS_TYPE.NOSE:		return "nose_" + ( partsNo + 1 ).ToString( "000" );
			case PARTS_TYPE.MOUTH:		return "mouth_" + ( partsNo + 1 ).ToString( "000" );
			case PARTS_TYPE.ACCESSORY:	return g_accessoryNames[ partsNo ];
			}
			return string.Empty;
		}

		//------------------------------------------------------------------------
		// 通信名→パーツ番号（見つからなければ 0）
		//------------------------------------------------------------------------
		public static int GetPartsNoByNetName( PARTS_TYPE type, string netName )
		{
			int num = GetPartsNum( type );
			for( int i = 0; i < num; ++i )
			{
				// Linear search through every number. An unknown or empty name falls through to 0,
				// which can't be told apart from a real part 0.
				if( GetNetNameByPartsNo( type, i ) == netName ) return i;
			}
			return 0;
		}
	}
}
