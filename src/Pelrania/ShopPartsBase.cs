/*
 * Holds shared state for shop UI parts: shown, operable, grayed out, highlighted and highlight
 * type. It exposes virtual accessors so subclasses can react to changes, and it maps the gray-out
 * and highlight combination to a base color, either from the current state or from flags given to
 * the static overload.
 */
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// UIパーツ　ベース
	/// </summary>
	public class ShopPartsBase {

		/// 表示アクティベート
		protected bool isDisp_;
		/// 操作フラグ
		protected bool isOperate_;
		/// グレーアウトフラグ
		protected bool isGrayOut_;
		/// ハイライト表示
		protected bool isHighlight_;
		/// ハイライトの表示タイプ
		protected int highlightType_;
		
		/// コンストラクタ
		public ShopPartsBase()
		{
			//表示は普通に表示
			isDisp_ = true;
			//選べる状態
			isOperate_ = true;
			//通常表示になっている
			isGrayOut_ = false;
			//ハイライトもしてない
			isHighlight_ = false;
			//ハイライトの選択肢で一個目
			highlightType_ = 0;
		}
		
		/// 表示のオンオフを設定する
		public virtual void SetDisp(bool isDisp)
		{
			// Defaults to non-immediate.
			SetDisp(isDisp, false);
		}

		/// 表示のオンオフを設定する
		public virtual void SetDisp(bool isDisp, bool isImmediately)
		{
			// The base class ignores isImmediately and only records the flag.
			isDisp_ = isDisp;
		}
		/// 表示のオンオフ状態を取得
		public virtual bool IsDisp()
		{
			return isDisp_;
		}

		/// 操作を受け付けるかどうかを設定する
		public virtual void SetOperate(bool isOperate)
		{
			isOperate_ = isOperate;
		}

		/// 操作を受け付けているかどうかチェックする
		public virtual bool IsOperate()
		{
			return isOperate_;
		}

		/// グレーアウトを行うかを設定する
		public virtual void SetGrayOut(bool isGrayOut)
		{
			isGrayOut_ = isGrayOut;
		}	
		
		/// グレーアウトするか
		public virtual bool IsGrayOut()
		{
			return isGrayOut_;
		}
		
		/// ハイライト表示を行うかを設定する
		public virtual void SetHighlight(bool isHighlight)
		{
			isHighlight_ = isHighlight;
		}

		/// ハイライト表示に設定されているか
		public virtual bool IsHighlight()
		{
			return isHighlight_;
		}
		
		/// ハイライトタイプを設定
		public virtual void SetHighlightType( int highlightType )
		{
			highlightType_ = highlightType;
		}
		
		/// ハイライトタイプを取得
		public virtual int GetHighlightType()
		{
			return highlightType_;
		}

		// 色取得
		public virtual Color GetBaseColor()
		{
			return GetBaseColor(isGrayOut_, isHighlight_, highlightType_);
		}
		/// <summary>
		/// Static so callers can get a color without an instance; highlightType 0 picks the first
		/// highlight color and any other value the second, so gray-out, highlight and type 3 gives
		/// GRAY_OUT_HIGHLIGHT1_COLOR.
		/// </summary>
		public static Color GetBaseColor(bool isGrayOut, bool isHighlight, int highlightType)
		{
			Color color;

			if(isGrayOut){
				if(isHighlight){
					color = (highlightType == 0) ? GameConst.GRAY_OUT_HIGHLIGHT0_COLOR : GameConst.GRAY_OUT_HIGHLIGHT1_COLOR;
				}else{
					color = GameConst.GRAY_OUT_COLOR;
				}
			}else{
				if(isHighlight){
					color = (highlightType == 0) ? GameConst.HIGHLIGHT0_COLOR : GameConst.HIGHLIGHT1_COLOR;
				}else{
					// With neither flag set, the color is white.
					color = Color.white;
				}
			}

			return color;
		}
	}
}
