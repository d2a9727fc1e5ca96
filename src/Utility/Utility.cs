/*
 * Given two references and one of them, returns the other and throws when the given reference
 * matches neither.
 */
using System;


namespace Telmetra.StarDynasties.Engine.Utility
{
	/// <summary>
	/// General purpose utility class
	/// </summary>
	public static class Utility
	{
		public static T GetOther<T>(T a, T b, T aOrB) where T : class
		{
			// Compares by reference identity, not Equals, because T is only constrained to class.
			if (aOrB != a && aOrB != b)
				throw new ArgumentException("aOrB is not equal to either a or b");

			if (a == aOrB)
				return b;
			else
				return a;
		}
	}
}
