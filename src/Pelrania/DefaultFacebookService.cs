/*
 * Connects the game to Facebook through the SPFacebook singleton and reports progress in the
 * IsLoggingIn, IsLoggingOut and IsSetupFinished flags. Init subscribes to the SDK's events, then
 * either finishes setup at once or starts initialisation, whose OnInit callback finishes setup
 * only for a logged-in user. Login leads to OnAuth, which links the account on the game server
 * before calling FinishSetup. DungeonClear and ReachTown fill text templates and pass them to
 * Post, and Logout signs out both locally and on the server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Pelrania
{
    public class DefaultFacebookService : FacebookService
    {
        private DefaultFacebookService()
        {
            IsLoggingIn = false;
            IsLoggingOut = false;
            IsSetupFinished = false;
        }

        public override void Init()
        {
            // Subscribed before the Init call below, so OnInit is already attached even if
            // initialisation completes during that call.
            SA_Singleton<SPFacebook>.instance.OnInitCompleteAction += OnInit;
            SA_Singleton<SPFacebook>.instance.OnAuthCompleteAction += OnAuth;
            SA_Singleton<SPFacebook>.instance.OnUserDataRequestCompleteAction += OnUserDataLoaded;

            // An SDK that is already initialised gets no further Init call, and setup completes
            // here instead.
            if (SA_Singleton<SPFacebook>.instance.IsInited)
            {
                FinishSetup();
            }
            else
            {
                SA_Singleton<SPFacebook>.instance.Init();
            }
        }

        protected override void OnInit()
        {
            base.OnInit();

            // Without a session, setup is marked finished without loading user data or activating
            // analytics.
            if (SA_Singleton<SPFacebook>.instance.IsLoggedIn)
            {
                FinishSetup();
            }
            else
            {
                IsSetupFinished = true;
            }
        }

        public override void Login()
        {
            // Cleared in OnAuth on failure, or in FinishSetup on success.
            IsLoggingIn = true;

            SA_Singleton<SPFacebook>.instance.Login();
        }

        protected override void OnAuth(FBResult result)
        {
            base.OnAuth(result);

            if (SA_Singleton<SPFacebook>.instance.IsLoggedIn)
            {
                // The server link request is sent only when the game already has a valid player
                // ID; setup finishes either way.
                if (GameSave.IsPlayerIDValid())
                {
                    NetRequest request = NetRequestFactory.BuildFacebookLoginRequest();
                    request.ErrorCallback += delegate(IDictionary<string, Object> response)
                    {
                        // The error response must hold an error dictionary with a msgID. If the
                        // server reports the character or device as already linked, Logout drops
                        // the local session and also sends a server logout.
                        Dictionary<string, Object> error = (Dictionary<string, Object>)response["error"];
                        NetErrorMessage msg = NetErrorMessage.GetError(error["msgID"].ToString());

                        if (msg != null)
                        {
                            if (msg.Equals(NetErrorMessage.FacebookAlreadyLinkedCharacter) || msg.Equals(NetErrorMessage.FacebookAlreadyLinkedDevice))
                            {
                                Logout();
                            }
                        }
                    };
                    NetServiceLocator.GetService().SendRequest(request);
                }

                FinishSetup();
            }
            else
            {
                AndroidMessage.Create("Error authenticating FB account", result.Error);
                IsLoggingIn = false;
                IsSetupFinished = true;
            }
        }

        /// <summary>
        /// Shared by every logged-in path: it clears the login flag, requests user data, reports
        /// app activation and marks setup finished without waiting for the user data to arrive.
        /// </summary>
        private void FinishSetup()
        {
            IsLoggingIn = false;
            SA_Singleton<SPFacebook>.instance.LoadUserData();
            SPFacebookAnalytics.ActivateApp();
            IsSetupFinished = true;
        }

        /// <summary>
        /// Runs when FinishSetup's user-data request completes; it only sets IsSetupFinished again
        /// and does not call the base handler.
        /// </summary>
        protected override void OnUserDataLoaded(FBResult result)
        {
            IsSetupFinished = true;
        }

        public override void LoadFriendList()
        {
            if (!SA_Singleton<SPFacebook>.instance.IsLoggedIn)
            {
                return;
            }

            // Attached for each request and removed by OnFriendDataLoaded on its first call.
            SA_Singleton<SPFacebook>.instance.OnFriendsDataRequestCompleteAction += OnFriendDataLoaded;

            int requestSize = 10;
            SA_Singleton<SPFacebook>.instance.LoadFrientdsInfo(requestSize);
            FriendInfoLoaded = false;
        }

        /// <summary>
        /// On success, every returned friend starts loading a square profile image and
        /// FriendInfoLoaded becomes true; on error, a message is shown and the flag stays false.
        /// </summary>
        private void OnFriendDataLoaded(FBResult result)
        {
            SA_Singleton<SPFacebook>.instance.OnFriendsDataRequestCompleteAction -= OnFriendDataLoaded;

            if (result.Error == null)
            {
                foreach (FacebookUserInfo friend in SA_Singleton<SPFacebook>.instance.friendsList)
                {
                    friend.LoadProfileImage(FacebookProfileImageSize.square);
                }
                FriendInfoLoaded = true;
            }
            else
            {
                AndroidMessage.Create("Error loading friend data", result.Error);
            }
        }

        protected override void Post(string title, string text, string imageURL, string toId = "")
        {
            // Only the title, text, image and recipient vary; the link is fixed and the other
            // fields are empty.
            SPFacebook.instance.PostWithAuthCheck(toId, "http://game.example/", title, String.Empty, text, imageURL, String.Empty, String.Empty, String.Empty);
        }

        public override void DungeonClear(string dungeonId)
        {
            // For an id such as d01, the name comes from text key MES_d01, and the title and text
            // templates get {DungeonName} and {PlayerName} substituted. The image URL becomes the
            // server UrlBase followed by img/facebook_d01.png.
            StringBuilder title = new StringBuilder();
            string dungeonName = TextMng.GetTextObj("MES_" + dungeonId).GetDispText();
            title.Append(TextMng.GetTextObj("MES_Facebook_DungeonClear_Title").GetDispText()).Replace("{DungeonName}", dungeonName);
            string titleStr = title.ToString();

            StringBuilder text = new StringBuilder();
            text.Append(TextMng.GetTextObj("MES_Facebook_DungeonClear_Text").GetDispText()).Replace("{DungeonName}", dungeonName).Replace("{PlayerName}", PlayerMng.GetInstance().MyPlayer.Name);
            string textStr = text.ToString();

            StringBuilder img = new StringBuilder();
            img.Append(NetServiceLocator.GetService().UrlBase).Append("img/").Append("facebook_").Append(dungeonId).Append(".png");
            string imgStr = img.ToString();

            Post(titleStr, textStr, imgStr);
        }

        /// <summary>
        /// Built the same way as DungeonClear, with {TownName} in place of {DungeonName} and the
        /// town id in the image file name.
        /// </summary>
        public override void ReachTown(string townId)
        {
            StringBuilder title = new StringBuilder();
            string townName = TextMng.GetTextObj("MES_" + townId).GetDispText();
            title.Append(TextMng.GetTextObj("MES_Facebook_ReachTown_Title").GetDispText()).Replace("{TownName}", townName);
            string titleStr = title.ToString();

            StringBuilder text = new StringBuilder();
            text.Append(TextMng.GetTextObj("MES_Facebook_ReachTown_Text").GetDispText()).Replace("{TownName}", townName).Replace("{PlayerName}", PlayerMng.GetInstance().MyPlayer.Name);
            string textStr = text.ToString();

            StringBuilder img = new StringBuilder();
            img.Append(NetServiceLocator.GetService().UrlBase).Append("img/").Append("facebook_").Append(townId).Append(".png");
            string imgStr = img.ToString();

            Post(titleStr, textStr, imgStr);
        }

        public override void Logout()
        {
            SA_Singleton<SPFacebook>.instance.Logout();

            IsLoggingOut = true;
            // The same delegate serves success and error, so IsLoggingOut is cleared however the
            // server request ends.
            NetRequest request = NetRequestFactory.BuildFacebookLogoutRequest();
            NetRequest.NetCallback callback = delegate(IDictionary<string, Object> obj)
            {
                IsLoggingOut = false;
            };
            request.Callback += callback;
            request.ErrorCallback += callback;
            NetServiceLocator.GetService().SendRequest(request);
        }
    }
}
