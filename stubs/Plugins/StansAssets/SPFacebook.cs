// Stand-in for Stan's Assets' SPFacebook wrapper (not the library, no Facebook): Init completes at once; Login answers
// as a user who cancelled unless a test sets TestLoginUserId; user data and friends are empty; posts are only
// recorded; a payment answers as cancelled by the user.
using System;
using System.Collections.Generic;
using UnityEngine;

public class SPFacebook : SA_Singleton<SPFacebook>
{
	/// <summary>Stand-in only, for tests: when set, Login signs in as this user id. Nothing else sets it.</summary>
	public static string TestLoginUserId;

	public Action OnInitCompleteAction = delegate { };
	public Action<FBResult> OnAuthCompleteAction = delegate { };
	public Action<FBResult> OnUserDataRequestCompleteAction = delegate { };
	public Action<FBResult> OnFriendsDataRequestCompleteAction = delegate { };
	public Action<FBResult> OnPaymentCompleteAction = delegate { };

	/// <summary>Stand-in only: the arguments of each post made.</summary>
	public readonly List<string[]> posts = new List<string[]>();

	private string userId_;

	public bool IsInited { get; private set; }
	public bool IsLoggedIn { get { return userId_ != null; } }
	/// <summary>Empty when signed out.</summary>
	public string UserId { get { return userId_ ?? string.Empty; } }
	/// <summary>Null until LoadUserData answers.</summary>
	public FacebookUserInfo userInfo { get; private set; }
	public List<FacebookUserInfo> friendsList { get; private set; } = new List<FacebookUserInfo>();

	public void Init()
	{
		IsInited = true;
		OnInitCompleteAction();
	}

	public void Login()
	{
		userId_ = string.IsNullOrEmpty(TestLoginUserId) ? null : TestLoginUserId;
		OnAuthCompleteAction(new FBResult(MiniJSON.Json.Serialize(new Dictionary<string, object> { { "is_logged_in", IsLoggedIn }, { "user_id", UserId }, { "cancelled", !IsLoggedIn } })));
	}

	public void Logout()
	{
		userId_ = null;
		userInfo = null;
		friendsList = new List<FacebookUserInfo>();
	}

	public void LoadUserData()
	{
		FB.API("/me", Facebook.HttpMethod.GET, result =>
		{
			userInfo = result.Error == null ? new FacebookUserInfo(UserId) : null;
			OnUserDataRequestCompleteAction(result);
		});
	}

	public void LoadFrientdsInfo(int limit)
	{
		friendsList = new List<FacebookUserInfo>();
		OnFriendsDataRequestCompleteAction(IsLoggedIn ? new FBResult("{\"data\":[]}") : new FBResult(null, "Not logged in."));
	}

	public void Pay(string product, int quantity)
	{
		OnPaymentCompleteAction(new FBResult("{\"error_code\":1383010,\"error_message\":\"User canceled the order.\"}"));
	}

	/// <summary>Signs in first when signed out; the post is recorded only once signed in.</summary>
	public void PostWithAuthCheck(string toId, string link, string linkName, string linkCaption, string linkDescription, string picture, string actionName, string actionLink, string reference)
	{
		if (!IsLoggedIn) Login();
		if (IsLoggedIn) posts.Add(new[] { toId, link, linkName, linkCaption, linkDescription, picture, actionName, actionLink, reference });
	}
}

public static class SPFacebookAnalytics
{
	public static void ActivateApp()
	{
		Debug.Log("SPFacebookAnalytics: app activated");
	}
}

public enum FacebookProfileImageSize
{
	square
}

public class FacebookUserInfo
{
	public FacebookUserInfo(string id)
	{
		this.id = id;
	}

	public string id { get; private set; }
	/// <summary>Empty: the user data hold nothing but the id.</summary>
	public string locale { get { return string.Empty; } }

	/// <summary>No picture can be fetched here, so nothing is loaded.</summary>
	public void LoadProfileImage(FacebookProfileImageSize size)
	{
	}
}
