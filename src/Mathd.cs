/// <summary>
/// Double-precision counterparts of the Mathf helpers the game uses.
/// </summary>
public static class Mathd
{
	public static double Max(double a, double b)
	{
		return a > b ? a : b;
	}

	public static double Square(double value)
	{
		return value * value;
	}

	/// <summary>
	/// t is clamped to 0..1, as Mathf.Lerp does.
	/// </summary>
	public static double Lerp(double a, double b, double t)
	{
		t = t < 0 ? 0 : (t > 1 ? 1 : t);
		return a + (b - a) * t;
	}
}
