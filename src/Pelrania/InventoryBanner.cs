/*
 * Manages one banner strip and a half-width sub bar, each a window button with a text label. Both
 * sit below the navigation bar and are redrawn from inventory and player data. Init gives each
 * instance its own control names by suffixing a static counter, registers clones of the shared
 * build tables with UIMng, and keeps the found controllers in btnInfoes_. Update calls
 * SetupButtonDisp, which recomputes size and position from the screen and re-renders a label's
 * text only when the text or its drawing area changed. PreDestroy deletes the controls and the tag
 * parser, after which the null checks make the other methods do nothing.
 */
using UnityEngine;
using System.Text;
using solritor;
using Pelrania;

namespace Pelrania
{
	/// <summary>
	/// インベントリバナークラス.
	/// </summary>
	public class InventoryBanner : CommonPartsBase
	{
		/// <summary>
		/// ボタンＩＤ.
		/// </summary>
		public enum BTN_ID
		{
			/// <summary>
			/// These values are also the indexes into btnInfoes_, g_infoList and g_msgInfoList.
			/// BANNER must stay 0 and SUB_BAR 1, because Init picks label colours by those indexes.
			/// </summary>
			BANNER,
			SUB_BAR,
			NUM
		};

		public enum BannerMessageMode
		{
			/// <summary>
			/// None leaves the banner text empty. Inventory and InventoryShop both show the slot
			/// count; InventoryShop also moves the banner under the shop banner and hides the sub
			/// bar.
			/// </summary>
			None,
			Inventory,
			InventoryShop,
			Num
		};

		// ボタン情報.
		private struct BtnInfo
		{
			// 表示フラグ.
			public bool isDisp;
			// 操作フラグ.
			public bool isOperate;
			// ボタンコントローラ.
			public UIWindowButtonCtrl btnCtrl;
			// メッセージコントローラ.
			public UIMessageCtrl msgCtrl;
			// メッセージテキスト.
			public string msgText;
			/// <summary>
			/// These fields cache the text, sub text and draw size that were last drawn.
			/// SetupButtonDisp compares against them and clears and redraws the font only when one
			/// differs. They start null, so the first visible update always draws.
			/// </summary>
			public string msgSubText;
			// メッセージ描画サイズ.
			public Vector2 msgDrawSize;

			/// <summary>
			/// コンストラクタ.
			/// </summary>
			public BtnInfo(bool _isDisp, bool _isOperate)
			{
				isDisp = _isDisp;
				isOperate = _isOperate;
				// コントローラ類.
				btnCtrl = null;
				msgCtrl = null;
				msgText = null;
				msgSubText = null;
				// メッセージ描画サイズ.
				msgDrawSize = Vector2.zero;
			}
		}

		// ボタンＺ軸位置.
		private const float BTN_POS_Z = -17.25f;
		private const float BAR_POS_Z = -17.27f;
		// メッセージＺ軸位置.
		private const float MSG_POS_Z = -17.29f;
		// バナー表示サイズＹ.
		private const float BNR_DISP_SIZE_Y = 40.0f;
		// サブバー表示サイズ横Ｘレート.
		private const float SUB_BAR_DISP_SIZE_RATIO_X = 0.50f;
		// サブバー表示サイズＹ.
		private const float SUB_BAR_DISP_SIZE_Y = 48.0f;
		// バナーメッセージ表示サイズ縦Ｙレート.
		private const float BNR_MSG_DISP_SIZE_RATIO_Y = 0.60f;
		// サブバーメッセージ表示サイズ縦Ｙレート.
		private const float SUB_BAR_MSG_DISP_SIZE_RATIO_Y = 0.60f;
		// バナーメッセージ表示の余白左横Ｘレート.
		private const float BNR_MSG_DISP_MARGIN_RATIO_LX = 0.05f;
		// バナーメッセージ表示の余白右横Ｘレート.
		private const float BNR_MSG_DISP_MARGIN_RATIO_RX = 0.05f;
		// サブバーメッセージ表示の余白左横Ｘレート.
		private const float SUB_BAR_MSG_DISP_MARGIN_RATIO_LX = 0.10f;
		// サブバーメッセージ表示の余白右横Ｘレート.
		private const float SUB_BAR_MSG_DISP_MARGIN_RATIO_RX = 0.10f;
		// サブバーメッセージ表示の余白左横Ｘレート(描画幅が長すぎる場合).
		private const float SUB_BAR_MSG_DISP_MARGIN_RATIO_SHORT_LX = 0.075f;
		// サブバーメッセージ表示の余白右横Ｘレート(描画幅が長すぎる場合).
		private const float SUB_BAR_MSG_DISP_MARGIN_RATIO_SHORT_RX = 0.075f;
		// サブバーメッセージ表示のパディング.
		private const float SUB_BAR_MSG_DISP_PADD = 16.0f;
		// メッセージリソースサイズＹ.
		private const float MSG_RES_SIZE_Y = 32.0f;

