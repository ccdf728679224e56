/*
 * Draws one text string with a solritor.Font and holds its display state. Each Message creates its
 * own Font in Init, and when built with another Message it loads that font sharing the other
 * message's font; MessageMng uses this so every pool slot shares slot 0. StartMessage measures the
 * string, turns the current alignment into an offset, draws it and shows it, and Update re-applies
 * isDisp_ to the font every frame. PreDestroy releases the font, after which every method becomes
 * a no-op through its null check on font_.
 */
using UnityEngine;
using solritor;

/**
 * フォントベースのメッセージ表示オブジェクトクラス
 */
public partial class Message
{
  /**
	 * コンストラクタ
	 */
  public Message()
  {
    Init(null);
  }

  /**
	 * コンストラクタ
	 */
  public Message(Message shareMessage)
  {
    Init(shareMessage);
  }

  /**
	 * 参照終了時の事前破棄処理
	 */
  public void PreDestroy() { Term(); }

  /**
	 * 初期化
	 */
  private void Init(Message shareMessage)
  {
    // Runs first because it sets font_ to null; the font is created right after.
    InitParam();

    font_ = new solritor.Font();
    font_.LoadShare("font/font_3232.fce", "font/font_3232", "font/font_3232_dilated",
        shareMessage != null ? shareMessage.GetFont() : null);
  }

  /**
	 * 終了処理
	 */
  private void Term()
  {
    if (font_ != null) {
      font_.PreDestroy();
      font_ = null;
    }
  }

  /**
	 * メインの更新処理
	 */
  public void Update()
  {
    if (font_ != null) {
      // Pushes the stored flag every frame, so SetDisp(bool) and StopMessage's flag take effect
      // here even if the font's state was changed in between.
      font_.SetDisp(isDisp_);
      font_.Update();
    }
  }

  /**
	 * パラメータのリセット
	 */
  public void Reset()
  {
    SetPos(Vector2.zero);
    SetScale(Vector2.one);
    SetPitch(Vector2.zero);
    SetColor(Color.white);
    SetEdgeColor(Color.black);
    SetVertexColor(Color.white);
    SetEdge(false);
    SetAlign(AlignH.Center, AlignV.Center);
    SetBasePosZ(0.0f);
    // Does not stop display or clear the last text. MessageMng.Reset stops all slots before
    // calling this.
    SetLayer(0);

    if (font_ != null) {
      font_.ClearTransform();
    }
  }

  /**
	 * メッセージ表示開始
	 */
  public void StartMessage(string inputStr, Vector3 pos, Vector2 scale, bool isBaseDisp)
  {
    if (font_ != null) {
      Vector2 tmp_ofs;
      Vector2 tmpSize = font_.GetStringDrawSize(inputStr);
      switch (alignH_) {
        case AlignH.Left: tmp_ofs.x = 0.0f; break;
        // Any value outside the enum takes the Center case. For example, a string 200 wide gives x
        // offsets 0, -100 and -200 for Left, Center and Right.
        default: case AlignH.Center: tmp_ofs.x = tmpSize.x * -0.5f; break;
        case AlignH.Right: tmp_ofs.x = tmpSize.x * -1.0f; break;
      }
      switch (alignV_) {
        case AlignV.Top: tmp_ofs.y = 0.0f; break;
        default: case AlignV.Center: tmp_ofs.y = tmpSize.y * -0.5f; break;
        case AlignV.Bottom: tmp_ofs.y = tmpSize.y * -1.0f; break;
      }

      font_.SetPos(pos);
      font_.SetScale(scale);
      // Alignment is baked into the draw offset here, so a later SetAlign has no effect until the
      // next StartMessage.
      font_.DrawString(inputStr, tmp_ofs);
      font_.SetDisp(true);
    }

    // Set even without a font, so GetText and the flag still reflect the call.
    isDisp_ = true;
    text_ = inputStr;
  }

  /**
	 * メッセージ表示終了
	 */
  public void StopMessage()
  {
    if (font_ != null) {
      font_.SetDisp(false);
    }

    isDisp_ = false;
  }

  public void SetParentGameObject(GameObject parentObj)
  {
    if (font_ != null) {
      font_.SetParentGameObject(parentObj);
    }
  }

