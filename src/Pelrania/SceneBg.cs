/*
 * Builds a town scene from a scroll background, building sprites and tap areas, each loaded by map
 * name, and places them each frame. Subclasses call CreateScrollBg, CreateBuildings and
 * CreateAtari; each destroys its previous set first, so a second call swaps content. Map data is
 * measured from the top-left with y down, and GetBuildingWorldPos and GetAtariWorldRect convert it
 * to centred coordinates with y up using the background size. Update advances the scroll
 * background, then places buildings and tap areas again. SetDisp and SetOperate pass their flags
 * to every part, with a per-area mask gating input.
 */
using UnityEngine;

namespace Pelrania
{
	public class SceneBg : CommonPartsBase
	{
		/// <summary>
		/// Fixed building scale used by SetupBuildings.
		/// </summary>
		private const float		BUILDING_SCALE_STD = 1.0f;		// スクロールの基準点からの距離が1だった場合の拡大率

		private ScrollBg			scrollBg_			= null;		// スクロール背景

		/// <summary>
		/// Stays zero until CreateScrollBg, so conversions done before that use a zero-size
		/// background.
		/// </summary>
		private Vector2				bgSize_				= new Vector2(0.0f, 0.0f);	// 背景サイズ
		private BuildingSetData		buildingSetData_	= null;
		private int					buildingNum_		= 0;		// 表示オブジェクトの個数
		private TownBuilding[]		buildings_			= null;		// 表示オブジェクトリスト
		private SpotSetData			spotSetData_		= null;
		private int					atariNum_			= 0;		// あたり判定オブジェクトの個数
		private AtariButton[]		ataris_				= null;		// あたり判定オブジェクトリスト
		/// <summary>
		/// An area takes input only when both its entry here and isOperate_ are true.
		/// </summary>
		private bool[]				atariOperates_		= null;		// あたり判定オブジェクトの有効フラグリスト

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public SceneBg()
		{
			Init();
		}

		/// <summary>
		/// 破棄(コンストラクタより先に呼ばれる)
		/// </summary>
		public virtual void PreDestroy()
		{
			Term();
		}

		/// <summary>
		/// 更新
		/// </summary>
		public void Update()
		{
			// スクロール背景の更新
			if (scrollBg_ != null) {
				scrollBg_.UpdateScrollBg();
			}
			// タウン建物の更新
			SetupBuildings();
			// あたり判定の更新
			SetupAtari();
			// 表示状態の更新
			SetupDisp();
		}

		public override void SetDisp(bool isDisp)
		{
			SetDisp(isDisp, false);
		}

		public override void SetDisp(bool isDisp, bool isImmediately)
		{
			isDisp_ = isDisp;
			if (scrollBg_ != null) {
				scrollBg_.SetDisp(isDisp_, isImmediately);
			}
			if (buildings_ != null) {
				for (int	i = 0; i < buildingNum_; i++) {
					if (buildings_[i] != null) {
						buildings_[i].SetDisp(isDisp_, isImmediately);
					}
				}
			}
			if (ataris_ != null) {
				for (int i = 0; i < atariNum_; i++) {
					if (ataris_[i] != null) {
						ataris_[i].SetDisp(isDisp_, isImmediately);
					}
				}
			}
		}

		public override void SetOperate(bool isOperate)
		{
			isOperate_ = isOperate;
			if (scrollBg_ != null) {
				scrollBg_.SetOperate(isOperate_);
			}
			if (ataris_ != null && atariOperates_ != null) {
				for (int i = 0; i < atariNum_; i++) {
					if (ataris_[i] != null) {
						ataris_[i].SetOperate(isOperate_ && atariOperates_[i]);
					}
				}
			}
		}

		public void SetAtariOperate(int index, bool isOperate)
		{
			// Out-of-range indices and calls before CreateAtari do nothing.
			if (ataris_ != null && atariOperates_ != null && index >= 0 && index < atariNum_) {
				atariOperates_[index] = isOperate;
				if (ataris_[index] != null) {
					ataris_[index].SetOperate(isOperate_ && atariOperates_[index]);
				}
			}
		}

		public void SetAtariOperateAll(bool isOperate)
		{
			for (int i = 0; i < atariNum_; i++) {
				SetAtariOperate(i, isOperate);
			}
		}

		public void SetPos(Vector3 pos)
		{
			if (scrollBg_ != null) {
				scrollBg_.SetPos(pos);
			}
		}

		public void SetRot(Vector3 rot)
		{
			if (scrollBg_ != null) {
				scrollBg_.SetRot(rot);
			}
		}