		// バナーメッセージ表示モード.
		private BannerMessageMode bannerMessageMode_;
		// テキストタグパーサー.
		private TextTagParser parser_;
		// ボタン情報.
		private BtnInfo[] btnInfoes_;
		// ボタン情報リスト.
		private static UIWindowButtonBuildInfo[] g_infoList = new UIWindowButtonBuildInfo[(int)BTN_ID.NUM] {
			new UIWindowButtonBuildInfo(
				// 名前.
				"WinInBn",
				// 位置.
				// 調整前なので、 ０.
				Vector3.zero,
				// サイズ.
				// 調整前なので、 ０.
				Vector2.zero,
				// ボタンのウインド.
				GameConst.CommonInventoryBarUvs,
				// キーボイスのオンオフ.
				false,
				// 最大表示時間.
				0,
				// 最大表示時間のランダム幅.
				0,
				// 描画の最低空白時間.
				0,
				// パッケージ名.
				"common/button_01",
				// 親コントロール名.
				string.Empty
			),
			new UIWindowButtonBuildInfo(
				// 名前.
				"WinInSB",
				// 位置.
				// 調整前なので、 ０.
				Vector3.zero,
				// サイズ.
				// 調整前なので、 ０.
				Vector2.zero,
				// ボタンのウインド.
				GameConst.CommonShopSubBarUvs,
				// キーボイスのオンオフ.
				true,
				// 最大表示時間.
				0,
				// 最大表示時間のランダム幅.
				0,
				// 描画の最低空白時間.
				0,
				// パッケージ名.
				"common/button_01",
				// 親コントロール名.
				string.Empty
			)
		};

		// メッセージ色.
		private static Color g_bannerMsgColor = GameConst.HOME_MSG_COLOR;
		private static Color g_subBarMsgColor = Color.black;
		// メッセージ情報リスト.
		private static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[(int)BTN_ID.NUM] {
			new UIMessageBuildInfo(
				// 名前.
				"MsgInBn",
				// 位置.
				// 調整前なので、 ０.
				Vector3.zero,
				// サイズ.
				// 調整前なので、 ０.
				Vector2.zero,
				// メッセージテキストＩＤ.
				string.Empty
			),
			new UIMessageBuildInfo(
				// 名前.
				"MsgInSB",
				// 位置.
				// 調整前なので、 ０.
				Vector3.zero,
				// サイズ.
				// 調整前なので、 ０.
				Vector2.zero,
				// メッセージテキストＩＤ.
				string.Empty
			)
		};

		// トータルインデックス.
		private static int totalIndex_ = 0;

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public InventoryBanner()
		{
			Init();
		}

		/// <summary>
		/// 解放前処理.
		/// </summary>
		public void PreDestroy()
		{
			Term();
		}

		/// <summary>
		/// 更新関数(ボタンの描画を更新）.
		/// </summary>
		public void Update()
		{
			SetupButtonDisp();
		}