  public void SetLayer(int layer)
  {
    if (font_ == null)
      return;
    
    // Uses Unity object truthiness: skipped when the font has no GameObject or it has been
    // destroyed.
    if (font_.GetGameObject())
      font_.SetLayer(layer);
  }

  /**
	 * 生死フラグの退避
	 */
  public void SetDisp(bool isDisp)
	{
		isDisp_ = isDisp;
	}

  /**
   * 生死フラグの設定、即時変更かフラグ切替のモード固定表示どちらか設定する。
   */
  public void SetDisp(bool isDisp, bool isImmediately)
  {
    isDisp_ = isDisp;

    if (this.font_ != null)
      this.font_.SetDisp(isDisp, isImmediately);
  }

  /**
	 * ポジションの設定
	 */
  public void SetPos(Vector3 pos)
  {
    if (font_ != null) {
      font_.SetPos(pos);
    }
  }

  /**
	 * スケールの設定
	 */
  public void SetScale(Vector2 scale)
  {
    if (font_ != null) {
      font_.SetScale(scale);
    }
  }

  /**
	 * 字送りの設定
	 */
  public void SetPitch(Vector2 pitch)
  {
    if (font_ != null) {
      font_.SetPitch(pitch);
    }
  }

  /**
	 * 色の設定
	 */
  public void SetColor(Color color)
  {
    if (font_ != null) {
      font_.SetColor(color);
    }
  }

  /**
	 * 色の取得
	 */
  public Color GetColor()
  {
    if (font_ != null) {
      return font_.GetColor();
    }

    // Without a font this is transparent black, with all components zero.
    return new Color();
  }

  /**
	 * 縁部分の色の設定
	 */
  public void SetEdgeColor(Color edgeColor)
  {
    if (font_ != null) {
      font_.SetEdgeColor(edgeColor);
    }
  }

  /**
	 * 縁部分の色の取得
	 */
  public Color GetEdgeColor()
  {
    if (font_ != null) {
      return font_.GetEdgeColor();
    }

    return new Color();
  }

  /**
	 * 頂点カラーの設定
	 */
  public void SetVertexColor(Color vtxColor)
  {
    if (font_ != null) {
      font_.SetVertexColor(vtxColor);
    }
  }

  /**
	 * 縁文字の設定
	 */
  public void SetEdge(bool isEdge)
  {
    if (font_ != null) {
      font_.SetEdge(isEdge);
    }
  }

  /**
	 * アラインの設定
	 */
  public void SetAlign(AlignH alignH, AlignV alignV)
  {
    alignH_ = alignH;
    alignV_ = alignV;
  }

  /**
	 * 自身のビュー空間位置を基準としたワールド空間でのZ軸方向の位置を設定
   * @param posZ		Z軸方向の位置（0.0fで基準位置）
	 */
  public void SetBasePosZ(float posZ)
  {
  }

  /**
	 * 現在表示されているメッセージの行数を取得
	 */
  public float GetCurrentLineNum()
  {
    if (font_ != null) {
      Vector2 size = font_.GetStringCurrentDrawSize();
      Vector2 pitch = font_.GetPitch();
      if (pitch.y > 0.0f) {
        // For example, a drawn height of 96 with pitch 32 gives 3 lines. The result is a float, so
        // a partial line shows as a fraction. A zero pitch, as Reset sets, falls back to the
        // font's default pitch.
        return size.y / pitch.y;
      }
      else {
        Vector2 defPitch = font_.GetDefaultPitch();
        return size.y / defPitch.y;
      }
    }

    return 0.0f;
  }
  /** 指定文字列で表示されるメッセージの行数を取得 */
  public float GetMessageLineNum(string inputStr)
  {
    if (font_ != null) {
      // Measures inputStr rather than the text currently drawn, with the same pitch fallback as
      // GetCurrentLineNum.
      Vector2 size = font_.GetStringDrawSize(inputStr);
      Vector2 pitch = font_.GetPitch();
      if (pitch.y > 0.0f) {
        return size.y / pitch.y;
      }
      else {
        Vector2 defPitch = font_.GetDefaultPitch();
        return size.y / defPitch.y;
      }
    }

    return 0.0f;
  }
}
