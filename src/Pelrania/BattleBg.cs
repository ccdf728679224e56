using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// Battle background: scroll background and map objects chosen from the battle background
	/// table for the background type, like TownBg but without tappable spots.
	/// </summary>
	public class BattleBg : SceneBg
	{
		//-------------------------------------------------------------------------
		/// <summary>
		/// How many screens the background spans on each axis (background size over the visible
		/// area in world units): the largest pinch ratio at which it still covers that axis.
		/// </summary>
		public float						pinchRatioMaxX;
		public float						pinchRatioMaxY;

		//-------------------------------------------------------------------------
		public BattleBg(BattleBgType bgType)
		{
			Init(bgType);
		}

		//-------------------------------------------------------------------------
		public override void PreDestroy()
		{
			Term();
		}

		//-------------------------------------------------------------------------
		//メンバ変数初期化
		private void Init(BattleBgType bgType)
		{
			isDisp_							= true;

			BattleDataHelper.BattleBgInfo bbi	= BattleDataHelper.SearchBattleBgInfoByBattleBgType(bgType);
			//背景スクロールバック生成
			CreateScrollBg("battle/bg/" + bbi.bgName);
			//オブジェクト生成
			CreateBuildings(bbi.mapName, bbi.townID + "/building/");

			Vector2 bgSize = GetScrollBg().GetBgSize();
			Rect screen = GameConst.GetScreenRangeRect();
			pinchRatioMaxX = (screen.width > 0.0f) ? bgSize.x / screen.width : 1.0f;
			pinchRatioMaxY = (screen.height > 0.0f) ? bgSize.y / screen.height : 1.0f;
		}
		//メンバ変数破棄
		private void Term()
		{
			DestroyBuildings();
			DestroyScrollBg();

			Resources.UnloadUnusedAssets();
		}
	}
}