		/// <summary>
		/// UIパーツ全体のUI操作の有効無効を設定する.
		/// </summary>
		public void SetUIEnable(bool isUIEnable)
		{
			// SetupButtonDisp calls SetEnable(true) on every control it updates, so a false set
			// here holds only until the next Update.
			if (btnInfoes_ != null)
			{
				for (int i = 0; i < (int)BTN_ID.NUM; i++)
				{
					UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
					if (btnCtrl != null)
					{
						btnCtrl.SetEnable(isUIEnable);
					}
					UIMessageCtrl msgCtrl = btnInfoes_[i].msgCtrl;
					if (msgCtrl != null)
					{
						msgCtrl.SetEnable(isUIEnable);
					}
				}
			}
		}

		/// <summary>
		/// 表示設定.
		/// </summary>
		public override void SetDisp(bool isDisp)
		{
			// Passes isImmediately as false; otherwise the call is forwarded unchanged to each
			// control's SetDisp.
			SetDisp(isDisp, false);
		}
		public override void SetDisp(bool isDisp, bool isImmediately)
		{
			// The stored value also gates the next SetupButtonDisp, which reapplies visibility,
			// including the shop-mode hiding of the sub bar, without the immediate option.
			isDisp_ = isDisp;
			if (btnInfoes_ != null)
			{
				for (int i = 0; i < (int)BTN_ID.NUM; i++)
				{
					UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
					if (btnCtrl != null)
					{
						btnCtrl.SetDisp(isDisp_ && btnInfoes_[i].isDisp, isImmediately);
					}
					UIMessageCtrl msgCtrl = btnInfoes_[i].msgCtrl;
					if (msgCtrl != null)
					{
						msgCtrl.SetDisp(isDisp_ && btnInfoes_[i].isDisp, isImmediately);
					}
				}
			}
		}

