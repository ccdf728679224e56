namespace Pelrania
{
	/// <summary>
	/// Used when no Facebook service is registered: every call keeps the empty base behaviour and
	/// the session reads as signed out.
	/// </summary>
	public class NullFacebookService : FacebookService
	{
	}
}
