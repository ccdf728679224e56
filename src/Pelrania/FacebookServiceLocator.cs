using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// Holds the active Facebook service. Before Startup runs, and after UnregisterService, callers
	/// get a do-nothing service, so the result is never null.
	/// </summary>
	public class FacebookServiceLocator
	{
		static FacebookService Service;
		static GameObject gameObject = new GameObject("FacebookService");
		static FacebookService NullService = gameObject.AddComponent<NullFacebookService>();

		public static FacebookService GetService()
		{
			return (Service == null) ? NullService : Service;
		}

		/// <summary>
		/// Init runs right after registration; TitleScene then waits for IsSetupFinished.
		/// </summary>
		public static void Startup()
		{
			RegisterService<DefaultFacebookService>();
			Service.Init();
		}

		static void RegisterService<T>() where T : FacebookService
		{
			// As with the other locators, the old component is destroyed only at the end of the frame.
			Object.Destroy(gameObject.GetComponent<FacebookService>());
			Service = (T)gameObject.AddComponent<T>();
		}

		static void UnregisterService()
		{
			Object.Destroy(Service);
			Service = null;
		}
	}
}
