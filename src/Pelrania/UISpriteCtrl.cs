using UnityEngine;

namespace Pelrania
{
/// <summary>
/// A solritor sprite (.uss) shown as a UI part. It takes no input. Position, rotation, scale and
/// display are pushed to the sprite on Update, and the animation advances one frame per Update
/// unless auto tick is off (the caller then ticks GetSprite() itself).
/// </summary>
public class UISpriteCtrl : UICtrl
{
	//! メンバ変数
	private string				animName_ = null;		//!< 現在のアニメ名
	private bool				isAutoTickAnim_ = true;	//!< アニメを自動で進めるか
	private Color				color_ = Color.white;	//!< 頂点カラー
	private solritor.Sprite		spr_ = null;			//!< スプライト

	//! コンストラクタ
	public UISpriteCtrl(UISpriteBuildInfo buildInfo)
	{
		Init(buildInfo);
	}

	//! 破棄前処理
	public override void PreDestroy()
	{
		Term();
	}

	//! 初期化
	private void Init(UISpriteBuildInfo buildInfo)
	{
		ctrlType_ = UICtrlType.Sprite;

		isEnable_ = true;
		isDisp_ = true;
		isInput_ = false;
		name_ = buildInfo.name_;
		nameHash_ = solritor.Util.GetStrHash(buildInfo.name_);
		pos_ = buildInfo.pos_;
		scale_ = buildInfo.scale_;

		spr_ = LoadSprite(buildInfo.resPath_, buildInfo.shareName_);
		SetAnimNo(buildInfo.animName_);
	}

	//! 終了
	private void Term()
	{
		if(spr_ != null)
		{
			spr_.PreDestroy();
			spr_ = null;
		}
	}

	//! 更新
	public override void Update()
	{
		if(spr_ == null)
		{
			return;
		}
		if(isAutoTickAnim_)
		{
			spr_.TickAnim(1.0f, false);
		}
		UpdateSprite(spr_, this);
	}

	//! 表示設定
	public override void SetDisp(bool isDisp)
	{
		SetDisp(isDisp, false);
	}

	//! 表示設定(即時指定付き)
	public override void SetDisp(bool isDisp, bool isImmediately)
	{
		isDisp_ = isDisp;
		if(spr_ != null)
		{
			spr_.SetDisp(IsDisp(), isImmediately);
		}
	}

	//! 親ゲームオブジェクト設定
	public override void SetParentGameObject(GameObject parentObj)
	{
		if(spr_ != null)
		{
			spr_.SetParentGameObject(parentObj);
		}
	}

	//! アニメ変更(同じ名前なら何もしない、変わったら先頭から再生)
	public void SetAnimNo(string animName)
	{
		animName_ = ChangeAnim(spr_, animName_, animName);
	}

	//! アニメを自動で進めるか
	public void SetAutoTickAnim(bool isAutoTick)
	{
		isAutoTickAnim_ = isAutoTick;
	}

	//! 頂点カラー設定
	public void SetColor(Color color)
	{
		color_ = ChangeColor(spr_, color_, color);
	}

	//! スプライト取得
	public solritor.Sprite GetSprite()
	{
		return spr_;
	}

	//----------------------------------------------------------------
	// UISpriteButtonCtrlと共用
	//----------------------------------------------------------------

	//! スプライト生成と読み込み
	// shareName names a live Sprite or SpriteButton control whose materials are borrowed; that
	// control must outlive this one. The sprite is always created, so GetSprite() is never null,
	// but it stays empty when resPath is empty or the asset is missing.
	internal static solritor.Sprite LoadSprite(string resPath, string shareName)
	{
		solritor.Sprite shareSpr = null;
		if(!string.IsNullOrEmpty(shareName))
		{
			UICtrl shareCtrl = UIMng.GetInstance().SearchControlByName(shareName);
			if(shareCtrl is UISpriteCtrl)
			{
				shareSpr = ((UISpriteCtrl)shareCtrl).GetSprite();
			}
			else if(shareCtrl is UISpriteButtonCtrl)
			{
				shareSpr = ((UISpriteButtonCtrl)shareCtrl).GetSprite();
			}
		}

		solritor.Sprite spr = new solritor.Sprite(0);
		if(!string.IsNullOrEmpty(resPath))
		{
			spr.LoadShare(resPath, shareSpr, string.Empty);
		}
		return spr;
	}

	//! アニメ変更(新しいアニメ名を返す)
	internal static string ChangeAnim(solritor.Sprite spr, string curName, string newName)
	{
		if(string.IsNullOrEmpty(newName) || newName == curName)
		{
			return curName;
		}
		if(spr != null)
		{
			spr.SetAnimNo(newName);
			spr.RestartAnim();
		}
		return newName;
	}

	//! 頂点カラー変更(新しい色を返す)
	internal static Color ChangeColor(solritor.Sprite spr, Color curColor, Color newColor)
	{
		if(spr != null && newColor != curColor)
		{
			spr.SetVertexColor(newColor);
		}
		return newColor;
	}

	//! 位置,回転,スケール,表示をスプライトに反映して更新
	internal static void UpdateSprite(solritor.Sprite spr, UICtrl ctrl)
	{
		spr.SetPos(ctrl.GetPos());
		spr.SetRot(ctrl.GetRot());
		spr.SetScale(ctrl.GetScale());
		spr.SetDisp(ctrl.IsDisp());
		spr.Update();
	}
}
}
