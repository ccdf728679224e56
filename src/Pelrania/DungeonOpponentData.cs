/*
 * Wraps one opponent as either a player or an enemy: each constructor sets one and leaves the
 * other null, so IsPlayer and IsEnemy tell which kind it is. Init resets the drop and steal types
 * to None and IsBoss to false, and DungeonMng.SetupBattleData fills them after construction.
 * PreDestroy runs Term, which does nothing and leaves Player and Enemy set.
 */
using solritor;

namespace Pelrania
{
	/// <summary>
	/// ダンジョン対戦者情報クラス.
	/// </summary>
	public class DungeonOpponentData
	{
		#region Public Methods

		public DungeonOpponentData( PlayerData player )
		{
			Init( player, null );
		}

		public DungeonOpponentData( EnemyData enemy )
		{
			Init( null, enemy );
		}

		public void PreDestroy()
		{
			Term();
		}

		#endregion

		#region Properties

		/// <summary>プレイヤー.</summary>
		public PlayerData Player { get; set; }

		/// <summary>エネミー.</summary>
		public EnemyData Enemy { get; set; }

		/// <summary>つなげ.</summary>
		public BattleDropType DropType { get; set; }

		/// <summary>まもれ.</summary>
		public BattleDropType StealType { get; set; }

		/// <summary>ボスか.</summary>
		public bool IsBoss { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// プレイヤーで初期化されているかチェック.
		/// </summary>
		public bool IsPlayer()
		{
			return Player != null;
		}

		/// <summary>
		/// エネミーで初期化されているかチェック.
		/// </summary>
		public bool IsEnemy()
		{
			return Enemy != null;
		}

		/// <summary>
		/// 初期化.
		/// </summary>
		private void Init( PlayerData player, EnemyData enemy )
		{
			Player				= player;
			Enemy				= enemy;
			DropType			= BattleDropType.None;
			StealType			= BattleDropType.None;
			IsBoss				= false;
		}

		/// <summary>
		/// 終了化.
		/// </summary>
		private void Term()
		{
		}

		#endregion
	}
}
