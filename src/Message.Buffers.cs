/*
 * Holds the per-message state of Message: display flag, alignment, a cached mesh size, a transform
 * buffer, the font and the last text started. InitParam puts these back to defaults: hidden,
 * centred both ways, zero size, zero position and rotation with unit scale, and no font.
 */
using UnityEngine;


public partial class Message
{
  private bool isDisp_;
  /// <summary>
  /// Read only when StartMessage turns it into a draw offset, so changing it does not move text
  /// already drawn.
  /// </summary>
  private AlignH alignH_;
  private AlignV alignV_;
  private MeshBuf meshBuf_;
  private TRSBuf trsBuf_;
  private solritor.Font font_;
  private string text_;

  /**
	 * 各種パラメータの初期化
	 */
  private void InitParam()
  {
    isDisp_ = false;
    alignH_ = AlignH.Center;
    alignV_ = AlignV.Center;
    meshBuf_.Clear();
    trsBuf_.Clear();
    // Init creates the font straight after this call, so font_ is null only briefly or after Term.
    font_ = null;
  }

  public solritor.Font GetFont()
  {
    return this.font_;
  }

  /** 最後に表示開始した文字列 */
  public string GetText()
  {
    return this.text_;
  }

  /**
	 * メッシュ生成パラメータのキャッシュ
	 */
  private struct MeshBuf
  {
    public bool isCached;
    public Vector2 size;

    public void Clear()
    {
      isCached = false;
      size = Vector2.zero;
    }

    public void CacheParam(Vector2 _size)
    {
      size = _size;
    }

    public bool IsParamEqualToCache(Vector2 _size)
    {
      return _size == size;
    }
  }

  /**
	 * トランスフォームパラメータのバッファ
	 */
  private struct TRSBuf
  {
    public Vector3 pos;
    public Vector3 rot;
    public Vector3 scale;

    public void Clear()
    {
      pos = Vector3.zero;
      rot = Vector3.zero;
      scale = Vector3.one;
    }
  }

  /**
	 * 水平方向のアライン
	 */
  public enum AlignH
  {
    Left = 0,
    Center = 1,
    Right = 2,
  }

  /**
	 * 垂直方向のアライン
	 */
  public enum AlignV
  {
    Top = 0,
    Center = 1,
    Bottom = 2,
  }
}
