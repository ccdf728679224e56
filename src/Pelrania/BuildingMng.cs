/*
 * Loads building placement data for dungeon maps from one binary resource and hands it out by map
 * name. BuildingMng is a static front for a single BuildingMngImpl, and every data call forwards
 * to impl_. LoadData reads the resource once, checks its header, then builds one BuildingSetData
 * per map into a list that GetBuildingSetData searches. UnloadData releases those sets and then
 * the asset.
 */
using UnityEngine;
using System.IO;
using solritor;
using Debug = solritor.Debug;

namespace Pelrania
{
	/// <summary>
	/// 建物管理インタフェイスクラス.
	/// </summary>
	public class BuildingMng
	{
		#region Public Methods
		public BuildingMng(){}

		public static void Create()
		{
			// A second Create logs an error and keeps the existing implementation instead of
			// replacing it.
			if( impl_ != null )
			{
				Debug.Error( "シングルトンオブジェクトBuildingMngImplを多重生成" );
				return;
			}

			impl_ = new BuildingMngImpl();
		}

		public static void Destroy()
		{
			if( impl_ == null )
			{
				return;
			}

			// Only the reference is dropped here; the loaded sets and asset are released by
			// UnloadData.
			impl_ = null;
		}

		public static BuildingMngImpl GetImplement()
		{
			return impl_;
		}
		#endregion

		#region Methods
		private void Init(){}
		private void Term(){}
		
		/// <summary>
		/// Create must have run first, because impl_ is used here without a null check; the same
		/// holds for the three calls below.
		/// </summary>
		public static void LoadData()
		{
			impl_.LoadData();
		}
		
		public static void UnloadData()
		{
			impl_.UnloadData();
		}
		
		public static bool IsDataLoaded()
		{
			return impl_.IsDataLoaded();
		}
		
		public static BuildingSetData GetBuildingSetData( string mapName )
		{
			return impl_.GetBuildingSetData( mapName );
		}
		#endregion
		
		#region Local Variables
		private static BuildingMngImpl impl_;
		#endregion
	}
	
	/// <summary>
	/// 周辺建物管理実装クラス.
	/// </summary>
	public class BuildingMngImpl
	{	
		#region Public Methods
		public BuildingMngImpl()
		{
			Init();
		}
		#endregion
		
		#region Methods
		private void Init()
		{
			buildingSetDataList_ = new System.Collections.Generic.List<BuildingSetData>();
			Debug.Assert( buildingSetDataList_ != null );
		}

		private void Term()
		{
			UnloadData();
		}
		
		public void LoadData()
		{
			// Loading happens once: while asset_ is set, further calls do nothing, and the bytes
			// are parsed straight after the resource is loaded.
			if( asset_ == null )
			{
				string filePath = GetFilePath();
				if( filePath != null )
				{
					asset_ = Resources.Load( filePath ) as TextAsset;

					BinaryReader reader = new BinaryReader( asset_.bytes );
					Read( reader );
				}		
			}		
		}
		
		/// <summary>
		/// asset_ is unloaded and set to null, so IsDataLoaded returns false afterwards
		/// and LoadData can reload.
		/// </summary>
		public void UnloadData()
		{
			// The building sets are released before the asset, leaving the list empty for the next
			// load.
			DeleteBuildingSetDataAll();

			if( asset_ != null )
				Resources.UnloadAsset( asset_ );
			asset_ = null;
		}
		
		public bool IsDataLoaded()
		{
			return asset_ != null;
		}

		static string g_dataPath = "database/Building.bin";
		
		string GetFilePath()
		{
			return g_dataPath;
		}
		
		/// <summary>
		/// The header is checked before the block is parsed, and the first failing step ends the
		/// read with false.
		/// </summary>
		bool Read( BinaryReader reader )
		{
			if( !ReadHeader( reader ) )
			{
				return false;
			}
			
			if( !ReadBuildingBlock( reader ) )
			{
				return false;
			}			
			return true;
		}
		
