/*
 * Describes one battle of a dungeon run: the floor it sits on, its turn limit and the opponents
 * fought. Opponents may be null, in which case GetOpponentNum reports zero. PreDestroy calls
 * PreDestroy on each opponent, removes entries from the front until the list is empty, then drops
 * the list.
 */
using System.Collections.Generic;
using solritor;

namespace Pelrania
{
	/// <summary>
	/// ダンジョンバトル情報クラス.
	/// </summary>
	public class DungeonBattleData
	{
		#region Public Methods

		public DungeonBattleData()
		{
			Init();
		}

		public void PreDestroy()
		{
			Term();
		}

		#endregion

		#region Properties
		
		/// <summary>階数.</summary>
		public int Floor { get; set; }

		/// <summary>ターン制限数.</summary>
		public int TurnLimit { get; set; }

		/// <summary>対戦者リスト.</summary>
		public List<DungeonOpponentData> Opponents { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// 対戦者数取得.
		/// </summary>
		public int GetOpponentNum()
		{
			if( Opponents != null )
			{
				return Opponents.Count;
			}

			return 0;
		}

		private void Init()
		{
			Floor		= 0;
			TurnLimit	= 0;
			Opponents	= null;
		}

		private void Term()
		{
			if( Opponents != null )
			{
				while( Opponents.Count > 0 )
				{
					if( Opponents[0] != null )
					{
						Opponents[0].PreDestroy();
						Opponents[0] = null;
					}

					Opponents.RemoveAt( 0 );
				}

				Opponents = null;
			}
		}

		#endregion
	}
}
