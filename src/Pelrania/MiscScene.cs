/*
 * Runs the miscellaneous settings screen: a MiscMenu plus a CommonBg background, both created in
 * Init and released in Term. Each Update acts on any decided menu button, such as changing
 * sequence, opening an external page, toggling login or notifications, or adjusting volume. It
 * then pushes the display and operate flags down and updates the menu and the background. In the
 * only state, TopMenu, the menu is visible, and the background is always visible.
 */
using System;
using UnityEngine;
using solritor;


namespace Pelrania
{
	public class MiscScene {

		public MiscScene()
		{
		}
		
		public void Update()
		{
			SetupDisp();
		}
		
		public void Init()
		{
            // The scene starts hidden, disabled and not operable, so a caller must switch these
            // on. SetDisp and SetOperate run before ChangeState, but they already see TopMenu,
            // because it is the enum's zero value and so the default of state_.
            CreateMenu();
			CreateBg();

			SetUIEnable(false);
			SetDisp(false);
			SetOperate(false);

			ChangeState(State.TopMenu);

			SetupDisp();
		}
		
		public void Term()
		{
			// Releases in the reverse order of creation.
			DestroyBg();
			DestroyMenu();
		}

		public void SetUIEnable(bool isUIEnable)
		{
			if (menu_ != null)
			{
				menu_.SetUIEnable(isUIEnable);
			}

			if (bg_ != null)
			{
				bg_.SetUIEnable(isUIEnable);
			}
		}

		public void SetDisp(bool isDisp)
		{
			SetDisp(isDisp, false);
		}

		public void SetDisp(bool isDisp, bool isImmediately)
		{
			isDisp_ = isDisp;
			
			if (menu_ != null)
			{
				// Each child gets the scene flag combined with the state check, so leaving TopMenu
				// would hide the menu at the next Update.
				menu_.SetDisp(isDisp_ && IsMenuViewing(), isImmediately);
			}

			if (bg_ != null)
			{
				bg_.SetDisp(isDisp_ && IsBgViewing(), isImmediately);
			}
		}
		
		public void SetOperate(bool isOperate)
		{
			isOperate_ = isOperate;
			
			if (menu_ != null)
			{
				menu_.SetOperate(isOperate_ && IsMenuViewing());
			}
			if (bg_ != null)
			{
				bg_.SetOperate(isOperate_ && IsBgViewing());
			}
		}

		public void	DoHomeNaviBarButtonCommand(HomeNaviBar.BTN_ID id)
		{
			switch (id)
			{
			case HomeNaviBar.BTN_ID.RETURN:
				break;
			}
		}

		
		
		private	enum	State
		{
			TopMenu = 0,

			Num
		}
		
		private void ChangeState(State state)
		{
			state_ = state;
		}

		private void SetupDisp()
		{
			SetupMenuDisp();
			SetupBgDisp();
		}
		
        private void CreateMenu()
        {
            DestroyMenu();

            menu_ = new MiscMenu();
            solritor.Debug.Assert(menu_ != null);

            // The toggle is on while the login service reports not logged in and while
            // notifications are disabled, so the secondary label shows in those cases.
            menu_.SetButtonToggle(MiscMenu.BTN_ID.FACEBOOK_LOG_IN_OUT, !FacebookServiceLocator.GetService().IsLoggedIn);
            menu_.SetButtonToggle(MiscMenu.BTN_ID.NOTIFICATIONS_ON_OFF, !NotificationServiceLocator.GetService().IsEnabled);
        }
		private void DestroyMenu()
		{
			if (menu_ != null)
			{
				menu_.PreDestroy();
				menu_ = null;
			}
		}
		
