/*
 * Defines fixed-layout header records for a block-structured binary format and fills each one from
 * a byte array. Every constructor reads its fields in declaration order through Converter, sharing
 * one offset that starts at 0 relative to startPos, so field order must match the byte layout.
 * Each static SizeOf is the byte count its constructor consumes, and callers add it to a position
 * to reach whatever follows the header. A file header gives a block count, and each block opens
 * with the type and size pair that NNS_COMMON_HEADER reads.
 */
using System;
using UnityEngine;

namespace solritor
{
	//---------------------------------------------------------
	// NNSFileHeader.defined
	//---------------------------------------------------------
    public struct NNS_FILE_HEADER
    {
        /// <summary>
        /// Four-byte identifier at the very start of the data; Obj compares it with a format
        /// constant to decide which extra checks apply.
        /// </summary>
        public uint     FormatID;
        public ushort   ByteOrderMark;
        public ushort   FormatVersion;
        public uint     FileSize;
        public ushort   HeaderSize;
        /// <summary>
        /// Number of blocks after the header; Obj's block search loops at most this many times.
        /// </summary>
        public ushort   DataBlocks;


        /// <summary>
        /// Reads 4+2+2+4+2+2 = 16 bytes from startPos; BitConverter throws if fewer bytes remain
        /// than a field needs.
        /// </summary>
        public NNS_FILE_HEADER( byte[] bytes, int startPos = 0 )
        {
            int offset = 0;
            FormatID      = Converter.GetUInt(bytes, startPos, ref offset);
            ByteOrderMark = Converter.GetUShort(bytes, startPos, ref offset);
            FormatVersion = Converter.GetUShort(bytes, startPos, ref offset);
            FileSize      = Converter.GetUInt(bytes, startPos, ref offset);
            HeaderSize    = Converter.GetUShort(bytes, startPos, ref offset);
            DataBlocks    = Converter.GetUShort(bytes, startPos, ref offset);
        }

        /// <summary>
        /// Must stay equal to the 16 bytes read above, because Obj starts its block walk at this
        /// offset; a layout change without this number would misplace every block.
        /// </summary>
        public static int SizeOf { get { return 16; } }
    }

	//---------------------------------------------------------
	// UASFileHeader.defined
	//---------------------------------------------------------
    public struct UAS_FILE_HEADER
    {
        public uint     FormatID;
        public ushort   ByteOrderMark;
        public ushort   FormatVersion;
        public uint     FileSize;
        public ushort   HeaderSize;
        public ushort   DataBlocks;


        /// <summary>
        /// Same field layout and the same 16-byte count as NNS_FILE_HEADER, read the same way.
        /// </summary>
        public UAS_FILE_HEADER( byte[] bytes, int startPos = 0 )
        {
            int offset = 0;
            FormatID      = Converter.GetUInt(bytes, startPos, ref offset);
            ByteOrderMark = Converter.GetUShort(bytes, startPos, ref offset);
            FormatVersion = Converter.GetUShort(bytes, startPos, ref offset);
            FileSize      = Converter.GetUInt(bytes, startPos, ref offset);
            HeaderSize    = Converter.GetUShort(bytes, startPos, ref offset);
            DataBlocks    = Converter.GetUShort(bytes, startPos, ref offset);
        }

        public static int SizeOf { get { return 16; } }
    }

	//---------------------------------------------------------
	// NNSCommonHeader.defined
	//---------------------------------------------------------
    public struct NNS_COMMON_HEADER
    {
        /// <summary>
        /// Type tag and byte size that open every block. Obj steps from one block to the next by
        /// BlockSize rounded up to a multiple of 4, so the size spans the whole block, not just
        /// this header.
        /// </summary>
        public uint BlockType;
        public uint BlockSize;

        public NNS_COMMON_HEADER( byte[] bytes, int startPos = 0 )
        {
            int offset = 0;
            BlockType = Converter.GetUInt( bytes, startPos, ref offset );
            BlockSize = Converter.GetUInt( bytes, startPos, ref offset );
        }

        /// <summary>
        /// Two 4-byte fields make 8, which is also the prefix length shared by every block header
        /// below.
        /// </summary>
        public static int SizeOf { get { return 8; } }
    }

	//---------------------------------------------------------
	// NCLPaletteHeader.defined
	//---------------------------------------------------------
    public struct NNS_PALETTE_HEADER
    {
        public uint BlockType;
        public uint BlockSize;
        public uint PaletteSize;      // パレットデータサイズ [byte]

        /// <summary>
        /// Reads 3 × 4 = 12 bytes: the common type and size pair, then the palette size.
        /// </summary>
        public NNS_PALETTE_HEADER( byte[] bytes, int startPos = 0 )
        {
            int offset = 0;
            BlockType         = Converter.GetUInt( bytes, startPos, ref offset );
            BlockSize         = Converter.GetUInt( bytes, startPos, ref offset );
            PaletteSize       = Converter.GetUInt( bytes, startPos, ref offset );
        }

