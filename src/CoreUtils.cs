using UnityEngine;

public static class CoreUtils
{
	public static void Swap<T>(ref T _lhs, ref T _rhs)
	{
		T temp = _lhs;
		_lhs = _rhs;
		_rhs = temp;
	}

	/// <summary>
	/// The four characters of a record tag as bytes, e.g. "RCSV".
	/// </summary>
	public static byte[] MakeFourCC(string _fourCC)
	{
		return System.Text.Encoding.ASCII.GetBytes(_fourCC.Substring(0, 4));
	}
}
