using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// The scene's one game object script: Awake sets up the screen, the services and the
	/// managers and starts the sequence named in the scene; Update drives them once per frame.
	/// </summary>
	public class GameMain : MonoBehaviour
	{
		public static GameMain inst = null;

		/// <summary>
		/// Set by scenes that have loaded a lot; the next Update unloads unused assets.
		/// </summary>
		public static bool requestUnloadUnusedAssets = false;

		[SerializeField]
		private SEQID startSequence = SEQID.TITLE;	// シーンで指定する開始シーケンス

		private bool fixScreenInfo_ = false;		// ソフトキーボード表示中は画面情報を固定

		public static GameMain GetInstance()
		{
			return inst;
		}

		void Awake()
		{
			inst = this;

			// 画面
			GameConst.SetupCameras();
			GameConst.SetupResolution();
			GameConst.SetupDpi();
			GameConst.SetupScreenInch();

			gameObject.AddComponent<DateTimeManager>();
			gameObject.AddComponent<solritor.Sleep>();

			GameSave.Load();
			DataLoader.Init();
			TextMng.Instance = new TextMngImpl2();
			NetServiceLocator.Startup();

			// 共通マネージャ（DialogWindowMngはUIMng,MessageMng,DataLoaderを使う）
			UIMng.Create();
			MessageMng.Create();
			FadeMng.Create();
			DialogWindowMng.Create();
			PlayerMng.Create();
			TimelineMng.Create();
			DungeonMng.Create();

			// 静的テーブル
			BuildingMng.Create();
			BuildingMng.LoadData();
			SpotMng.Create();
			SpotMng.LoadData();
			PlayerPowerMng.Create();
			PlayerPowerMng.LoadData();

			SequenceMng.Create().Start(startSequence, 0);
		}

		void Update()
		{
			System.Diagnostics.Stopwatch cpuClock = System.Diagnostics.Stopwatch.StartNew();

			// While the soft keyboard is up the screen size it reports is not taken over.
			if (!fixScreenInfo_) {
				GameConst.SetupResolution();
				if (GameConst.changeResolution) {
					GameConst.SetupScreenInch();
				}
			}

			UIMng.GetInstance().Update();
			SequenceMng.GetInstance().Update();
			SequenceObj seqObj = SequenceMng.GetInstance().GetCurrentSequence();
			if (seqObj != null && !seqObj.IsPause()) {
				seqObj.Update();
			}
			// A floor the running dungeon has left is reported to the server (player/exitfloor) from here,
			// wherever the battles run (the battle scene or the auto exploration in the background).
			DungeonMng.GetInstance().UpdateExitFloor();
			DialogWindowMng.GetInstance().Update();
			MessageMng.GetInstance().Update();
			FadeMng.GetInstance().Update();

			if (requestUnloadUnusedAssets) {
				Resources.UnloadUnusedAssets();
				requestUnloadUnusedAssets = false;
			}

			// The counter (held by a debug scene) shows this frame's time in the game's own work and the
			// screen figures; a screen that reports no dpi gets -1, as the counter asks.
			DebugFpsCounter fps = DebugFpsCounter.GetInstance();
			if (fps != null) {
				fps.SetCpuTime((float)cpuClock.Elapsed.TotalSeconds);
				fps.SetResolution(GameConst.GetResolution());
				fps.SetDpi(Screen.dpi > 0.0f ? Screen.dpi : -1.0f);
				fps.SetUsedMemorySize((int)System.Math.Min(System.GC.GetTotalMemory(false), int.MaxValue));
				fps.ManualUpdate();
			}
		}

		void OnDestroy()
		{
			SequenceMng.Destroy();
			PlayerPowerMng.UnloadData();
			PlayerPowerMng.Destroy();
			SpotMng.UnloadData();
			SpotMng.Destroy();
			BuildingMng.UnloadData();
			BuildingMng.Destroy();
			DungeonMng.Destroy();
			TimelineMng.Destroy();
			PlayerMng.Destroy();
			DialogWindowMng.Destroy();
			FadeMng.Destroy();
			UIMng.Destroy();		// its message controls give their messages back to MessageMng
			MessageMng.Destroy();
			if (TextMng.Instance != null) {
				TextMng.Instance.PreDestroy();
				TextMng.Instance = null;
			}
			DataLoader.Term();
			inst = null;
		}

		/// <summary>
		/// Lets the current sequence take input or not (dialogs are not affected).
		/// </summary>
		public static void SetOperate(bool isOperate)
		{
			SequenceMng mng = SequenceMng.GetInstance();
			if (mng != null && mng.GetCurrentSequence() != null) {
				mng.GetCurrentSequence().SetOperate(isOperate);
			}
		}

		public static void UnloadUnusedAssets(bool gc = true)
		{
			Resources.UnloadUnusedAssets();
			if (gc) {
				System.GC.Collect();
			}
		}

		public void SetFixScreenInfo(bool isFix)
		{
			fixScreenInfo_ = isFix;
		}
	}
}