		/// <summary>
		/// The header is four ReadU32 words: ID, total size, format version and one word that is
		/// skipped. All three checks must pass, and the stored size must equal the full byte length
		/// of the asset, header included.
		/// </summary>
		bool ReadHeader( BinaryReader reader )
		{
			uint dataID			= reader.ReadU32();
			uint dataSize		= reader.ReadU32();
			uint formatVersion	= reader.ReadU32();
			reader.ReadU32();
			
			if( dataID != FORMAT_ID_BLD ) return false;
			if( formatVersion != FORMAT_VERSION ) return false;
			if( dataSize != asset_.bytes.Length ) return false;
			
			return true;
		}
		
		/// <summary>
		/// Block layout: one skipped word, the set count, then per set a name string, padding to a
		/// 4-byte boundary, a signed building count, and per building one skipped word, two name
		/// offsets, signed X and Y, the present names, then padding again. A nonzero offset only
		/// marks a name as present; the strings are read inline in order. With sprite offset 0 and
		/// anim offset 12, a single string is read and it becomes AnimName.
		/// </summary>
		bool ReadBuildingBlock( BinaryReader reader )
		{
			reader.ReadU32();
			int num = (int)reader.ReadU32();
			for( int i = 0; i < num; i++ )
			{	
				BuildingSetData bSetData = new BuildingSetData();
				Debug.Assert( bSetData != null );
				// The set joins the list before its name and buildings are read, so its fields are
				// filled only once the inner loop finishes.
				buildingSetDataList_.Add( bSetData );

				string mapName	  = reader.ReadStringData();
				reader.SeekToAlignment( 4 );
				int buildingNum   = reader.ReadS32();
				BuildingData[] buildings = new BuildingData[buildingNum];

				Debug.Assert( buildings != null );

				for( int j = 0; j < buildingNum; j++ )
				{
					BuildingData buildingData = new BuildingData();
					Debug.Assert( buildingData != null );
					buildings[j] = buildingData;

					reader.ReadU32();
					uint spriteNameOffset   = reader.ReadU32();
					uint animNameOffset     = reader.ReadU32();
					int posX	     		= reader.ReadS32();
					int posY                = reader.ReadS32();

					string spriteNameString = null;
					string animNameString   = null;

					if( spriteNameOffset != 0 ) spriteNameString = reader.ReadStringData();
					if( animNameOffset   != 0 ) animNameString   = reader.ReadStringData();

					reader.SeekToAlignment( 4 );

					buildingData.SpriteName = spriteNameString;
					buildingData.AnimName   = animNameString;
					// The integer coordinates from the file become the Vector2 position unchanged.
					buildingData.Pos        = new Vector2( posX, posY );
				}

				bSetData.MapName   = mapName;
				bSetData.Buildings = buildings;
			}
			
			return true;
		}

		void DeleteBuildingSetDataAll()
		{
			// Entries are taken from the front one by one, each PreDestroyed before removal, until
			// the list is empty.
			while( buildingSetDataList_.Count > 0 )
			{
				if( buildingSetDataList_[0] != null )
				{
					buildingSetDataList_[0].PreDestroy();
					buildingSetDataList_[0] = null;
				}

				buildingSetDataList_.RemoveAt( 0 );
			}

			Debug.Assert( buildingSetDataList_.Count <= 0 );
		}

		/// <summary>
		/// データ取得.
		/// </summary>
		public BuildingSetData GetBuildingSetData( string mapName )
		{
			// Linear scan by exact string match; the first matching set wins, and null comes back
			// when none matches or nothing is loaded.
			for( int i = 0; i < buildingSetDataList_.Count; i++ )
			{
				if( buildingSetDataList_[i] != null )
				{
					if( buildingSetDataList_[i].MapName == mapName )
					{
						return buildingSetDataList_[i];
					}
				}
			}

			return null;
		}
		#endregion

		#region Local Variables
		private const uint FORMAT_VERSION = 0;      //!< FormatBuildingオブジェクトのバージョン番号
		private const uint FORMAT_ID_BLD   = 0x44444C42;//!< FormatBuildingオブジェクトが持つID

		/// <summary>
		/// Non-null only between a LoadData and the next UnloadData, which is what IsDataLoaded
		/// reports.
		/// </summary>
		public TextAsset asset_;
		
		private System.Collections.Generic.List<BuildingSetData> buildingSetDataList_;
		#endregion
	}
}
