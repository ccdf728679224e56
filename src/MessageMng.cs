/*
 * Owns a fixed pool of 1280 Message objects behind one static instance, built by Create and
 * released by Destroy. Init makes a root GameObject, parents every message to it, and builds every
 * message after the first so that it shares slot 0's font. A bitset in usingFlags_ marks which
 * slots are handed out: CreateMessage claims the lowest free slot and DestroyMessage returns it.
 * The index-based setters forward to a slot without checking that bit, and Update drives all slots
 * every frame whether they are claimed or not.
 */
using UnityEngine;
using solritor;
using Debug = solritor.Debug;

/**
 * メッセージオブジェクト管理クラス（立ち上げ時にセットシーケンスから呼び出される共通制御）
 */
public class MessageMng
{
	/// <summary>
	/// Fixed pool size. It also sets the bitset length: (1280 + 31) / 32 = 40 words.
	/// </summary>
	public const int	MESSAGE_MAX				= 1280;

	/// <summary>
	/// Null before Create and after Destroy, so GetInstance returns null at those times.
	/// </summary>
	private static MessageMng	instance_		= null;

	private DispObject			dispObj_		= null;
	private Message[]		messageList_ = null;
	/// <summary>
	/// One bit per slot, with slot i at bit i % 32 of word i / 32. A set bit means CreateMessage
	/// has handed the slot out.
	/// </summary>
	private uint[]				usingFlags_	= null;

	/**
	 * コンストラクタ
	 */
	public MessageMng() {}

	/**
	 * 生成
	 */
	public static MessageMng Create()
	{
		if (instance_ != null) {	// すでにMessageMngが生成されているので弾く
			Debug.Error("シングルトンオブジェクトMessageMngを多重生成");
			// A second call keeps the first manager and its pool and builds no new objects.
			return instance_;
		}
		instance_ = new MessageMng();
		instance_.Init();

		return instance_;
	}

	/**
	 * 破棄
	 */
	public static void Destroy ()
	{
		if (instance_ == null)	// すでにMessageMngが破棄されているので弾く
			return;
		
		instance_.Term();
		instance_ = null;
	}

	/**
	 * インスタンス取得
	 */
	public static MessageMng GetInstance()
			{ return instance_; }

	/**
	 * 初期化処理
	 */
	private void Init()
	{
    dispObj_ = new DispObject();
		GameObject obj = new GameObject("MessageMng_");
    dispObj_.SetGameObject(obj);
    dispObj_.SetTransform(obj.transform);

		// メッセージオブジェクトの追加
		messageList_ = new Message[MESSAGE_MAX];
		Debug.Assert (messageList_ != null);
		for (int i = 0; i < MESSAGE_MAX; i++) {
			if (i == 0) {	// そのバッファの子供が生成される方が描画順がおかしくなる
				messageList_[i] = new Message();
			}
			else {
				messageList_[i] = new Message(messageList_[0]);	// 0番バッファを共有バッファとして描画メッシュを共有
			}
			Debug.Assert (messageList_[i] != null);

			// Every slot starts under the root object, so DestroyMessage and Term can bring
			// reparented messages back to it.
			messageList_[i].SetParentGameObject(obj);
		}

		int usingArrayNum = (MESSAGE_MAX + 31) / 32;
		usingFlags_ = new uint[usingArrayNum];
		Debug.Assert (usingFlags_ != null);
		for (int i = 0; i < usingArrayNum; i++) {
			usingFlags_[i] = 0x0;
		}
	}

	/**
	 * 終了処理
	 */
	private void Term()
	{
		if (usingFlags_ != null) {
			usingFlags_ = null;
		}
		
		if (messageList_ != null) {
			for (int i = 0; i < MESSAGE_MAX; i++) {
				if (messageList_[i] != null) {
          if (dispObj_ != null && dispObj_.GetGameObject() != null) {
            // Each message goes back under the root before its font is released. The root is
            // destroyed only after this loop.
            messageList_[i].SetParentGameObject(dispObj_.GetGameObject());
          }
          messageList_[i].PreDestroy();
          messageList_[i] = null;
				}
			}
			messageList_ = null;
		}

    if (dispObj_ != null) {
      GameObject obj = dispObj_.GetGameObject();
      if (obj != null) {
        Object.Destroy (obj);
        dispObj_.SetGameObject(null);
        dispObj_.SetTransform(null);
      }
      dispObj_ = null;
    }
	}

	/**
	 * メインの更新処理（毎フレーム1回呼び出しのこと）
	 */
	public void Update()
	{
		// Walks all 1280 slots, not only claimed ones, so a slot shown through the index-based
		// StartMessage also updates.
		for (int i = 0; i < MESSAGE_MAX; i++) {
			if (messageList_[i] != null) {
				messageList_[i].Update();
			}
		}
	}

	/**
	 * リセット
	 */
	public void Reset()
	{
		// Stops display first, then resets each slot's drawing parameters. The bitset is left
		// alone, so claimed slots stay claimed.
		StopMessageAll();

		for (int i = 0; i < MESSAGE_MAX; i++) {
			if (messageList_[i] != null) {
				messageList_[i].Reset ();
			}
		}
	}

