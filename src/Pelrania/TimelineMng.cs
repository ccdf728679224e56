//
//  TimelineMng
//  タイムラインマネージャ.
//  シングルトン.
//

using solritor;




namespace Pelrania {
/// <summary>
/// A singleton that owns four timeline containers: received, sent, follow-search, and a queue of
/// entries being sent. Only Create runs Init, so an instance made with the public constructor has
/// all four containers null.
/// </summary>
public class TimelineMng {

    private static TimelineMng instance_ = null;
    private TimelineContainer recvTimelines_;
    private TimelineContainer sendTimelines_;
    private TimelineContainer followSearchTimelines_;

    // コンストラクタ.
    public TimelineMng()
    {
    }
		
    /// <summary>
    /// A second call logs an error and returns the existing instance without running Init again.
    /// </summary>
    public static TimelineMng Create()
	{
        if ( instance_ != null ){
            // 既に存在している
            Debug.Error( "シングルトンオブジェクトTimelineMngを多重生成" );
            return instance_;
        }
        // コンストラクタ
        instance_ = new TimelineMng();
		//初期化
		instance_.Init();
		return instance_;
	}

    public static void Destroy()
	{
        // 既に破棄している
        if ( instance_ == null ) return;

        //終了処理
        instance_.Term();
        // 参照を削除する
        instance_ = null;
    }
		
    // インスタンスを取得する
    public static TimelineMng GetInstance()
	{
        // Returns null before Create and after Destroy.
        return instance_;
    }
		
		
	/*
    * タイムラインリスト取得
    */
	
    public TimelineContainer ReceiveTimelines 
	{
		get {
			return recvTimelines_;
		}
    }
    
    public TimelineContainer SendTimelines 
	{
		get {
			return sendTimelines_;
		}
    }

    public TimelineContainer FollowSearchTimelines 
	{
		get {
			return followSearchTimelines_;
		}
    }



	// 発言キューの先頭を削除
	public void PopSendingQueue() 
    {
		// Removes the oldest queued entry, treating SendingTimelines as first-in, first-out. An
		// empty queue is left as it is.
		if ( SendingTimelines.GetTimelineNum() > 0 ) {
			SendingTimelines.DeleteTimelineAt( 0 );
		}
    }
		
	
	
    /*
    * タイムラインコレクション取得
    */
    public TimelineContainer SendingTimelines
	{
		get;
		private set;
    }	
		
		
		
	/*
    * 制御系
    */	

    private void Init()
	{
 		recvTimelines_ = new TimelineContainer();
        Debug.Assert(recvTimelines_ != null);
 		
 		sendTimelines_ = new TimelineContainer();
        Debug.Assert(sendTimelines_ != null);
 		
 		SendingTimelines = new TimelineContainer();
        Debug.Assert(SendingTimelines != null);

 		followSearchTimelines_ = new TimelineContainer();
 		Debug.Assert(followSearchTimelines_ != null);
   }
    
    private void Term()
	{
   		// Each container gets PreDestroy before its reference is dropped, and after Term every
   		// container property returns null.
   		if ( recvTimelines_ != null ) {
			recvTimelines_.PreDestroy();
			recvTimelines_ = null;
		}
		
       	if ( sendTimelines_ != null ) {
			sendTimelines_.PreDestroy();
			sendTimelines_ = null;
		}
		
       	if ( SendingTimelines != null ) {
            SendingTimelines.PreDestroy();
			SendingTimelines = null;
		}

       	if ( followSearchTimelines_ != null ) {
			followSearchTimelines_.PreDestroy();
			followSearchTimelines_ = null;
		}
    }	
}
}
