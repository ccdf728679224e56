/**
 * @file EnemyViewPartsBase.cs
 * @brief EnemyViewer用フォースコンポーネントの基本クラスです.
 */

using UnityEngine;

/**
 * @brief EnemyViewer用フォースコンポーネントの基本クラスです.
 */
public class EnemyViewPartsBase {

	// protected members.

	protected bool		isDisp_				= true;		// 表示フラグ.
	/// <summary>
	/// Both flags start true; subclasses may override them in their own Init.
	/// </summary>
	protected bool		isOperate_			= true;		// 操作フラグ.



	// public members.

	// コンストラクタ.
	public EnemyViewPartsBase() {
		// デフォルトのフラグを設定.
		isDisp_		= true;
		isOperate_	= true;
	}

	// 表示フラグを設定します.
	public void SetDisp(bool isDisp) {
		// 表示フラグを設定.
		isDisp_ = isDisp;
	}

	// 操作フラグを設定します.
	public void SetOperate(bool isOperate) {
		// 操作フラグを設定.
		isOperate_ = isOperate;
	}

}