        public static int SizeOf { get { return 12; } }
    }

	//---------------------------------------------------------
	// NANKCGCharacterHeader.defined
	//---------------------------------------------------------
    public struct NNS_NCG_CHARACTER_HEADER
    {
        public uint BlockType;
        public uint BlockSize;
        public uint CharWidth;
        public uint CharHeight;
        public uint BitMode;

        /// <summary>
        /// Five 4-byte fields, so the constructor consumes the 20 bytes that SizeOf returns.
        /// </summary>
        public NNS_NCG_CHARACTER_HEADER( byte[] bytes, int startPos = 0 )
        {
            int offset = 0;
            BlockType         = Converter.GetUInt( bytes, startPos, ref offset );
            BlockSize         = Converter.GetUInt( bytes, startPos, ref offset );
            CharWidth         = Converter.GetUInt( bytes, startPos, ref offset );
            CharHeight        = Converter.GetUInt( bytes, startPos, ref offset );
            BitMode           = Converter.GetUInt( bytes, startPos, ref offset );
        }

        public static int SizeOf { get { return 20; } }
    }

	//---------------------------------------------------------
	// NANKCGAttributeHeader.defined
	//---------------------------------------------------------
    public struct NNS_NCG_ATTRIBUTE_HEADER
    {
        public uint BlockType;
        public uint BlockSize;
        public uint CharWidth;        // キャラクタ横幅 [byte]
        public uint CharHeight;       // キャラクタ縦幅 [byte]

        /// <summary>
        /// Four 4-byte fields, 16 bytes in all.
        /// </summary>
        public NNS_NCG_ATTRIBUTE_HEADER( byte[] bytes, int startPos = 0 )
        {
            int offset = 0;
            BlockType         = Converter.GetUInt( bytes, startPos, ref offset );
            BlockSize         = Converter.GetUInt( bytes, startPos, ref offset );
            CharWidth         = Converter.GetUInt( bytes, startPos, ref offset );
            CharHeight        = Converter.GetUInt( bytes, startPos, ref offset );
        }

        public static int SizeOf { get { return 16; } }
    }

	//---------------------------------------------------------
	// NANKCGLinkHeader.defined
	//---------------------------------------------------------
    public struct NNS_NCG_LINK_HEADER
    {
        public uint BlockType;
        public uint BlockSize;

        /// <summary>
        /// Reads only the common pair; Obj reads the data after these 8 bytes itself, starting at
        /// the block offset plus SizeOf.
        /// </summary>
        public NNS_NCG_LINK_HEADER( byte[] bytes, int startPos = 0 )
        {
            int offset = 0;
            BlockType   = Converter.GetUInt( bytes, startPos, ref offset );
            BlockSize   = Converter.GetUInt( bytes, startPos, ref offset );
        }

        public static int SizeOf { get { return 8; } }
    }

	//---------------------------------------------------------
	// NANKCLPaletteHeader.defined
	//---------------------------------------------------------
    public struct NNS_NCL_PALETTE_HEADER
    {
        public uint BlockType;
        public uint BlockSize;
        public uint PaletteColorNumber;   // 一本のパレットが持つ色数
        public uint PaletteNumber;        // パレットの総数

        /// <summary>
        /// Four 4-byte fields; SizeOf counts these 16 header bytes only, not the colour data
        /// described by the two counts.
        /// </summary>
        public NNS_NCL_PALETTE_HEADER( byte[] bytes, int startPos = 0 )
        {
            int offset = 0;
            BlockType         = Converter.GetUInt( bytes, startPos, ref offset );
            BlockSize         = Converter.GetUInt( bytes, startPos, ref offset );
            PaletteColorNumber= Converter.GetUInt( bytes, startPos, ref offset );
            PaletteNumber     = Converter.GetUInt( bytes, startPos, ref offset );
        }

        public static int SizeOf { get { return 16; } }
    }

	//---------------------------------------------------------
	// NCEMappingHeader.defined
	//---------------------------------------------------------
    public struct NNS_NCE_MAPPING_HEADER
    {
        public uint BlockType;
        public uint BlockSize;
        public uint MappingMode;          // マッピングモード
        public uint CompressionMode;      // 圧縮

        /// <summary>
        /// Reads 16 bytes; the mapping and compression modes are kept as raw numbers with no range
        /// check.
        /// </summary>
        public NNS_NCE_MAPPING_HEADER( byte[] bytes, int startPos = 0 )
        {
            int offset = 0;
            BlockType         = Converter.GetUInt( bytes, startPos, ref offset );
            BlockSize         = Converter.GetUInt( bytes, startPos, ref offset );
            MappingMode       = Converter.GetUInt( bytes, startPos, ref offset );
            CompressionMode   = Converter.GetUInt( bytes, startPos, ref offset );
        }

        public static int SizeOf { get { return 16; } }
    }
}
