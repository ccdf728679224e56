/// <summary>
/// Upper-cases the first character and lower-cases the rest, so "hELLO" becomes "Hello".
/// </summary>
public static class StringExtensions
{
	public static string Capitalize(this string target)
	{
		if (target.Length > 1)
			return char.ToUpper(target[0]) + target.Substring(1, target.Length - 1).ToLower();

		return target.ToUpper();
	}
}
