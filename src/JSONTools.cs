using System;
using System.Globalization;

/// <summary>
/// Reads numbers out of parsed JSON, where a value may come as long, double or string.
/// </summary>
public static class JSONTools
{
	public static double ReadDouble(object value)
	{
		if (value is string)
		{
			double parsed;
			return double.TryParse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed) ? parsed : 0;
		}
		if (value is IConvertible)
		{
			return Convert.ToDouble(value, CultureInfo.InvariantCulture);
		}
		return 0;
	}

	public static int ReadInt(object value)
	{
		return (int)ReadDouble(value);
	}

	public static float ReadFloat(object value)
	{
		return (float)ReadDouble(value);
	}
}
