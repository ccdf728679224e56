/*
 * Reads numbers out of a byte array. Each Get method converts the bytes at startPos + offset with
 * System.BitConverter, in the machine's byte order, then moves the caller's offset on by the width
 * read (4, 2 or 1). A chain of calls sharing one offset therefore walks a packed record field by
 * field.
 */
using UnityEngine;

namespace solritor
{
/// <summary>
/// byte型配列から数値型変数を得るための機能を提供します。
/// </summary>
public sealed class Converter
{
	public Converter()
	{ }

	public static uint GetUInt( byte[] bytes, int startPos, ref int offset )
	{
		uint ret = System.BitConverter.ToUInt32( bytes, startPos + offset );
		offset += 4;
		return ret;
	}

	public static ushort GetUShort( byte[] bytes, int startPos, ref int offset )
	{
		ushort ret = System.BitConverter.ToUInt16( bytes, startPos + offset );
		offset += 2;
		return ret;
	}

	public static int GetInt( byte[] bytes, int startPos, ref int offset )
	{
		int ret = System.BitConverter.ToInt32( bytes, startPos + offset );
		offset += 4;
		return ret;
	}

	public static short GetShort( byte[] bytes, int startPos, ref int offset )
	{
		short ret = System.BitConverter.ToInt16( bytes, startPos + offset );
		offset += 2;
		return ret;
	}

	public static float GetFloat( byte[] bytes, int startPos, ref int offset )
	{
		float ret = System.BitConverter.ToSingle( bytes, startPos + offset );
		offset += 4;
		return ret;
	}

	public static byte GetByte( byte[] bytes, int startPos, ref int offset )
	{
		byte ret = bytes[ startPos + offset ];
		offset += 1;
		return ret;
	}

	/// <summary>
	/// Takes no offset and advances none; BitConverter.ToString turns every byte from startPos to
	/// the array's end into hex text.
	/// </summary>
	public static string GetString( byte[] bytes, int startPos )
	{
		return System.BitConverter.ToString( bytes, startPos );
	}
}
}
