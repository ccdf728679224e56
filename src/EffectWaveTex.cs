/*
 * Moves the main texture offset along a sine wave on each axis. Every frame the angle advances by
 * the angular velocity times the frame time and is wrapped into 0..2π. The offset becomes
 * amplitude × sin(angle) and is written to _MainTex. An axis whose angular velocity is zero skips
 * the recompute and keeps offset_ as it stands.
 */
using UnityEngine;

// uvをsin波でスクロールさせる
public class EffectWaveTex : MonoBehaviour {
	[SerializeField]
	// 振幅
	private Vector2 amplitude_ = Vector2.zero;
	[SerializeField]
	// 角速度
	private Vector2 angularVelocity_ = Vector2.zero;
	
	[SerializeField]
	// 角度
	// angularVelocityを0にして角度を指定すると、
	// 自動で動かないようにできます
	private Vector2 angle_ = Vector2.zero;
	[SerializeField]
	// オフセット
	private Vector2 offset_ = Vector2.zero;
	
	void Start() {
		renderer.material.mainTexture.wrapMode = TextureWrapMode.Repeat;
	}
	void Update() {
		// 角度の更新
		angle_ += angularVelocity_ * Time.deltaTime;
		
		// オフセットの更新:uv
		// 速度が0の場合は計算しない
		if (angularVelocity_.x != 0) {
			// Wrapping keeps the angle small however long the effect runs. For example, 7.0
			// becomes about 0.717.
			angle_.x = Mathf.Repeat(angle_.x, 2 * Mathf.PI);
			offset_.x = amplitude_.x * Mathf.Sin(angle_.x);
		}
		if (angularVelocity_.y != 0) {
			angle_.y = Mathf.Repeat(angle_.y, 2 * Mathf.PI);
			offset_.y = amplitude_.y * Mathf.Sin(angle_.y);
		}
		
		renderer.material.SetTextureOffset("_MainTex", offset_);
	}
}
