// Stand-in for the Facebook SDK (not the SDK, no Graph API): FB.API answers the node of the user signed in through
// SPFacebook, whose data are empty apart from the id.
using System;
using System.Collections.Generic;

namespace Facebook
{
	public enum HttpMethod
	{
		GET
	}
}

public class FBResult
{
	public FBResult(string text, string error = null)
	{
		Text = text;
		Error = error;
	}

	public string Text { get; private set; }
	/// <summary>Null on success.</summary>
	public string Error { get; private set; }
}

public static class FB
{
	/// <summary>Every query is answered as "/me": an error when nobody is signed in.</summary>
	public static void API(string query, Facebook.HttpMethod method, Action<FBResult> callback)
	{
		SPFacebook session = SPFacebook.instance;
		callback(!session.IsLoggedIn
			? new FBResult(null, "An active access token must be used to query information about the current user.")
			: new FBResult(MiniJSON.Json.Serialize(new Dictionary<string, object> { { "id", session.UserId } })));
	}
}
