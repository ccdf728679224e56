/*
 * Shows a search bar made of two UI controls, a text input frame and a banner, each paired with a
 * message control and placed just below the HomeNaviBar area. Create builds the controls through
 * UIMng and Destroy removes them. Between those calls the owner sets flags and the search text,
 * then calls ManualUpdate once per frame. ManualUpdate trims the text, applies position, size,
 * visibility and input state, and redraws the text only when it has changed. The global display
 * and operate flags are ANDed with per-button flags, so a control shows only when both allow it.
 */
using UnityEngine;

namespace Pelrania
{
///////////////////////////////
//	FollowSearch
///////////////////////////////
public class FollowSearch : MonoBehaviour
{
/// <summary>
/// Depth values for the three layers: messages -17.18, form button -17.16, banner -17.14; changing
/// them changes which control is drawn over which.
/// </summary>
private const float BTN_POS_Z									= -17.16f;
private const float BNR_POS_Z									= -17.14f;
private const float MSG_POS_Z									= -17.18f;
private const float BASE_DISP_SIZE_X							= 256f;
private const float BASE_DISP_SIZE_Y							= 96f;
/// <summary>
/// Caps the bar height at this fraction of the bar width; for a width of 1080 the height can be at
/// most 216.
/// </summary>
private const float ITEM_ICON_DISP_RATIO_MAX_X					= 0.2f;
private const float ITEM_ICON_DISP_OFS_RATIO_X					= 0.55f;
private const float ITEM_ICON_DISP_OFS_RATIO_Y					= 0f;
private const float ITEM_ICON_DISP_SIZE_RATIO_X					= 0.75f;
private const float ITEM_ICON_DISP_SIZE_RATIO_Y					= 0.75f;
/// <summary>
/// Resource heights the text is authored for; SetupButtonDisp divides the on-screen height by these
/// to get the text scale.
/// </summary>
private const float BTN_MSG_RES_SIZE_Y							= 64f;
private const float BTN_DISP_SIZE_RATIO_Y						= 0.6f;
private const float MSG_RES_SIZE_Y								= 112f;
private const float MSG_DISP_MARGIN_RATIO_X						= 0.05f;
/// <summary>
/// Entry order must match BTN_ID: index 0 is FORM, index 1 is BANNER, because Init and
/// SetupButtonDisp index this array by the enum value.
/// </summary>
private readonly static UIWindowButtonBuildInfo[] g_winInfoList = {
	new UIWindowButtonBuildInfo(
		"WinFolSFrm", Vector3.zero, Vector2.zero, GameConst.CommonTextInputUvs,
		false, 0, 1, 0, "common/button_01", string.Empty
	),
	new UIWindowButtonBuildInfo(
		"WinFolSBnr", Vector3.zero, Vector2.zero, GameConst.CommonListBarUvs,
		false, 0, 0, 0, "common/button_01", string.Empty
	),
};
private readonly static Color g_msgColor						= Color.black;
/// <summary>
/// Paired by index with g_winInfoList; each message control is drawn over the button at the same
/// index.
/// </summary>
private readonly static UIMessageBuildInfo[] g_msgInfoList = {
	new UIMessageBuildInfo(
		"MsgFolSFrm", Vector3.zero, Vector2.one, null
	),
	new UIMessageBuildInfo(
		"MsgFolSBnr", Vector3.zero, Vector2.one, null
	),
};

// ボタン種別
public enum BTN_ID : int
{
	FORM				= 0,				//入力枠
	BANNER				= 1,				//バナー
	NUM					= 2,
};

// ボタン情報
private struct BtnInfo
{
	/// <summary>
	/// Per-button flags that SetupButtonDisp combines with the component-wide isDisp_ and
	/// isOperate_ each frame.
	/// </summary>
	public bool					isDisp;
	public bool					isOperate;
	public bool					isPress;
	public UIWindowButtonCtrl	btnCtrl;
	public UIMessageCtrl		msgCtrl;
	/// <summary>
	/// Text area size the text was last drawn at; a change forces a redraw even if the string is
	/// unchanged.
	/// </summary>
	public Vector2				msgDrawSize;

