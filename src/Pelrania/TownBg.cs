/*
 * Builds a town background from the table entry for its TownType: a scroll background from
 * townID/bg/bgName, buildings from mapName under townID/building/, and the collision map from
 * mapName. PreDestroy removes them in reverse order of creation, then unloads assets Unity no
 * longer references.
 */
using UnityEngine;

namespace Pelrania
{
	public class TownBg : SceneBg
	{
		//-------------------------------------------------------------------------
		private TownType					townType_;

		//-------------------------------------------------------------------------
		public TownBg(TownType townType)
		{
			Init(townType);
		}

		//-------------------------------------------------------------------------
		public override void PreDestroy()
		{
			Term();
		}

		//-------------------------------------------------------------------------
		//メンバ変数初期化
		private void Init(TownType townType)
		{
			isDisp_							= true;

			//街種類
			townType_						= townType;
			TownDataHelper.TownInfo tbi		= TownDataHelper.SearchTownInfoByTownType(townType_);
			//背景スクロールバック生成
			CreateScrollBg(tbi.townID + "/bg/" + tbi.bgName);
			//オブジェクト生成
			CreateBuildings(tbi.mapName,tbi.townID + "/building/");
			//当たり判定生成
			CreateAtari(tbi.mapName);
		}
		//メンバ変数破棄
		private void Term()
		{
			DestroyAtari();
			DestroyBuildings();
			DestroyScrollBg();

			Resources.UnloadUnusedAssets();
		}
	}
}