		public void SetScale(Vector3 scale)
		{
			if (scrollBg_ != null) {
				scrollBg_.SetScale(scale);
			}
		}

		public ScrollBg GetScrollBg()
		{
			return scrollBg_;
		}

		public int GetBuildingNum()
		{
			if (buildings_ != null) {
				return buildingNum_;
			}
			return 0;
		}

		public TownBuilding GetBuilding(int index)
		{
			if (buildings_ != null && index >= 0 && index < buildingNum_) {
				return buildings_[index];
			}
			return null;
		}

		public Vector3 GetBuildingWorldPos(int index)
		{
			if (buildings_ != null && buildingSetData_ != null && index >= 0 && index < buildingNum_) {
				// Example: background 2048 x 1536, building at (100, 200) gives (100 - 1024, 768 -
				// 200) = (-924, 568).
				Vector2		tmp = buildingSetData_.Buildings[index].Pos;
				return new Vector3(tmp.x - bgSize_.x * 0.5f, bgSize_.y * 0.5f - tmp.y, 0.0f);
			}
			return Vector3.zero;
		}

		public int GetAtariNum()
		{
			if (ataris_ != null) {
				return atariNum_;
			}
			return 0;
		}

		public AtariButton GetAtari(int index)
		{
			if (ataris_ != null && index >= 0 && index < atariNum_) {
				return ataris_[index];
			}
			return null;
		}

		public Rect GetAtariWorldRect(int index)
		{
			if (ataris_ != null && spotSetData_ != null && index >= 0 && index < atariNum_) {
				Rect tmp = spotSetData_.Spots[index].Rect;
				// y is flipped, so the data's top edge becomes yMax. Example: background 1000 x
				// 800, rect x 100..300, y 50..150 gives x -400..-200, y 250..350.
				return Rect.MinMaxRect(tmp.xMin - bgSize_.x * 0.5f, bgSize_.y * 0.5f - tmp.yMax, tmp.xMax - bgSize_.x * 0.5f, bgSize_.y * 0.5f - tmp.yMin);
			}
			// An empty rect, which makes GetAtariWorldPos return the origin.
			return Rect.MinMaxRect(0.0f, 0.0f, 0.0f, 0.0f);
		}

		public Vector3 GetAtariWorldPos(int index)
		{
			Rect tmp = GetAtariWorldRect(index);
			return new Vector3((tmp.xMin + tmp.xMax) * 0.5f, (tmp.yMin + tmp.yMax) * 0.5f, 0.0f);
		}

		/// <summary>
		/// 初期化
		/// </summary>
		void Init()
		{
			isDisp_		= true;
			isOperate_	= true;
		}

		/// <summary>
		/// 破棄
		/// </summary>
		void Term()
		{
		}

		protected void CreateScrollBg(string resName)
		{
			DestroyScrollBg();
			// スクロール背景の作成
			scrollBg_ = ScrollBg.CreateScrollBg(resName);
			solritor.Debug.Assert(scrollBg_ != null);
			// Buildings and areas read this size on every Update, so this call also fixes where
			// they are placed.
			bgSize_ = scrollBg_.GetBgSize();
			// 中心から表示するように
			scrollBg_.SetPos(new Vector3(0.0f, 0.0f, 0.0f));
			scrollBg_.SetPinchRatio(GameConst.scaleByScreenInch);
		}

		protected void DestroyScrollBg()
		{
			// スクロール背景の破棄
			if (scrollBg_ != null) {
				ScrollBg.DestroyScrollBg(scrollBg_);
				scrollBg_ = null;
			}
		}

		protected void CreateBuildings(string mapName, string resBaseDir) // ex) "town_Earth/"
		{
			DestroyBuildings();
			// 使用するマップデータファイルの読み込み
			buildingSetData_ = BuildingMng.GetBuildingSetData(mapName);
			// マップデータファイルから各マップオブジェクトを作成
			if (buildingSetData_ != null) {
				buildingNum_ = buildingSetData_.Buildings.Length;
				buildings_ = new TownBuilding[buildingNum_];
				solritor.Debug.Assert(buildings_ != null);
				for (int i = 0; i < buildingNum_; i++) {
					// 同じ画像ファイルを使用する建物を検索
					TownBuilding orgBuilding = null;
					// Only earlier indices are searched, so the first building using a sprite name
					// gets null and each later one gets that first building.
					for (int j = 0; j < i; j++) {
						if (buildingSetData_.Buildings[j].SpriteName == buildingSetData_.Buildings[i].SpriteName) {
							orgBuilding = buildings_[j];
							break;
						}
					}
					// 画像ファイルパスを作成 → town_Common/xxxx.uss
					string resDirStr = string.Copy(resBaseDir);
					if (buildingSetData_.Buildings[i].SpriteName.StartsWith("town_Common", System.StringComparison.Ordinal)) {
						// For a sprite name starting with "town_Common", the first directory of
						// resBaseDir is swapped: "town_Earth/" becomes "town_Common/". resBaseDir
						// must contain '/', since Substring throws when IndexOf returns -1.
						resDirStr = resDirStr.Replace(resDirStr.Substring(0, resDirStr.IndexOf('/')), "town_Common");
					}
					// Path is directory, then sprite name, then ".uss".
					buildings_[i] = new TownBuilding(resDirStr + buildingSetData_.Buildings[i].SpriteName + ".uss", buildingSetData_.Buildings[i].AnimName, orgBuilding);
					solritor.Debug.Assert(buildings_[i] != null);
				}
			}
			else {
				buildingNum_ = 0;
				buildings_ = null;
			}
		}

