using UnityEngine;
using solritor;

/// <summary>
/// FP＆その他情報カウントクラス
/// </summary>
#pragma warning disable 219
public class DebugFpsCounter : MonoBehaviour
{
	private const float				updateInterval_		= 0.5f;
	private static DebugFpsCounter	instance_			= null;
	
	private	bool		isEnable_;
	private float		accum_;
	private int			frames_;
	private float		leftTime_;
	private float		fps_;
	private float		cpuTime_;
	private Vector2		reso_;
	private float		dpi_;
	private int			usedMemSize_;

	/// <summary>
	/// コンストラクタです.
	/// </summary>
	public DebugFpsCounter()
	{	
	}

	/// <summary>
	/// 初回更新直前に呼ばれます.
	/// </summary>
	void Start()
	{
	}

	/// <summary>
	/// フレーム毎に呼ばれます.
	/// </summary>
	void Update()
	{
	}
	
	/// <summary>
	/// 起動直後に、全Scriptの初回に呼ばれるAwake()処理です.
	/// </summary>
	void Awake()
	{
		// A second instance removes only this component and reports an error, so the first stays
		// registered.
		if(instance_ != null) { 
			solritor.Debug.Error("シングルトンオブジェクト" + this + "を多重生成");
			Destroy(this); 
			return; 
		} 
		instance_ = this; 
		Init();
	}
	
	/// <summary>
	/// 解放時に呼ばれます.
	/// </summary>
	void OnDestroy()
	{
		Term();
		if (instance_ == this) instance_ = null;
	}
	
	/// <summary>
	/// インスタンスを取得します.
	/// </summary>
	public static DebugFpsCounter GetInstance()
	{
		return instance_;
	}

	/// <summary>
	/// 初期化処理を行います.
	/// </summary>
	private void Init()
	{
		InitParam();
	}

	/// <summary>
	/// 終了処理を行います.
	/// </summary>
	private void Term()
	{
	}

	/// <summary>
	/// 手動で、更新処理を行います.
	/// この関数は、描画ゲームループ内にて呼ぶ想定で用意しました。
	/// </summary>
	public void ManualUpdate()
	{
		// Must be called once per frame. fps is the mean of timeScale/deltaTime over about 0.5 s;
		// for example 30 frames of 1/60 s at scale 1 give 60.
		if (IsEnable())
		{
			leftTime_ -= Time.deltaTime;
			accum_ += Time.timeScale / Time.deltaTime;
			++frames_;

			// Interval ended - update GUI text and start new interval
			if( leftTime_ <= 0.0 )
			{
				// frames_ is at least 1 here, because it is incremented just above, so there is no
				// division by zero.
				fps_ = accum_/frames_;
				accum_ = 0.0F;
				frames_ = 0;
				leftTime_ = updateInterval_;
			}
			// dpi of 0 or less, such as the -1 used when the device gives none, leaves the dpi
			// line out.
			if (dpi_ > 0.0f)
			{
				// CPU time is stored in seconds and shown in milliseconds, so 0.016 displays as
				// 16.00 ms.
				guiText.text = string.Format("Screen: {0:d}x{1:d}\n{2:f2} dpi\nMemory: {3:N0} bytes\nCPU: {4:f2} ms\n{5:f2} fps", (int)reso_.x, (int)reso_.y, dpi_, usedMemSize_, cpuTime_ * 1000f, fps_);
			}
			else
			{
				guiText.text = string.Format("Screen: {0:d}x{1:d}\nMemory: {2:N0} bytes\nCPU: {3:f2} ms\n{4:f2} fps", (int)reso_.x, (int)reso_.y, usedMemSize_, cpuTime_ * 1000f, fps_);
			}
		}
		else
		{
			guiText.text = string.Empty;
		}
	}

	/// <summary>
	/// CPU 処理時間を設定する
	/// </summary>
	public void SetCpuTime(float cpuTime)
	{
		cpuTime_ = cpuTime;
	}
	
	/// <summary>
	/// 画面解像度を設定する
	/// </summary>
	public void SetResolution(Vector2 reso)
	{
		reso_ = reso;
	}
	
	/// <summary>
	/// 画面DPIを設定する
	/// デバイス情報が取れない環境では、-1を指定すること
	/// </summary>
	public void SetDpi(float dpi)
	{
		dpi_ = dpi;
	}
	
	/// <summary>
	/// 利用中のメモリサイズを bytes単位 で設定する
	/// </summary>
	public void SetUsedMemorySize(int usedMemSize)
	{
		usedMemSize_ = usedMemSize;
	}

	/// <summary>
	/// デバッグカウンタを有効にする
	/// </summary>
	public void SetEnable(bool isEnable)
	{
		isEnable_ = isEnable;
	}

	/// <summary>
	/// デバッグカウンタが有効かどうかを取得する
	/// </summary>
	public bool IsEnable()
	{
		return isEnable_;
	}

	/// <summary>
	/// パラメータを初期化する
	/// </summary>
	void InitParam()
	{
		isEnable_  = false;
		accum_     = 0.0f;
		frames_    = 0;
		leftTime_  = updateInterval_;
		fps_       = 0.0f;
		cpuTime_   = 0.0f;
		reso_      = Vector2.zero;
		dpi_       = 0.0f;		
		usedMemSize_ = 0;
	}
}
#pragma warning restore 219
