/*
 * Holds a bit-packed town collision grid as a singleton made by Create and released by Destroy.
 * Load reads two little-endian 32-bit sizes, then one bit per cell, eight cells per byte, row by
 * row, and repacks the bits so each uint covers an 8-column by 4-row block, with rows flipped
 * vertically. IsAtari maps coordinates centred on the grid's middle to one bit and reports whether
 * it is clear.
 */
using UnityEngine;

namespace Pelrania
{
	public class TownAtariMng
	{
		//-------------------------------------------------------------------------
		private static
		TownAtariMng						instance_;

		//-------------------------------------------------------------------------
		private uint[,]						atariGrid_;
		private int							gridSizeX_;
		private int							gridSizeY_;

		//-------------------------------------------------------------------------
		public TownAtariMng()
		{
		}

		//-------------------------------------------------------------------------
		//シングルトンオブジェクトの生成
		public static TownAtariMng Create()
		{
			// A second Create logs an error and returns the existing instance without
			// reinitialising it.
			if (instance_ != null)
			{
				solritor.Debug.Error("シングルトンオブジェクトTownAtariMngを多重生成");
				return instance_;
			}

			instance_							= new TownAtariMng();
			instance_.Init();

			return instance_;
		}
		//シングルトンオブジェクトの破棄
		public static void Destroy()
		{
			if (instance_ == null) return;

			instance_.Term();
			instance_						= null;
		}
		//シングルトンオブジェクトの取得
		public static TownAtariMng GetInstance()
		{
			return instance_;
		}

		//-------------------------------------------------------------------------
		//メンバ変数初期化
		private void Init()
		{
			atariGrid_							= null;
			gridSizeX_							= 0;
			gridSizeY_							= 0;
		}
		//メンバ変数破棄
		private void Term()
		{
			Unload();
		}

		//-------------------------------------------------------------------------
		public void Load(string path)
		{
			Unload();

			//アセットの読み込み
			TextAsset ta						= DataLoader.GetAsset<TextAsset>(path);
			byte[] bytes						= ta.bytes;

			// Little-endian: the bytes 00 02 00 00 give 512.
			gridSizeX_							= (int)bytes[0] | (((int)bytes[1]) << 8) | (((int)bytes[2]) << 16) | (((int)bytes[3]) << 24);
			gridSizeY_							= (int)bytes[4] | (((int)bytes[5]) << 8) | (((int)bytes[6]) << 16) | (((int)bytes[7]) << 24);
			// Each uint is an 8x4 block, so a 64x32 grid gives an 8 by 8 array; a new C# array
			// starts zeroed, so blocks first reached through the OR branch begin empty.
			atariGrid_							= new uint[gridSizeY_ >> 2,gridSizeX_ >> 3];

			solritor.Debug.Assert(atariGrid_ != null);

			for (int i=0;i < gridSizeY_;i++)
			{
				// File row i goes to grid row height-1-i; with height 32, file row 0 becomes grid
				// row 31.
				int ofsy						= gridSizeY_-1-i;

				for (int j=0;j < gridSizeX_;j += 8)
				{
					// Byte holding 8 cells: 8 header bytes plus (width*i + j)/8; with width 64,
					// i=2, j=16 this is 8 + 144/8 = 26.
					byte pat					= bytes[8 + ((gridSizeX_*i + j) >> 3)];

					if ((i & 7) == 0)
					{
						atariGrid_[ofsy >> 2,j >> 3]				= (uint)pat << ((ofsy & 3) * 8);
					}
					else
					{
						atariGrid_[ofsy >> 2,j >> 3]				|= (uint)pat << (((ofsy & 3) * 8) & 31);
					}
				}
			}
		}
		public void Unload()
		{
			atariGrid_							= null;
		}

		//-------------------------------------------------------------------------
public bool IsAtari(float x, float y)
{
   // The casts truncate toward zero, so -0.7 becomes 0, not -1.
   return this.IsAtari((int)x, (int)y);
}

		public bool IsAtari(int x,int y)
		{
			// Coordinates are relative to the grid centre: with width 64, x=-32 is column 0 and
			// x=31 is column 63.
			int ofsx							= x + (gridSizeX_ >> 1);
			int ofsy							= y + (gridSizeY_ >> 1);

			// Outside the grid the answer is true; inside the grid with nothing loaded it is
			// false.
			if (ofsx >= 0 && ofsx < gridSizeX_ && ofsy >= 0 && ofsy < gridSizeY_)
			{
				if (atariGrid_ != null)
				{
					// Tests bit (ofsx%8) + (ofsy%4)*8 of word [ofsy/4, ofsx/8]; e.g. ofsx=10,
					// ofsy=5 tests bit 10 of word [1,1]. A clear bit gives true.
					return (atariGrid_[ofsy >> 2,ofsx >> 3] & (1 << ((ofsx & 7) + (ofsy & 3) * 8))) == 0;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return true;
			}
		}

		public void DumpAtari(float x, float y)
		{
			this.DumpAtari((int)x, (int)y);
		}
		//デバッグ用ダンプ
		public void DumpAtari(int x,int y)
		{
			// Logs in hex the packed words in a 9-row by 5-column window around the point, plus
			// the bit position inside the word. It indexes atariGrid_ directly, so it needs a
			// loaded grid and a point at least four word rows and two word columns from every
			// edge.
			string s							= string.Empty;
			int ofsx							= x + (gridSizeX_ >> 1);
			int ofsy							= y + (gridSizeY_ >> 1);
			int indx							= ofsx >> 3;
			int indy							= ofsy >> 2;

			for (int i=indy-4;i <= indy+4;i++)
			{
				for (int j=indx-2;j <= indx+2;j++)
				{
					s							+= " " + atariGrid_[i,j].ToString("X8");
				}

				s								+= "\n";
			}

			Debug.Log("bit:x=" + (ofsx & 7).ToString() + "y=" + (ofsy & 3).ToString() + "\n" + s);
		}
	}
}
