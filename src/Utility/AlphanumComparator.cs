using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Utility
{
	/// <summary>
	/// Natural order: runs of digits compare as numbers, so "a2" sorts before "a10". Everything
	/// else compares by ordinal char code, so it is case-sensitive.
	/// </summary>
	public class AlphanumComparator : IComparer<string>
	{
		enum ChunkType {Text, Number};

		public int Compare(string x, string y)
		{
			// Null is treated as an empty string, so null and "" compare equal and both sort
			// first.
			if (x == null) x = string.Empty;
			if (y == null) y = string.Empty;

			// IMPORTANT: we track start positions manually
			var thisIndex = 0;
			var thatIndex = 0;

			// keep walking both lines until one is finished
			while (true)
			{
				// When x runs out, it sorts first unless y has run out too.
				if (thisIndex >= x.Length) return thatIndex < y.Length ? -1 : 0;
				if (thatIndex >= y.Length) return 1;

				// LOOKUPS:
				// get the next character chunk of same type from each line
				// and find out where each one ends in the process
				ChunkType thisType;
				int thisEnd;
				GetNextChunk(x, thisIndex, out thisEnd, out thisType);

				ChunkType thatType;
				int thatEnd;
				GetNextChunk(y, thatIndex, out thatEnd, out thatType);

				// COMPARE:
				// now we've got two chunks, and we know where
				// they start and end in both lines. compare them.
				if (thisType == ChunkType.Text || thatType == ChunkType.Text)
				{
					var result = CompareTexts(x, thisIndex, thisEnd, y, thatIndex, thatEnd);
					if (result != 0) return result;
				}
				else
				{
					var result = CompareIntegers(x, thisIndex, thisEnd, y, thatIndex, thatEnd);
					if (result != 0) return result;
				}

				// NEXT:
				// position the cursors at the start of this iteration of
				// chunks, and look for the next chunk in both lines
				thisIndex = thisEnd + 1;
				thatIndex = thatEnd + 1;
			}
		}

		/// <summary>
		/// Jumps from startIndex to the end of the current char sequence (alpha or numeric)
		/// </summary>
		private void GetNextChunk(string x, int startIndex, out int endIndex, out ChunkType chunkType)
		{
			endIndex = startIndex;

			// find out what kind of chunk this is
			if (char.IsNumber(x[startIndex]))
			{
				chunkType = ChunkType.Number;
				while (endIndex + 1 < x.Length && char.IsNumber(x[endIndex + 1]))
					endIndex += 1;
			}
			else
			{
				chunkType = ChunkType.Text;
				while (endIndex + 1 < x.Length && !char.IsNumber(x[endIndex + 1]))
					endIndex += 1;
			}
		}

		/// <summary>
		/// Returns a negative value if the x chunk sorts first, 0 if equal, a positive value if the y chunk sorts first
		/// </summary>
		int CompareTexts(string x, int startX, int endX, string y, int startY, int endY)
		{
			do
			{
				var xc = x[startX];
				var yc = y[startY];

				if (xc < yc) return -1;
				if (xc > yc) return 1;

				startX++;
				startY++;
				// When x's chunk ends first, equal lengths give 0 and a longer y makes x sort
				// first; for example "ab" sorts before "abc".
				if (startX > endX) return startY > endY ? 0 : -1;
			} while (startY <= endY);
			// Reached only when y's chunk ended first, so the longer x sorts after.
			return 1;
		}

		/// <summary>
		/// Returns a negative value if the x number is smaller, 0 if equal, a positive value if the x number is larger
		/// </summary>
		int CompareIntegers(string x, int startX, int endX, string y, int startY, int endY)
		{
			// Ignore leading zeroes
			while (startX < endX && x[startX] == '0') startX++;
			while (startY < endY && y[startY] == '0') startY++;

			// Numbers are either equal or (x is longer and x>y) or (x is shorter so y>x)
			var xlen = endX - startX;
			var ylen = endY - startY;
			if (xlen < ylen) return -1;
			// After leading zeros are stripped, a longer digit run is the larger number; for
			// example "007" against "10" compares as 7 against 10, so the lengths decide. Equal
			// values with different zero padding, such as "01" and "1", compare as 0.
			if (xlen > ylen) return 1;

			while (startX <= endX)
			{
				var xc = x[startX];
				var yc = y[startY];
				if (xc < yc) return -1;
				if (xc > yc) return 1;

				startX++;
				startY++;
			}
			return 0;
		}
	}
}