		private void SetupMenuDisp()
		{
			// Each frame, before the decide checks, the login button is made not operable while a
			// login or logout is in progress, and operable again once neither is.
			if (menu_ != null)
			{
                
				//FaceBook
				menu_.SetButtonOperate(MiscMenu.BTN_ID.FACEBOOK_LOG_IN_OUT, !(FacebookServiceLocator.GetService().IsLoggingIn || FacebookServiceLocator.GetService().IsLoggingOut));
                
				foreach (MiscMenu.BTN_ID id in Enum.GetValues(typeof(MiscMenu.BTN_ID)))
				{
					// Decisions are read here, before menu_.Update() at the end, because Update
					// resets any decided button.
					if (menu_.IsButtonDecide(id))
					{
						menu_.ResetAllButton();
                        SoundManager.Play("KET02", null, 0);

						switch (id)
						{
							//プレイヤー作成
							case MiscMenu.BTN_ID.AVATAR_REEDIT:
								//アバター作成へ
								SequenceMng.GetInstance().JumpSequence(SequenceMng.GetInstance().GetCurrentSequence(), SEQID.AVATAR_EDIT, 1);
							break;

                        //プレイングガイド
							case MiscMenu.BTN_ID.PLAYING_GUIDE:
                                Application.OpenURL(GameConst.PLAYING_GUIDE_URL);
							break;

							//Fecebook
							case MiscMenu.BTN_ID.FACEBOOK_LOG_IN_OUT:

								if (!FacebookServiceLocator.GetService().IsLoggedIn)
								{
									FacebookServiceLocator.GetService().Login();

									// Disabled right after the request starts; the first step of
									// this method re-enables it on a later frame once the service
									// is no longer logging in or out.
									menu_.SetButtonOperate(MiscMenu.BTN_ID.FACEBOOK_LOG_IN_OUT, false);
								}
								else
								{
									FacebookServiceLocator.GetService().Logout();
									
									menu_.SetButtonOperate(MiscMenu.BTN_ID.FACEBOOK_LOG_IN_OUT, false);
								}

                            menu_.SetButtonToggle(MiscMenu.BTN_ID.FACEBOOK_LOG_IN_OUT, !FacebookServiceLocator.GetService().IsLoggedIn);

							break;

                        //Notification
                            case MiscMenu.BTN_ID.NOTIFICATIONS_ON_OFF:
                                
								// Flips the enabled state and then mirrors the new state into the
								// toggle.
								NotificationServiceLocator.GetService().Enable(!NotificationServiceLocator.GetService().IsEnabled);
								menu_.SetButtonToggle(MiscMenu.BTN_ID.NOTIFICATIONS_ON_OFF, !NotificationServiceLocator.GetService().IsEnabled);
                            break;

                        //SE音量
							case MiscMenu.BTN_ID.VOLUME_DOWN:
								// The label shows the new volume at the next Update, when it no
								// longer matches the cached value.
								SoundManager.DecreaseVolume();
							break;
							case MiscMenu.BTN_ID.VOLUME_UP:
								SoundManager.IncreaseVolume();
							break;

						//公式ページ
							case MiscMenu.BTN_ID.OFFICIAL_PAGE:
								Application.OpenURL(GameConst.OFFICIAL_PAGE_URL);
							break;

						//規約
							case MiscMenu.BTN_ID.USER_POLICY:
								Application.OpenURL(GameConst.USER_POLICY_URL);
							break;

						//プライバシーポリシー
							case MiscMenu.BTN_ID.PRIVACY_POLICY:
								Application.OpenURL(GameConst.PRIVACY_POLICY_URL);
							break;

						//資金決済法に基づく表示
							case MiscMenu.BTN_ID.FUND:
								Application.OpenURL(GameConst.FUND_URL);
							break;
						//取引に関する法律に基づく表示
							case MiscMenu.BTN_ID.TRADING:
								Application.OpenURL(GameConst.TRADING_URL);
							break;
						}
					}
				}

				// The cast requires the current sequence to be a TownSeqObj, whose answer decides
				// whether avatar re-edit is operable.
				TownSeqObj scene = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
				bool avatarReeditable = scene.IsAvatarReeditable();

				menu_.SetDisp(isDisp_ && IsMenuViewing());
				menu_.SetOperate(isOperate_ && IsMenuViewing());
				menu_.SetButtonOperate(MiscMenu.BTN_ID.AVATAR_REEDIT, avatarReeditable);
				
				// Runs last so the flags set above apply in the same frame.
				menu_.Update();
			}
		}
		

		
		private void CreateBg()
		{
			DestroyBg();
			
			bg_ = new CommonBg();
			solritor.Debug.Assert(bg_ != null);
		}
		
		private void DestroyBg()
		{
			if (bg_ != null)
			{
				bg_.PreDestroy();
				bg_ = null;
			}
		}
		
		private void SetupBgDisp()
		{
			if (bg_ != null)
			{
				bg_.SetDisp(isDisp_ && IsBgViewing());
				bg_.SetOperate(isOperate_ && IsBgViewing());
				
				bg_.Update();
			}
		}



		
		private bool IsMenuViewing()
		{
			return (state_ == State.TopMenu);
		}
		
		private bool IsBgViewing()
		{
			// The background shows in every state.
			return	true;
		}




		
		
		private MiscMenu  menu_;
		
		private CommonBg bg_;
		
		private	bool isDisp_;
		private	bool isOperate_;
		
		private	State state_;
	}
}
