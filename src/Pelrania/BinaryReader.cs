/*
 * Wraps System.IO.BinaryReader over an in-memory byte array to read little-endian integers, floats
 * and length-prefixed strings, and to move the read position absolutely, relatively or to an
 * alignment boundary.
 */
using System.Text;

namespace Pelrania {
	public class BinaryReader {
		private System.IO.BinaryReader _reader;

		public BinaryReader(byte[] bytes) {
			_reader = new System.IO.BinaryReader(new System.IO.MemoryStream(bytes));
		}

		public ulong ReadU64() {
			return _reader.ReadUInt64();
		}

		public uint ReadU32() {
			return _reader.ReadUInt32();
		}

		public ushort ReadU16() {
			return _reader.ReadUInt16();
		}

		public long ReadS64() {
			return _reader.ReadInt64();
		}

		public int ReadS32() {
			return _reader.ReadInt32();
		}

		public short ReadS16() {
			return _reader.ReadInt16();
		}

		public sbyte ReadS8() {
			return _reader.ReadSByte();
		}

		public double ReadDouble() {
			return _reader.ReadDouble();
		}

		public float ReadFloat() {
			return _reader.ReadSingle();
		}

		public string ReadStringData()
		{
			int length = this.ReadU16();
			// Reads a 16-bit length, then that many bytes as ASCII, and trims trailing NUL
			// characters. A zero length returns null, not an empty string.
			return length > 0 ? Encoding.ASCII.GetString(_reader.ReadBytes(length)).TrimEnd(new char[1]) : null;
		}

		public long GetPosition() {
			return _reader.BaseStream.Position;
		}
		public void SetPosition(long position) {
			_reader.BaseStream.Position = position;
		}
		public void Seek(long position) {
			_reader.BaseStream.Seek(position, System.IO.SeekOrigin.Current);
		}
		public void SeekToPosition(long position) {
			_reader.BaseStream.Seek(position, System.IO.SeekOrigin.Begin);
		}
		public void SeekToAlignment(int align) {
			long pos = 0;
			// Moves forward to the next multiple of align. For example, at position 13 with align
			// 4, (4 - 1) % 4 = 3, so it moves to 16. At 16 the result is 0 and it stays put.
			pos = (align - _reader.BaseStream.Position % align) % align;
			Seek(pos);
		}
	}
}