	public BtnInfo(bool _isDisp, bool _isOperate, bool _isPress)
	{
		isDisp			= _isDisp;
		isOperate		= _isOperate;
		isPress			= _isPress;
		btnCtrl			= null;
		msgCtrl			= null;
		msgDrawSize		= Vector2.zero;
	}
}

/// <summary>
/// Global flags; a button is shown or operable only if this and its own BtnInfo flag are both true.
/// </summary>
private bool				isDisp_;
private bool				isOperate_;
[SerializeField]
private string				searchName_				= string.Empty;
/// <summary>
/// Last string drawn, shared by both buttons; SetupButtonDisp compares the new string with it to
/// skip font redraws.
/// </summary>
private string				msgSearchName_			= string.Empty;
private string				inputtingText_			= string.Empty;
private TextTagParser		parser_;
private BtnInfo[]			btnInfoes_;
/// <summary>
/// When true, the form shows the confirmed name, then the pending input in DimGray, then a blinking
/// underscore cursor.
/// </summary>
private bool				inputting_;



//	生成/初期化
public static FollowSearch Create()
{
	// Creates its own GameObject and builds controls with no parent object; if adding the
	// component fails, the object is destroyed and null is returned.
	GameObject obj		= new GameObject("FollowSearch_");
	if(obj != null)
	{
		FollowSearch search		=obj.AddComponent<FollowSearch>();
		if(search != null)
		{
			search.Init(null);
			return search;
		}
		else Destroy(obj);
	}
	return null;
}

//	削除/終了化
public static void Destroy(FollowSearch search)
{
	// Term runs first so the UIMng controls are deleted before the owning GameObject goes away.
	if(search != null)
	{
		search.Term();
		Destroy(search.gameObject);
	}
}

//	手動更新
public void ManualUpdate()
{
	// Trimming comes before layout, so the text drawn this frame already fits the length limit.
	LimitSearchNameLength();

	SetupButtonDisp();
}

//	UIの有効/無効設定
public void SetUIEnable(bool isUIEnable)
{
	if(btnInfoes_ != null)
	{
		for(int i = 0;i < (int)BTN_ID.NUM;i++)
		{
			var btnCtrl	= btnInfoes_[i].btnCtrl;
			var msgCtrl	= btnInfoes_[i].msgCtrl;
			if(btnCtrl != null)
			{ btnCtrl.SetEnable(isUIEnable); }
			if(msgCtrl != null)
			{ msgCtrl.SetEnable(isUIEnable); }
		}
	}
}

//	表示/非表示設定
public void SetDisp(bool isDisp)
{
	SetDisp(isDisp, false);
}
public void SetDisp(bool isDisp, bool isImmediately)
{
	// The flag is stored so later ManualUpdate calls keep using it; isImmediately only applies to
	// this call, as ManualUpdate calls SetDisp with the flag alone.
	isDisp_	= isDisp;

	if(btnInfoes_ != null)
	{
		for(int i = 0;i < (int)BTN_ID.NUM;i++)
		{
			var btnCtrl	=btnInfoes_[i].btnCtrl;
			var msgCtrl	=btnInfoes_[i].msgCtrl;
			if(btnCtrl != null)
			{ btnCtrl.SetDisp(isDisp_, isImmediately); }
			if(msgCtrl != null)
			{ msgCtrl.SetDisp(isDisp_, isImmediately); }
		}
	}
}

//	操作可能/不可能設定
public void SetOperate(bool isOperate)
{
	// Only stored; it reaches the buttons through SetInput on the next ManualUpdate.
	isOperate_	= isOperate;
}
public bool IsOperating()
{
	// True if any one button reports it is being operated.
	if(btnInfoes_ != null)
	{
		for(int i = 0;i < (int)BTN_ID.NUM;i++)
		{
			var btnCtrl	= btnInfoes_[i].btnCtrl;
			if(btnCtrl != null && btnCtrl.IsOperating()) return true;
		}
	}
	return false;
}

//	ボタン全リセット
public void ResetAllButton()
{
	if(btnInfoes_ != null)
	{
		for(int i = 0;i < (int)BTN_ID.NUM;i++)
		{
			var btnCtrl		=btnInfoes_[i].btnCtrl;
			if(btnCtrl != null) btnCtrl.Reset();
		}
	}
}

//	特定ボタン表示設定
public void SetButtonDisp(BTN_ID id, bool isDisp)
{
	if(btnInfoes_ != null)
	{
		// The id is used directly as an array index, so it must be FORM or BANNER, not NUM.
		btnInfoes_[(int)id].isDisp		= isDisp;
	}
}

//	特定ボタン操作可能/不可能設定
public void SetButtonOperate(BTN_ID id, bool isOperate)
{
	if(btnInfoes_ != null)
	{
		btnInfoes_[(int)id].isOperate	= isOperate;
	}
}

//	特定ボタン押している/いない設定
public void SetButtonPress(BTN_ID id, bool isPress)
{
	if(btnInfoes_ != null)
	{
		// ORed with UIMng focus when choosing the pressed animation; SetupButtonDisp ignores it
		// for BANNER.
		btnInfoes_[(int)id].isPress		= isPress;
	}
}

//	特定ボタン決定しているか
public bool IsButtonDecide(BTN_ID id)
{
	if(btnInfoes_ != null)
	{
		var btnCtrl		= btnInfoes_[(int)id].btnCtrl;
		if(btnCtrl != null && btnCtrl.IsDecide()) return true;
	}
	return false;
}

//	検索用の名前を設定する
public void SetSearchName(string searchName)
{
	searchName_		= searchName;
}
public string GetSearchName()
{
	return searchName_;
}
public void LimitSearchNameLength()
{
	// Empty or null names are left as they are.
	if(!string.IsNullOrEmpty(searchName_))
	{
		// Trims one character at a time from the end until GetStrSjisLength reports at most 20.
		// For example, 12 characters measured as 2 each give 24, so two are removed, leaving 10
		// measured as 20.
		var beginLen	= searchName_.Length;
		while(true)
		{
			var strLen		= solritor.Util.GetStrSjisLength(searchName_);
			// ちょうどの場合は不都合が起きるかもしれないのでとりあえず20でregexにかけていた時と比較に<=にしときます
			if(strLen <= 20 || 0 >= beginLen)
			{ break; }
			// When beginLen reaches 0 the name becomes empty and the next pass exits on the 0 >=
			// beginLen test.
			--beginLen;
			searchName_		= searchName_.Substring(0, beginLen);
		}
	}
}



/// <summary>
/// Registers the build info lists with UIMng, then for each BTN_ID adds a button and its message,
/// finds them by name, and stores them in btnInfoes_. Each button starts shown, operable and not
/// pressed.
/// </summary>
private void Init(GameObject parentObj)
{
	// 表示設定
	isDisp_		= false;
	// GUIボタン設定
	UIMng.GetInstance().AddWindowButtonList(g_winInfoList);
	// GUIメッセージ設定
	UIMng.GetInstance().AddMessageList(g_msgInfoList);
	// ボタン情報設定
	btnInfoes_	= new BtnInfo[(int)BTN_ID.NUM];
	solritor.Debug.Assert(btnInfoes_ != null);
	for(int i = 0;i < (int)BTN_ID.NUM;i++)
	{
		btnInfoes_[i]	= new BtnInfo(true, true, false);

		// ボタン
		UIMng.GetInstance().AddWindowButton(g_winInfoList[i]);
		// The control is looked up by the name from the build info, so names in g_winInfoList must
		// be unique within UIMng.
		var btnCtrl	= (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(g_winInfoList[i].name_);
		btnInfoes_[i].btnCtrl	= btnCtrl;

		// メッセージ
		UIMng.GetInstance().AddMessage(g_msgInfoList[i]);
		var msgCtrl	= (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(g_msgInfoList[i].name_);
		btnInfoes_[i].msgCtrl	= msgCtrl;
		if(msgCtrl != null) msgCtrl.SetColor(g_msgColor);

		// 親のGameObjectを指定
		if(parentObj != null)
		{
			if(btnCtrl != null) btnCtrl.SetParentGameObject(parentObj);
			if(msgCtrl != null) msgCtrl.SetParentGameObject(parentObj);
		}
	}
	// テキストプロセッサ生成
	CreateTagParser();
	// 検索の名前をクリアする
	searchName_		= string.Empty;
	msgSearchName_	= string.Empty;
}
private void Term()
{
	// テキストプロセッサ削除
	DestroyTagParser();
	// ボタン情報削除
	if(btnInfoes_ != null)
	{
		// Walks the buttons in reverse, detaching each control from its parent before UIMng
		// deletes it, and clears the references so later calls see null.
		for(int i = (int)BTN_ID.NUM - 1;i >= 0;i--)
		{
			if(btnInfoes_[i].msgCtrl != null)
			{
				btnInfoes_[i].msgCtrl.SetParentGameObject(null);
				UIMng.GetInstance().DeleteControl(btnInfoes_[i].msgCtrl);
				btnInfoes_[i].msgCtrl	= null;
			}
			if(btnInfoes_[i].btnCtrl != null)
			{
				btnInfoes_[i].btnCtrl.SetParentGameObject(null);
				UIMng.GetInstance().DeleteControl(btnInfoes_[i].btnCtrl);
				btnInfoes_[i].btnCtrl	= null;
			}
		}
		btnInfoes_		= null;
	}
}

//	表示位置を取る
public static Vector3 GetSuitableDispPos()
{
	// The y value puts the bar's top edge homeSize.y below the half-height line. For a 1920
	// height, ratio 1, a 120 bar and a 96 height: 960 - (120 + 48) = 792.
	var homeSize	= HomeNaviBar.GetSuitableDispSize();
	var size		= GetSuitableDispSize();
	Vector3 pos;
	var resSize		= GameConst.GetResolution();
	var ratio		= GameConst.GetResolutionRatio();
	pos.x			= 0f;
	pos.y			= (resSize.y * 0.5f / ratio) - (homeSize.y + size.y * 0.5f);
	pos.z			= BNR_POS_Z;
	return pos;
}
//	表示サイズを取る
public static Vector2 GetSuitableDispSize()
{
	Vector2 size;
	var ratio	= GameConst.GetResolutionRatio();
	var dpiRatio= GameConst.GetDpiRatio();
	size.x		= GameConst.GetResolution().x / ratio;
	// Height scales with the DPI ratio and screen-inch factor: ratio 1, dpi 1.5 and inch factor 1
	// give 144, then the clamp below applies.
	size.y		= BASE_DISP_SIZE_Y / ratio * dpiRatio;
	// インチ数に対する拡大補正を掛ける
	size.y		*= GameConst.scaleByScreenInch;
	// アイテム画像の大きさを超えない程度にあわせる
	float sizeMax	= size.x * ITEM_ICON_DISP_RATIO_MAX_X;
	if(size.y > sizeMax)
	{ size.y	= sizeMax; }
	return size;
}
//	ボタンの適切な位置を取る
private Vector3 GetButtonSuitableDispPos(BTN_ID id)
{
	Vector3 ofsPos		= Vector3.zero;
	if(id == BTN_ID.FORM)
	{
		var pos			= GetSuitableDispPos();
		var size		= GetSuitableDispSize();
		// The form starts 10% of the bar width right of the bar centre, is 70% of the bar width
		// wide and 60% of its height tall.
		ofsPos.x		= pos.x + size.x * 0.1f;
		ofsPos.y		= pos.y + (size.y * ITEM_ICON_DISP_OFS_RATIO_Y);
		ofsPos.z		= BTN_POS_Z;
	}
	else if(id == BTN_ID.BANNER)
	{
		ofsPos			= GetSuitableDispPos();
	}
	return ofsPos;
}
//	ボタンの適切なサイズを取る
private Vector2 GetButtonSuitableDispSize(BTN_ID id)
{
	var pos			= Vector2.zero;
	if(id == BTN_ID.FORM)
	{
		var size		= GetSuitableDispSize();
		pos.x			= size.x * 0.7f;
		pos.y			= size.y * BTN_DISP_SIZE_RATIO_Y;
	}
	else if(id == BTN_ID.BANNER)
	{
		pos				= GetSuitableDispSize();
	}
	return pos;
}
private void SetupButtonDisp()
{
	// Nothing is laid out before Init or after Term.
	if(btnInfoes_ == null) return;

	string drawStr	=string.Empty;
	if(inputting_)
	{
		// Cursor visible for frames 0 to 29 of each 60-frame cycle and wrapped in a Transparency
		// colour tag for frames 30 to 59.
		bool isBlink		=(Time.frameCount % 60) < 30;
		drawStr				=searchName_
							+ "<color=DimGray>" + inputtingText_ + "</color>"
							+ (!isBlink ? "<color=Transparency>" : string.Empty)
							+ "_"
							+ (!isBlink ? "</color>" : string.Empty);
	}
	else
	{
		drawStr				=searchName_;
	}

	for(int i = 0;i < (int)BTN_ID.NUM;i++)
	{
		// Ctrlの存在チェック
		var btnCtrl		= btnInfoes_[i].btnCtrl;
		var msgCtrl		= btnInfoes_[i].msgCtrl;
		if(btnCtrl == null || msgCtrl == null) return;
		// 表示と操作
		bool isDisp		= isDisp_ && btnInfoes_[i].isDisp;
		bool isOperate	= isOperate_ && btnInfoes_[i].isOperate;
		// 押している
		bool isPress	= (UIMng.GetInstance().GetFocusControl() == btnCtrl)
						|| btnInfoes_[i].isPress;
		// The banner never shows the pressed animation.
		if(i == (int)BTN_ID.BANNER) isPress = false;

		// 全般の設定
		btnCtrl.SetEnable(true);
		btnCtrl.SetDisp(isDisp);
		btnCtrl.SetInput(isOperate);

		// 位置設定
		Vector3 pos			= GetButtonSuitableDispPos((BTN_ID)i);
		Vector2 size		= GetButtonSuitableDispSize((BTN_ID)i);
		btnCtrl.SetPos(pos);
		btnCtrl.SetSize(size);
		// The pressed look is shown by switching the off-state animation number between the
		// entry's on and off numbers.
		btnCtrl.SetOffAnimNo(isPress ?
				g_winInfoList[i].animNoOn_ :
				g_winInfoList[i].animNoOff_);
		// ボタンが決定していたら１フレーム分リセットする
		if(i == (int)BTN_ID.BANNER && btnCtrl.IsDecide()) btnCtrl.Reset();
		// 文字列の尺度
		float safeScale	= 1f;
		// Text scale maps the button height onto its resource height; a form height of 57.6 gives
		// 57.6 / 64 = 0.9.
		if(i == (int)BTN_ID.FORM) safeScale = size.y / BTN_MSG_RES_SIZE_Y;
		else if(i == (int)BTN_ID.BANNER) safeScale = size.y / MSG_RES_SIZE_Y;
		Vector3 scale	= new Vector3(safeScale, safeScale, 1f);
		// テキストの設定
		Vector3 msgPos	= new Vector3(pos.x, pos.y, MSG_POS_Z);
		// Dividing by the scale gives the text area in unscaled resource units, so after SetScale
		// it covers the button exactly; a 57.6 height at scale 0.9 is 64.
		Vector2 msgSize	= size / safeScale;
		msgCtrl.SetEnable(true);
		msgCtrl.SetDisp(isDisp);
		msgCtrl.SetPos(msgPos);
		msgCtrl.SetScale(scale);

		// Redraws only when the string or the text area changed; otherwise the font keeps the
		// glyphs drawn earlier.
		if(drawStr != msgSearchName_ || !msgSize.Equals(btnInfoes_[i].msgDrawSize))
		{
			var fb			=new System.Text.StringBuilder();
			// Cleared before drawing, so an empty form string leaves the form blank.
			msgCtrl.GetMessage().GetFont().ClearDraw();
			if(i == (int)BTN_ID.FORM)
			{
				if(!string.IsNullOrEmpty(drawStr))
				{
					var font		= msgCtrl.GetMessage().GetFont();
					var strLen		= font.GetStringDrawLength(drawStr);
					var limLen		= msgSize.x * 0.9f;
					fb.Length		= 0;
					if(strLen > limLen)
					{
						// Text wider than 90% of the area is wrapped in a size tag. For a 500-wide
						// string and a 450 limit, scVal is 90, giving "<size=90,100>".
						var scVal		= (int)(limLen * 100.0f / strLen);
						fb.Append("<size=");
						fb.Append(scVal);
						fb.Append(",100>");
						fb.Append(drawStr);
						fb.Append("</size>");
					}
					else
					{
						fb.Append(drawStr);
					}
					if(fb.Length > 0)
					{
						var str		=fb.ToString();
						var size1	=font.GetStringDrawSize(str);
						// Drawn with an offset of minus half its measured size on both axes.
						font.DrawString(str, size1 * -0.5f, true);
					}
				}
			}
			else if(i == (int)BTN_ID.BANNER)
			{
				fb.Length		= 0;
				var search		= TextMng.GetTextObj("MES_Follow_Search");
				fb.Append(search.GetDispText(0));
				if(fb.Length > 0)
				{
					var font		= msgCtrl.GetMessage().GetFont();
					var str		=fb.ToString();
					var size1	=font.GetStringDrawSize(str);
					// The banner label's right edge sits at 30% of the area width left of the
					// control position, and it is centred vertically.
					font.DrawString(str, new Vector2((msgSize.x * -0.3f) + (-size1.x), size1.y * -0.5f), true);
				}
			}
			// Stored per button, because the two buttons have different text areas.
			btnInfoes_[i].msgDrawSize = msgSize;
		}
	}

	// Saved once after both buttons are processed, so both buttons are checked against the same
	// earlier string.
	msgSearchName_	= drawStr;
}



//	テキストプロセッサ生成
private void CreateTagParser()
{
	// Created in Init and released by DestroyTagParser in Term.
	parser_ = new TextTagParser();
	solritor.Debug.Assert(parser_ != null);
}

//	テキストプロセッサ削除
private void DestroyTagParser()
{
	if(parser_ != null)
	{
		parser_.PreDestroy();
		parser_		= null;
	}
}
// 入力中かどうか
public bool inputting
{
	get
	{
		return inputting_;
	}
	set
	{
		inputting_ = value;
	}
}
// 入力中の文字列
public string inputtingText
{
	get
	{
		return inputtingText_;
	}
	set
	{
		inputtingText_ = value;
	}
}

}// FollowSearch
}// namespace