		protected void DestroyBuildings()
		{
			if (buildings_ != null) {
				// Reverse order releases buildings that share an earlier building's sprite before
				// that earlier building.
				for (int i = buildingNum_ - 1; i >= 0; --i) {
					if (buildings_[i] != null) {
						buildings_[i].PreDestroy();
						buildings_[i] = null;
					}
				}
				buildings_ = null;
			}
			buildingSetData_ = null;
		}

		private void SetupBuildings()
		{
			if (buildings_ != null) {
				float scaleRatio = BUILDING_SCALE_STD;	// スクロール背景の拡大率に合わせるならここで計算
				for (int i = 0; i < buildingNum_; i++) {
					// Buildings with isUpdate false keep their last position and get no Update
					// call.
					if (buildings_[i] != null && buildings_[i].isUpdate) {
						Vector3		posTmp = GetBuildingWorldPos(i);
						// z = -10 + y * 0.005, so y = 200 gives -9 and y = -200 gives -11:
						// buildings lower on screen get a smaller z.
						Vector3		pos = new Vector3(posTmp.x, posTmp.y, -10.0f + posTmp.y * 0.005f);
						buildings_[i].SetPos(pos);
						buildings_[i].SetScale(new Vector3(scaleRatio, scaleRatio, 1.0f));
						buildings_[i].Update();
					}
				}
			}
		}

		protected void CreateAtari(string mapName)
		{
			DestroyAtari();
			// 朱王スポットデータの読み込み
			spotSetData_ = SpotMng.GetSpotSetData(mapName);
			// 朱王スポットデータの個数分あたり判定表示オブジェクトを作成
			if (spotSetData_ != null) {
				atariNum_ = spotSetData_.Spots.Length;
				ataris_ = new AtariButton[atariNum_];
				solritor.Debug.Assert(ataris_ != null);
				atariOperates_ = new bool[atariNum_];
				solritor.Debug.Assert(atariOperates_ != null);
				for (int i = 0; i < atariNum_; i++) {
					// Area 0 gets null and every later area gets area 0; each starts enabled with
					// input priority 2.
					ataris_[i] = new AtariButton(i, (i == 0) ? null : ataris_[0], 8);
					solritor.Debug.Assert(ataris_[i] != null);
					ataris_[i].SetSpotType(spotSetData_.Spots[i].SpotType);
					ataris_[i].SetSpotName(spotSetData_.Spots[i].SpotName);
					ataris_[i].SetInputPriority(2);
					atariOperates_[i] = true;
				}
			}
			else {
				atariNum_ = 0;
				ataris_ = null;
				atariOperates_ = null;
			}
		}

		protected void DestroyAtari()
		{
			if (ataris_ != null) {
				// Reverse order releases area 0, which the others were given, last.
				for (int i = atariNum_ - 1; i >= 0; --i) {
					if (ataris_[i] != null) {
						ataris_[i].PreDestroy();
						ataris_[i] = null;
					}
				}
				ataris_ = null;
			}
			spotSetData_ = null;
		}

		private void SetupAtari()
		{
			if (ataris_ != null) {
				for (int i = 0; i < atariNum_; i++) {
					Rect		rectTmp = GetAtariWorldRect(i);
					Vector3		posTmp = rectTmp.center;
					Vector2		sizeTmp = rectTmp.size;
					// z is -10, the same base depth as the buildings.
					posTmp.z = -10.0f;
					if (ataris_[i] != null) {
						ataris_[i].SetPos(posTmp);
						ataris_[i].SetSize(sizeTmp);
						ataris_[i].Update();
					}
				}
			}
		}

		private void SetupDisp()
		{
		}
	}
}