	/**
	 * オブジェクト新規生成
	 */
	public Message CreateMessage()
	{
		for (int i = 0; i < MESSAGE_MAX; i++) {
			// For example, slot 37 checks word 1, bit 5. The first clear bit wins, so slots are
			// reused lowest-first.
			if ((usingFlags_[i / 32] & (1 << (i % 32))) == 0) {
				usingFlags_[i / 32] |= (uint)(1 << (i % 32));
        // A reused slot is reset so it does not keep the previous owner's position, colours or
        // alignment.
        messageList_[i].Reset ();
				return messageList_[i];
			}
		}

		Debug.Warning ("MessageMng: usable message not found");
		// Returns null once all 1280 slots are claimed, so callers must check.
		return null;
	}

	/**
	 * オブジェクト破棄
	 */
	public void DestroyMessage(Message msg)
	{
		Debug.Assert (msg != null);
		for (int i = 0; i < MESSAGE_MAX; i++) {
			// Matches by reference. A message not found in the pool leaves every flag unchanged.
			if (msg != null && messageList_[i] == msg) {
				messageList_[i].StopMessage();
				if (dispObj_ != null && dispObj_.GetGameObject() != null) {
					// Brings the message back under the root in case its owner reparented it.
					messageList_[i].SetParentGameObject(dispObj_.GetGameObject());
				}
				// Clears only this slot's bit. Text and font settings stay until CreateMessage
				// resets the slot on reuse.
				usingFlags_[i / 32] &= (uint)~(1 << (i % 32));
				return;
			}
		}
	}
	/** 使用中のメッセージ数を取得 */
	public int GetUsingMessageNum()
	{
		int i, num = 0;
		for (i = 0; i < MESSAGE_MAX; i++) {
			if ((usingFlags_[i / 32] & (1 << (i % 32))) != 0) {
				num++;
			}
		}

		return num;
	}

	/** 指定メッセージを取得 */
	public Message GetMessage(int index)
	{
		// An out-of-range index gives null instead of throwing.
		if (index < 0 || index >= MESSAGE_MAX) return null;

		return messageList_[index];
	}

	/**
	 * 指定メッセージの表示開始
	 */
	public void StartMessage(int index, string inputStr, Vector3 pos, Vector2 scale, bool isBaseDisp)
	{
		// Like the other index-based calls, this ignores the claim bit and returns silently on a
		// bad index.
		if (index < 0 || index >= MESSAGE_MAX) return;

		if (messageList_[index] != null) {
			messageList_[index].StartMessage(inputStr, pos, scale, isBaseDisp);
		}
	}

	/**
	 * 指定メッセージの表示停止
	 */
	public void StopMessage(int index)
	{
		if (index < 0 || index >= MESSAGE_MAX) return;

		if (messageList_[index] != null) {
			messageList_[index].StopMessage();
		}
	}

	/** 全てのメッセージを非表示にする */
	public void StopMessageAll()
	{
		for (int i = 0; i < MESSAGE_MAX; i++) {
			this.StopMessage(i);
		}
	}

	/**
	 * 指定メッセージのポジション設定
	 */
	public void SetPos(int index, Vector3 pos)
	{
		if (index < 0 || index >= MESSAGE_MAX) return;

		if (messageList_[index] != null) {
			messageList_[index].SetPos(pos);
		}
	}

	/**
	 * 指定メッセージのスケール設定
	 */
	public void SetScale(int index, Vector2 scale)
	{
		if (index < 0 || index >= MESSAGE_MAX) return;

		if (messageList_[index] != null) {
			messageList_[index].SetScale(scale);
		}
	}

	/**
	 * 指定メッセージの字送りの設定
	 */
	public void SetPitch(int index, Vector2 pitch)
	{
		if (index < 0 || index >= MESSAGE_MAX) return;

		if (messageList_[index] != null) {
			messageList_[index].SetPitch(pitch);
		}
	}

	/**
	 * 指定メッセージの色の設定
	 */
	public void SetColor(int index, Color color)
	{
		if (index < 0 || index >= MESSAGE_MAX) return;

		if (messageList_[index] != null) {
			messageList_[index].SetColor(color);
		}
	}

	/**
	 * 指定メッセージの縁部分の色の設定
	 */
	public void SetEdgeColor(int index, Color edgeColor)
	{
		if (index < 0 || index >= MESSAGE_MAX) return;

		if (messageList_[index] != null) {
			messageList_[index].SetEdgeColor(edgeColor);
		}
	}

	/**
	 * 指定メッセージの頂点カラー設定
	 */
	public void SetVertexColor(int index, Color vtxColor)
	{
		if (index < 0 || index >= MESSAGE_MAX) return;

		if (messageList_[index] != null) {
			messageList_[index].SetVertexColor(vtxColor);
		}
	}

	/**
	 * 指定メッセージの縁文字設定
	 */
	public void SetEdge(int index, bool isEdge)
	{
		if (index < 0 || index >= MESSAGE_MAX) return;

		if (messageList_[index] != null) {
			messageList_[index].SetEdge(isEdge);
		}
	}

	/**
	 * 指定メッセージのアライン設定
	 */
	public void SetAlign(int index, Message.AlignH alignH, Message.AlignV alignV)
	{
		if (index < 0 || index >= MESSAGE_MAX) return;

		if (messageList_[index] != null) {
			messageList_[index].SetAlign(alignH, alignV);
		}
	}

	/**
	 * 指定メッセージの自身のビュー空間位置を基準としたワールド空間でのZ軸方向の位置を設定
	 * @param index		メッセージ管理番号
	 * @param posZ		Z軸方向の位置（0.0fで基準位置）
	 */
	public void SetBasePosZ(int index, float posZ)
	{
		if (index < 0 || index >= MESSAGE_MAX) return;

		if (messageList_[index] != null) {
			messageList_[index].SetBasePosZ(posZ);
		}
	}
}
