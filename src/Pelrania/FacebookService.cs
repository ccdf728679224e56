using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// Base class for the Facebook service. Subclasses drive the SDK and set the progress flags; the
	/// session state is read from SPFacebook, so it reads as signed out until a subclass signs in.
	/// </summary>
	public abstract class FacebookService : MonoBehaviour
	{
		public bool IsLoggingIn
		{
			get;
			protected set;
		}

		public bool IsLoggingOut
		{
			get;
			protected set;
		}

		public bool IsSetupFinished
		{
			get;
			protected set;
		}

		public bool FriendInfoLoaded
		{
			get;
			protected set;
		}

		public bool IsLoggedIn
		{
			get { return SA_Singleton<SPFacebook>.instance.IsLoggedIn; }
		}

		/// <summary>
		/// Empty while signed out.
		/// </summary>
		public string FacebookID
		{
			get { return SA_Singleton<SPFacebook>.instance.UserId; }
		}

		/// <summary>
		/// Empty until the user data are loaded.
		/// </summary>
		public string Locale
		{
			get
			{
				FacebookUserInfo user = SA_Singleton<SPFacebook>.instance.userInfo;
				return (user == null) ? string.Empty : user.locale;
			}
		}

		public virtual void Init()
		{}

		protected virtual void OnInit()
		{}

		public virtual void Login()
		{}

		protected virtual void OnAuth(FBResult result)
		{}

		protected virtual void OnUserDataLoaded(FBResult result)
		{}

		public virtual void LoadFriendList()
		{}

		protected virtual void Post(string title, string text, string imageURL, string toId = "")
		{}

		public virtual void DungeonClear(string dungeonId)
		{}

		public virtual void ReachTown(string townId)
		{}

		public virtual void Logout()
		{}
	}
}
