/*
 * Fixed-layout readers for the cell and animation blocks. Each struct's constructor reads its
 * fields in declaration order from a byte array starting at startPos, and its static SizeOf tells
 * a caller how far to step to the next record. A cell block is read as a header, then for each
 * cell a prim followed by its OAM entries. An animation block is read the same way, as a header
 * and then for each animation a prim followed by its keys. The constructors check neither
 * BlockType nor any count, and the structs hold nothing beyond their fields.
 */
namespace solritor
{
	// Blocks of the UCE cell/animation file read by solritor.Obj. The block headers start at the
	// block's common header (BlockType, BlockSize) as found by Obj.SearchBlock; prims and keys
	// follow their header back to back. All fields are little-endian.

	//---------------------------------------------------------
	// UCECellHeader.defined
	//---------------------------------------------------------
    public struct UAS_UCE_CELL_HEADER
    {
        public uint BlockType;
        public uint BlockSize;
        public uint Cells;                // セル数

        public UAS_UCE_CELL_HEADER( byte[] bytes, int startPos = 0 )
        {
            // offset counts bytes from startPos and goes by ref into each Converter call in turn,
            // so the order of these reads is the byte order of the record; reordering them changes
            // the layout read.
            int offset = 0;
            BlockType   = Converter.GetUInt( bytes, startPos, ref offset );
            BlockSize   = Converter.GetUInt( bytes, startPos, ref offset );
            Cells       = Converter.GetUInt( bytes, startPos, ref offset );
        }

        /// <summary>
        /// SizeOf is a fixed number, not taken from offset: three 4-byte uints make 12. A field
        /// added to the constructor must be added here too.
        /// </summary>
        public static int SizeOf { get { return 12; } }
    }

	//---------------------------------------------------------
	// UCECellPrim.defined (one per cell, followed by OBJs OAM entries)
	//---------------------------------------------------------
    public struct UAS_UCE_CELL_PRIM
    {
        /// <summary>
        /// This is the count of UAS_UCE_CELL_OAM records that follow this prim. A cell with 3 of
        /// them takes 4 + 3 × 16 = 52 bytes before the next prim.
        /// </summary>
        public uint OBJs;                 // OAM数

        public UAS_UCE_CELL_PRIM( byte[] bytes, int startPos = 0 )
        {
            int offset = 0;
            OBJs        = Converter.GetUInt( bytes, startPos, ref offset );
        }

        public static int SizeOf { get { return 4; } }
    }

	//---------------------------------------------------------
	// UCECellOAM.defined (one quad: offset from the cell origin, size, texture position, flips)
	//---------------------------------------------------------
    public struct UAS_UCE_CELL_OAM
    {
        /// <summary>
        /// The positions are signed, so a quad can sit left of or above the cell origin; the sizes
        /// and texture positions are unsigned.
        /// </summary>
        public short  PositionX;
        public short  PositionY;
        public ushort SizeX;
        public ushort SizeY;
        public ushort CharPositionX;      // テクスチャ内の位置 [pixel]
        public ushort CharPositionY;
        public ushort HFlip;              // 0以外で反転
        public ushort VFlip;

        public UAS_UCE_CELL_OAM( byte[] bytes, int startPos = 0 )
        {
            int offset = 0;
            PositionX     = Converter.GetShort( bytes, startPos, ref offset );
            PositionY     = Converter.GetShort( bytes, startPos, ref offset );
            SizeX         = Converter.GetUShort( bytes, startPos, ref offset );
            SizeY         = Converter.GetUShort( bytes, startPos, ref offset );
            CharPositionX = Converter.GetUShort( bytes, startPos, ref offset );
            CharPositionY = Converter.GetUShort( bytes, startPos, ref offset );
            HFlip         = Converter.GetUShort( bytes, startPos, ref offset );
            VFlip         = Converter.GetUShort( bytes, startPos, ref offset );
        }

        /// <summary>
        /// Two shorts and six ushorts at 2 bytes each give 8 × 2 = 16.
        /// </summary>
        public static int SizeOf { get { return 16; } }
    }

	//---------------------------------------------------------
	// UCEAnimHeader.defined
	//---------------------------------------------------------
    public struct UAS_UCE_ANIM_HEADER
    {
        public uint BlockType;
        public uint BlockSize;
        public uint Anims;                // アニメ数

        public UAS_UCE_ANIM_HEADER( byte[] bytes, int startPos = 0 )
        {
            int offset = 0;
            BlockType   = Converter.GetUInt( bytes, startPos, ref offset );
            BlockSize   = Converter.GetUInt( bytes, startPos, ref offset );
            Anims       = Converter.GetUInt( bytes, startPos, ref offset );
        }

        /// <summary>
        /// Same 12-byte shape as the cell header: three uints.
        /// </summary>
        public static int SizeOf { get { return 12; } }
    }

	//---------------------------------------------------------
	// UCEAnimPrim.defined (one per animation, followed by Keys key entries)
	//---------------------------------------------------------
    public struct UAS_UCE_ANIM_PRIM
    {
        /// <summary>
        /// This is the count of UAS_UCE_ANIM_KEY records that follow this prim. An animation with 4
        /// keys spans 4 + 4 × 20 = 84 bytes before the next prim.
        /// </summary>
        public uint Keys;                 // キー数

        public UAS_UCE_ANIM_PRIM( byte[] bytes, int startPos = 0 )
        {
            int offset = 0;
            Keys        = Converter.GetUInt( bytes, startPos, ref offset );
        }

        public static int SizeOf { get { return 4; } }
    }

	//---------------------------------------------------------
	// UCEAnimKey.defined
	//---------------------------------------------------------
    public struct UAS_UCE_ANIM_KEY
    {
        public ushort WaitFrames;         // 表示フレーム数 (Obj rewrites it as a running total)
        public ushort CellIndex;
        public short  CellTranslocateX;
        public short  CellTranslocateY;
        /// <summary>
        /// The three affine parameters are read as 4-byte floats, unlike the 2-byte integers before
        /// them.
        /// </summary>
        public float  CellAffineParamRot; // [deg]
        public float  CellAffineParamScaleX;
        public float  CellAffineParamScaleY;

        public UAS_UCE_ANIM_KEY( byte[] bytes, int startPos = 0 )
        {
            int offset = 0;
            WaitFrames            = Converter.GetUShort( bytes, startPos, ref offset );
            CellIndex             = Converter.GetUShort( bytes, startPos, ref offset );
            CellTranslocateX      = Converter.GetShort( bytes, startPos, ref offset );
            CellTranslocateY      = Converter.GetShort( bytes, startPos, ref offset );
            CellAffineParamRot    = Converter.GetFloat( bytes, startPos, ref offset );
            CellAffineParamScaleX = Converter.GetFloat( bytes, startPos, ref offset );
            CellAffineParamScaleY = Converter.GetFloat( bytes, startPos, ref offset );
        }

        /// <summary>
        /// Two ushorts and two shorts (8 bytes) plus three 4-byte floats (12 bytes) make 20.
        /// </summary>
        public static int SizeOf { get { return 20; } }
    }
}
