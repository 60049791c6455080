/// <summary>
/// Lets any instance be tested as a bool, true when the reference isn't null.
/// </summary>
public class Nullable
{
	public static implicit operator bool(Nullable o)
	{
		return o != null;
	}
}