		/// <summary>
		/// オペレーション中かどうか.
		/// </summary>
		/// <returns>true:オペレーション中.</returns>
		public bool IsOperating()
		{
			// Asks each button for its own IsOperating state; the labels are not consulted.
			if (btnInfoes_ != null)
			{
				for (int i = 0; i < (int)BTN_ID.NUM; i++)
				{
					UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
					if (btnCtrl != null && btnCtrl.IsOperating())
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// 全ボタンのリセット.
		/// </summary>
		public void ResetAllButton()
		{
			if (btnInfoes_ != null)
			{
				for (int i = 0; i < (int)BTN_ID.NUM; i ++)
				{
					UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
					if (btnCtrl != null)
					{
						btnCtrl.Reset();
					}
				}
			}
		}

		/// <summary>
		/// ボタンの表示設定.
		/// </summary>
		public void SetButtonDisp(BTN_ID id, bool isDisp)
		{
			if (btnInfoes_ != null)
			{
				// Takes effect at the next Update or SetDisp, where it is ANDed with isDisp_.
				btnInfoes_[(int)id].isDisp = isDisp;
			}
		}

		/// <summary>
		/// ボタンの操作設定.
		/// </summary>
		public void SetButtonOperate(BTN_ID id, bool isOperate)
		{
			if (btnInfoes_ != null)
			{
				btnInfoes_[(int)id].isOperate = isOperate;
			}
		}

		public bool IsButtonDecide(BTN_ID id)
		{
			if (btnInfoes_ != null)
			{
				UIWindowButtonCtrl btnCtrl = btnInfoes_[(int)id].btnCtrl;
				if (btnCtrl != null)
				{
					// SetupButtonDisp resets a decided button on every Update, so a decide is seen
					// here only if this is called before this instance's next Update.
					return btnCtrl.IsDecide();
				}
			}
			return false;
		}

		/// <summary>
		/// バナーメッセージ表示モード設定.
		/// </summary>
		public void SetBannerMessageMode(BannerMessageMode mode)
		{
			// Read at the next SetupButtonDisp. Changing the mode changes the banner text, so the
			// cached text differs and the banner is redrawn.
			bannerMessageMode_ = mode;
		}

		/// <summary>
		/// 初期化.
		/// </summary>
		private void Init()
		{
			// トータルインデックスを記憶し、 インクリメント.
			int index = totalIndex_++;

			// 初期表示.
			isDisp_ = false;
			// Input starts enabled, but nothing is shown until SetDisp(true), because isDisp_
			// starts false.
			isOperate_ = true;
			bannerMessageMode_ = BannerMessageMode.None;
			btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];
			for (int i = 0; i < (int)BTN_ID.NUM; i++)
			{
				btnInfoes_[i] = new BtnInfo(true, true);
			}

			// ボタン・メッセージ作成.
			for (int i = 0; i < (int)BTN_ID.NUM; i++)
			{
				// 名前.
				string btnName = g_infoList[i].name_ + "_" + index;
				// ビルド情報複製.
				UIWindowButtonBuildInfo btnInfo = g_infoList[i].Clone();
				// 名前再設定.
				btnInfo.name_ = btnName;
				// 登録.
				UIMng.GetInstance().AddWindowButton(btnInfo);
				// コントローラ取得.
				UIWindowButtonCtrl btnCtrl = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(btnName);
				// The build info is cloned before renaming, so the shared static tables keep their
				// base names. With the static counter, the first instance registers WinInBn_0 and
				// the next WinInBn_1, so each lookup finds this instance's own control.
				if (btnCtrl != null)
				{
					btnInfoes_[i].btnCtrl = btnCtrl;
				}

				// 名前.
				string msgName = g_msgInfoList[i].name_ + "_" + index;
				// ビルド情報複製.
				UIMessageBuildInfo msgInfo = g_msgInfoList[i].Clone();
				// 名前再設定.
				msgInfo.name_ = msgName;
				// 登録.
				UIMng.GetInstance().AddMessage(msgInfo);
				// コントローラ取得.
				UIMessageCtrl msgCtrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(msgName);
				if (msgCtrl != null)
				{
					// The banner label is set left-aligned in the base message colour; the sub bar
					// label keeps its build alignment and is drawn in black.
					btnInfoes_[i].msgCtrl = msgCtrl;
					// 独自設定.
					if (i == 0)
					{
						// 色設定.
						msgCtrl.SetColor(g_bannerMsgColor);
						// 左寄せに変更.
						msgCtrl.SetAlign(Message.AlignH.Left, Message.AlignV.Center);
					}
					else if (i == 1)
					{
						msgCtrl.SetColor(g_subBarMsgColor);
					}
				}
			}
			// テキストタグパーサー作成.
			CreateTagParser();
		}

		/// <summary>
		/// 破棄.
		/// </summary>
		private void Term()
		{
			// テキストタグパーサー破棄.
			DestroyTagParser();

			// コントローラ削除.
			if (btnInfoes_ != null)
			{
				// Each instance deletes its own controls by reference and clears the fields. After
				// btnInfoes_ is nulled, a second Term does nothing.
				for (int i = 0; i < (int)BTN_ID.NUM; i++)
				{
					// メッセージ削除.
					if (btnInfoes_[i].msgCtrl != null)
					{
						// コントローラ削除.
						UIMng.GetInstance().DeleteControl(btnInfoes_[i].msgCtrl);
						// 破棄.
						btnInfoes_[i].msgCtrl = null;
					}
					// ボタン削除.
					if (btnInfoes_[i].btnCtrl != null)
					{
						// コントローラ削除.
						UIMng.GetInstance().DeleteControl(btnInfoes_[i].btnCtrl);
						// 破棄.
						btnInfoes_[i].btnCtrl = null;
					}
				}
				btnInfoes_ = null;
			}
		}

		/// <summary>
		/// ボタンの表示調整.
		/// </summary>
		private void SetupButtonDisp()
		{
			// Returns early once Term has run.
			if (btnInfoes_ == null)
			{
				return;
			}
			bool isInShop = bannerMessageMode_ == BannerMessageMode.InventoryShop;
			for (int i = 0; i < (int)BTN_ID.NUM; i++)
			{
				// 描画要素取得.
				UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
				UIMessageCtrl msgCtrl = btnInfoes_[i].msgCtrl;
				// A pair missing either control is skipped entirely, including its position
				// update.
				if (btnCtrl == null || msgCtrl == null)
				{
					continue;
				}
				// 表示.
				bool isDisp = isDisp_ && btnInfoes_[i].isDisp;
				// ショップ中はバナーのみ.
				if (isInShop && i != (int)BTN_ID.BANNER)
				{
					// In shop mode only the banner stays visible. The sub bar's label is hidden
					// too, so it is not redrawn.
					isDisp = false;
				}
				// ボタン.
				btnCtrl.SetEnable(true);
				btnCtrl.SetDisp(isDisp);
				Vector3 btnSuitalbePos = GetButtonSuitableDispPos((BTN_ID)i, isInShop);
				Vector2 btnSuitableSize = GetButtonSuitableDispSize((BTN_ID)i);
				btnCtrl.SetPos(btnSuitalbePos);
				btnCtrl.SetSize(btnSuitableSize);
				// 決定フラグが立った場合はここでリセット.
				if (btnCtrl.IsDecide())
				{
					btnCtrl.Reset();
				}
				// メッセージ.
				Vector3 msgSuitalbePos = GetMessageSuitableDispPos((BTN_ID)i, isInShop);
				Vector2 msgSuitableSize = GetMessageSuitableDispSize((BTN_ID)i);
				// Labels are drawn in resource units and then scaled to fit. With a 720-wide
				// screen and ratio, DPI and inch scale all 1, the banner label is 288 x 24, its
				// scale is 24 / 32 = 0.75, and the draw area is 384 x 32.
				float msgSuitableScale = msgSuitableSize.y / MSG_RES_SIZE_Y;
				Vector2 msgDrawSize = msgSuitableSize / msgSuitableScale;
				msgCtrl.SetEnable(true);
				msgCtrl.SetDisp(isDisp);
				msgCtrl.SetPos(msgSuitalbePos);
				msgCtrl.SetScale(new Vector3(msgSuitableScale, msgSuitableScale, 1.0f));
				// Text is built and drawn only while the label is visible; a hidden label keeps
				// its last drawing and its cached text.
				if (isDisp)
				{
					// メッセージ.
					var tmpSb = new StringBuilder();
					TextObj textObj;
					// パースしたテキスト.
					string currentMsg = null;
					string currentSubMsg = null;
					solritor.Font font = msgCtrl.GetMessage().GetFont();
					if (i == (int)BTN_ID.BANNER)
					{
						// In None mode no case matches, so currentMsg stays empty.
						tmpSb.Length = 0;
						switch (bannerMessageMode_)
						{
						case BannerMessageMode.Inventory:
						case BannerMessageMode.InventoryShop:
							{
								// 現在のスロット使用数と、 スロットの最大値を表示.
								int usedNum = InventoryData.Inventory.GetUsedSlotNum();
								int maxNum  = InventoryData.Inventory.SlotNum;
								// Slot use above the capacity switches to a separate text entry.
								// Both entries take the used count as preset 0 and the capacity as
								// preset 1.
								if(usedNum > maxNum){
									// スロット上限を超えている場合.
									textObj = TextMng.GetTextObj("MES_Inventory_Banner_SlotOver");
								} else {
									textObj = TextMng.GetTextObj("MES_Inventory_Banner_Slot");
								}
								parser_.SetPresetText(0, "" + usedNum);
								parser_.SetPresetText(1, "" + maxNum);
								tmpSb.Append(parser_.ParseText(textObj.GetDispText(0)));
							}
							break;
						}
						currentMsg =  tmpSb.ToString();
						// 描画サイズに合わせて文字列を縮める.
						Vector2 size = font.GetStringDrawSize(currentMsg);
						// The measured width and the available draw width are passed along, so the
						// string is shortened to fit the label before it is compared and cached.
						currentMsg = TimelineDataHelper.GetSizeReducedString(currentMsg, size.x, msgDrawSize.x);
						// The label is redrawn only when the text or the draw area changed; the
						// comparison uses the shortened string.
						if (currentMsg != btnInfoes_[i].msgText || !msgDrawSize.Equals(btnInfoes_[i].msgDrawSize))
						{
							font.ClearDraw();
							// 描画.
							size = font.GetStringDrawSize(currentMsg);
							// Drawn from x 0 with the label left-aligned, and shifted down half
							// its height so it is vertically centred.
							font.DrawString(currentMsg, new Vector2(0, size.y * -0.5f), true);
							// メッセージ保存.
							btnInfoes_[i].msgText = currentMsg;
							btnInfoes_[i].msgDrawSize = msgDrawSize;
						}
					}
					else if (i == (int)BTN_ID.SUB_BAR)
					{
						// メッセージ#1.
						tmpSb.Length = 0;
						PlayerData data = PlayerMng.GetInstance().MyPlayer;
						// With no player the first text stays empty, but the gold text is still
						// built and drawn.
						if (data != null)
						{
							textObj = TextMng.GetTextObj("MES_Prop_JobAndLevel");
							parser_.SetPresetText(0, TextMng.GetTextObj("MES_Job_" + data.Job).GetDispText(0));
							parser_.SetPresetText(1, "" + data.GetCurrentJobLevel());
							tmpSb.Append(parser_.ParseText(textObj.GetDispText(0)));
						}
						currentMsg = tmpSb.ToString();

						// メッセージ#2.
						tmpSb.Length = 0;
						textObj = TextMng.GetTextObj("MES_Shop_Item_Price");
						parser_.SetPresetText(0, "" + InventoryData.Inventory.Gold);
						tmpSb.Append(parser_.ParseText(textObj.GetDispText(0)));
						currentSubMsg = tmpSb.ToString();

						// 描画サイズに対するサイズパディング調整.
						float len = font.GetStringDrawLength(currentMsg) + SUB_BAR_MSG_DISP_PADD + font.GetStringDrawLength(currentSubMsg);
						// The combined width is both texts plus a 16-unit gap. Up to 80 % of the
						// draw width fits as is; beyond that the margins shrink from 10 % to 7.5 %
						// per side and 85 % is allowed. Example: the 360 x 48 sub bar gives a
						// 400-wide draw area and limits of 320 and 340. A total of 350 exceeds
						// both, so resizeRatio = (int)(34000 / 350) = 97.
						float maxLen = msgDrawSize.x * 0.8f;
						bool isSmall = false;
						// パディングの縮小に制限をかける.
						if (len > maxLen)
						{
							maxLen = msgDrawSize.x * 0.85f;
							isSmall = true;
						}
						// The len > 0 check keeps the division below from dividing by zero, and
						// the ratio is truncated to a whole percentage.
						if (len > maxLen && len > 0)
						{
							// 最大幅/全体の現在幅 = 縮める倍率.
							int resizeRatio = (int)((maxLen * 100.0f) / len);
							// 文字列編集.
							tmpSb.Length = 0;
							// Both texts get the same size tag with the ratio and 100, so they
							// shrink together. The tagged strings are what gets cached and
							// compared.
							tmpSb.Append("<size=");
							tmpSb.Append(resizeRatio);
							tmpSb.Append(",100>");
							tmpSb.Append(currentMsg);
							tmpSb.Append("</size>");
							currentMsg = tmpSb.ToString();
							// 文字列編集.
							tmpSb.Length = 0;
							tmpSb.Append("<size=");
							tmpSb.Append(resizeRatio);
							tmpSb.Append(",100>");
							tmpSb.Append(currentSubMsg);
							tmpSb.Append("</size>");
							currentSubMsg = tmpSb.ToString();
						}
						if (currentMsg != btnInfoes_[i].msgText
							|| currentSubMsg != btnInfoes_[i].msgSubText
							|| !msgDrawSize.Equals(btnInfoes_[i].msgDrawSize))
						{
							font.ClearDraw();
							// 描画.
							Vector2 size = font.GetStringDrawSize(currentMsg);
							// The left text starts at the left margin, for example 400 * (-0.5 +
							// 0.075) = -170 in the shrunk case.
							font.DrawString(currentMsg, new Vector2(msgDrawSize.x * (-0.5f +
								(isSmall ? SUB_BAR_MSG_DISP_MARGIN_RATIO_SHORT_LX : SUB_BAR_MSG_DISP_MARGIN_RATIO_LX)),
								size.y * -0.5f), true);
							size = font.GetStringDrawSize(currentSubMsg);
							// The right text is placed so its right edge ends at the right margin,
							// +170 in the same example, by subtracting its measured width.
							font.DrawString(currentSubMsg, new Vector2(msgDrawSize.x * (0.5f +
								-(isSmall ? SUB_BAR_MSG_DISP_MARGIN_RATIO_SHORT_RX : SUB_BAR_MSG_DISP_MARGIN_RATIO_RX)) +
								(-size.x),
								size.y * -0.5f), true);
							// メッセージ保存.
							btnInfoes_[i].msgText = currentMsg;
							btnInfoes_[i].msgSubText = currentSubMsg;
							btnInfoes_[i].msgDrawSize = msgDrawSize;
						}
					}
				}
			}
		}

		private Vector3 GetMessageSuitableDispPos(BTN_ID id, bool isInShop = false)
		{
			Vector3 btnSuitablePos = GetButtonSuitableDispPos(id, isInShop);
			Vector2 btnSuitableSize = GetButtonSuitableDispSize(id);
			Vector3 msgSuitablePos = btnSuitablePos;
			switch (id)
			{
			default:
			case BTN_ID.BANNER:
				// The banner label starts 45 % of the width left of centre, leaving a 5 % inset
				// that matches its left alignment.
				msgSuitablePos.x = btnSuitableSize.x * -0.45f;
				break;
			case BTN_ID.SUB_BAR:
				break;
			}
			msgSuitablePos.z = MSG_POS_Z;
			return msgSuitablePos;
		}

		private Vector2 GetMessageSuitableDispSize(BTN_ID id)
		{
			Vector2 btnSuitableSize = GetButtonSuitableDispSize(id);
			Vector2 msgSuitableSize = btnSuitableSize;
			switch (id)
			{
			default:
			case BTN_ID.BANNER:
				// サブバーと重ならない幅にする.
				Vector2 subBarSuitableSize = GetButtonSuitableDispSize(BTN_ID.SUB_BAR);
				// The banner text width stops short of the sub bar: 90 % of the banner width minus
				// the sub bar width, for example 720 * 0.9 - 360 = 288.
				msgSuitableSize.x = btnSuitableSize.x * 0.9f - subBarSuitableSize.x;
				msgSuitableSize.y *= BNR_MSG_DISP_SIZE_RATIO_Y;
				break;
			case BTN_ID.SUB_BAR:
				msgSuitableSize.y *= SUB_BAR_MSG_DISP_SIZE_RATIO_Y;
				break;
			}
			return msgSuitableSize;
		}

		/// <summary>
		/// 適正な位置を取得.
		/// </summary>
		public static Vector3 GetSuitableDispPos(bool isInShop = false)
		{
			return GetButtonSuitableDispPos(BTN_ID.BANNER, isInShop);
		}

		/// <summary>
		/// 適正なサイズを取得.
		/// </summary>
		public static Vector2 GetSuitableDispSize()
		{
			return GetButtonSuitableDispSize(BTN_ID.BANNER);
		}

		public static Vector3 GetButtonSuitableDispPos(BTN_ID id, bool isInShop = false)
		{
			Vector2 navibarSuitableSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 shopBannerSuitableSize = ShopBanner.GetSuitableDispSize();
			Vector2 suitableSize = GetButtonSuitableDispSize(id);
			Vector3 suitablePos;
			Vector2 resolutionSize = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();
			switch (id)
			{
			default:
			case BTN_ID.BANNER:
				suitablePos.x = 0;
				// ナビバーの下に配置(ショップ中はショップバナーの下).
				if (isInShop) {
					// The screen top in UI units is half the resolution height divided by the
					// ratio. The banner centre sits below the nav bar (and, in shop mode, the shop
					// banner) by half its own height, so its top touches them. For example, height
					// 1280, ratio 1, an 80-high nav bar and a 40-high banner give 640 - (80 + 20)
					// = 540.
					suitablePos.y = (resolutionSize.y * 0.5f) / resolutionRatio
						- (navibarSuitableSize.y + shopBannerSuitableSize.y + (suitableSize.y * 0.5f));
				} else {
					suitablePos.y = (resolutionSize.y * 0.5f) / resolutionRatio
						- (navibarSuitableSize.y + (suitableSize.y * 0.5f));
				}
				suitablePos.z = BTN_POS_Z;
				break;
			case BTN_ID.SUB_BAR:
				// Right-aligns the sub bar: half the screen width minus half its own width, for
				// example 360 - 180 = 180 on a 720-wide screen. isInShop is not used here, since
				// the sub bar is hidden in shop mode.
				suitablePos.x = (resolutionSize.x / resolutionRatio) * SUB_BAR_DISP_SIZE_RATIO_X
					+ (suitableSize.x * -0.5f);
				// ナビバーの下に配置.
				suitablePos.y = (resolutionSize.y * 0.5f) / resolutionRatio
					- (navibarSuitableSize.y + (suitableSize.y * 0.5f));
				suitablePos.z = BAR_POS_Z;
				break;
			}
			return suitablePos;
		}

		public static Vector2 GetButtonSuitableDispSize(BTN_ID id)
		{
			Vector2 suitableSize;
			Vector2 resolutionSize = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();
			switch (id)
			{
			// Any id other than SUB_BAR falls to the banner case.
			default:
			case BTN_ID.BANNER:
				// 解像度とＤＰＩぶんを考慮する.
				suitableSize.x = resolutionSize.x / resolutionRatio; // UIの大きさは固定なのでリソースの解像度比率で割る.
				// Widths follow the screen only. Heights scale with DPI and, below, with
				// scaleByScreenInch, so the 40 height becomes 40 / ratio * dpi *
				// scaleByScreenInch.
				suitableSize.y = BNR_DISP_SIZE_Y / resolutionRatio * dpiRatio;
				break;
			case BTN_ID.SUB_BAR:
				// 解像度とＤＰＩぶんを考慮する.
				suitableSize.x = (resolutionSize.x / resolutionRatio) * SUB_BAR_DISP_SIZE_RATIO_X;
				suitableSize.y = SUB_BAR_DISP_SIZE_Y / resolutionRatio * dpiRatio;
				break;
			}
			suitableSize.y *= GameConst.scaleByScreenInch;
			return suitableSize;
		}

		/// <summary>
		/// テキストタグパーサー作成.
		/// </summary>
		private void CreateTagParser()
		{
			// Init creates the parser last, and SetupButtonDisp uses it for every visible label.
			parser_ = new TextTagParser();
			solritor.Debug.Assert(parser_ != null);
		}

		/// <summary>
		/// テキストタグパーサー破棄.
		/// </summary>
		private void DestroyTagParser()
		{
			if (parser_ != null)
			{
				// Term destroys the parser before removing the controls, and a later call finds
				// parser_ null and skips this.
				parser_.PreDestroy();
				parser_ = null;
			}
		}
	};
};
