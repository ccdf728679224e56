/*
 * Scrolls one material texture's offset each frame by speed_ times the frame time and folds it
 * back into repeatArea_. Start sets the texture to clamp when extendedRepeat_ is set and to repeat
 * otherwise. Update then accumulates the offset, wraps each axis inside the area, and writes the
 * result to the material.
 */
using UnityEngine;

// テクスチャをスクロールさせる
public class EffectScrollTex : MonoBehaviour {
	[SerializeField]
	// スクロールさせる方向と速度
	private Vector2 speed_ = Vector2.zero;
	[SerializeField]
	// 操作するテクスチャの名前
	private string textureName_ = "_MainTex";
	[SerializeField]
	// 繰り返し設定を手動で設定するかどうか
	private bool extendedRepeat_ = false;
	[SerializeField]
	// テクスチャの繰り返し範囲
	// x = x, y = y, width = 繰り返し間隔, height = 繰り返し間隔
	// 繰り返し設定を行わない場合にも使用する
	private Rect repeatArea_ = new Rect(0f, 0f, 1f, 1f);
	
	[SerializeField]
	// オフセット
	private Vector2 offset_ = Vector2.zero;
	
	void Start() {
		Texture tex = renderer.material.GetTexture( textureName_ );
		if( extendedRepeat_ ) {
			tex.wrapMode = TextureWrapMode.Clamp;
		}
		else {
			tex.wrapMode = TextureWrapMode.Repeat;
		}
	}
	void Update() {
		offset_ += speed_ * Time.deltaTime;
		
		// オフセットを補正する
		offset_.x = Mathf.Repeat( offset_.x - repeatArea_.x, repeatArea_.width ) + repeatArea_.x;
		// Each axis is folded into [area start, start + size). For example, x = 0.2, width = 0.5
		// and offset 0.9 gives Repeat(0.7, 0.5) = 0.2, plus 0.2, which is 0.4.
		offset_.y = Mathf.Repeat( offset_.y - repeatArea_.y, repeatArea_.height ) + repeatArea_.y;
		
		renderer.material.SetTextureOffset( textureName_, offset_ );
	}
}
