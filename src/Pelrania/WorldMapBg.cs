/*
 * Sets up the world map background: construction creates the worldmap scroll background,
 * multiplies its pinch ratio by 1.2 and creates the WorldMap atari; PreDestroy removes both.
 */
using System.Security.Cryptography;
using UnityEngine;
using solritor;

namespace Pelrania
{
	public class WorldMapBg : SceneBg
	{
		
		public WorldMapBg()
		{
			Init();
		}
		
		public override void PreDestroy()
		{
			Term();
		}

		private void Init()
		{
			isDisp_ = true;
			
			// ワールドマップスクロール背景生成.
			CreateScrollBg("worldmap/bg/worldmap_01");
			this.GetScrollBg().SetPinchRatio( this.GetScrollBg().GetPinchRatio()*1.2f );
			CreateAtari("WorldMap");
		}
		
		private void Term()
		{
			DestroyAtari();
			DestroyScrollBg();
		}
		
	}
}
