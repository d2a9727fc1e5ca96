/*
 * String helpers for display text: splitting run-together capitalised words, filling a single
 * named placeholder, trimming stacked suffixes, building bulleted and comma-series lists, ordinal
 * suffixes, truncation with an ellipsis, and small null-tolerant conversions. ToSeriesSentencePart
 * turns items into strings and passes them to CreateSeriesSentencePart, whose one-argument
 * overload supplies a comma separator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Telmetra.StarDynasties.Engine.Utility
{
	public static class ExtraText
	{
		/// <summary>
		/// Adds a space before an uppercase letter that follows a non-space, non-uppercase
		/// character, and with preserveAcronyms also before the last capital of a run when
		/// lowercase follows; e.g. "ParseXMLFile" becomes "Parse XML File", or "Parse XMLFile"
		/// without preserveAcronyms.
		/// </summary>
		public static string AddSpacesToSentence( this string text, bool preserveAcronyms = true )
		{
			if( String.IsNullOrEmpty(text) )
				return String.Empty;

			var newText = new StringBuilder(text.Length * 2);

			newText.Append(text[0]);
			for( int i = 1; i < text.Length; ++i )
			{
				if( Char.IsUpper(text[i]) )
					if( ( text[i - 1] != ' ' && !Char.IsUpper(text[i - 1]) ) ||
					    ( preserveAcronyms && Char.IsUpper(text[i - 1]) && i < text.Length - 1 && !Char.IsUpper(text[i + 1])))
						newText.Append(' ');
				
				newText.Append(text[i]);
			}

			return newText.ToString();
		}


		/// <summary>
		/// Fills the {key} placeholders of format with value; other placeholders stay as they are.
		/// </summary>
		public static string Format( string format, string key, object value )
		{
			return format.Replace( "{" + key + "}", value?.ToString() );
		}


		/// <summary>
		/// Loops until no listed suffix matches, so stacked suffixes all go; e.g. "file.tmp.bak"
		/// with ".bak" and ".tmp" gives "file".
		/// </summary>
		public static string TrimSuffixes( string value, params string[] suffixArr )
		{
			bool endHasSuffix = true;

			while( endHasSuffix )
			{
				endHasSuffix = false;

				for( int i = 0; i < suffixArr.Length; ++i )
				{
					if( value.EndsWith(suffixArr[i]) )
					{
						endHasSuffix = true;
						value = value.Substring( 0, value.LastIndexOf(suffixArr[i]) );
					}
				}
			}
			return value;
		}


		/// <summary>
		/// Each item begins a new line prefixed with " - ", and line breaks inside an item's text
		/// also start bullets; the result opens with a line break and is empty for an empty
		/// sequence.
		/// </summary>
		public static string ToBulletedList<T>( this IEnumerable<T> sequence )
		{
			string text = String.Empty;

			foreach( var i in sequence )
				text += Environment.NewLine + " - " + i.ToString().Replace( Environment.NewLine, Environment.NewLine + " - " );

			return text;
		}


		/// <summary>
		/// Overload chosen for List arguments, which treats a null list as empty.
		/// </summary>
		public static string ToBulletedList<T>( this List<T> list )
		{
			string text = String.Empty;

			if( list != null )
				for( int i = 0; i < list.Count; ++i )
					text += Environment.NewLine + " - " + list[i].ToString().Replace( Environment.NewLine, Environment.NewLine + " - " );

			return text;
		}


		public static string ToSeriesSentencePart<T>( this IEnumerable<T> sequence )
		{
			// Null items are written as "NULL" before joining.
			return CreateSeriesSentencePart(sequence.Select(i => i == null ? "NULL" : i.ToString()).ToList());
		}


		public static string CreateSeriesSentencePart( this List<string> elementList )
		{
			return CreateSeriesSentencePart( ",", elementList );
		}


		/// <summary>
		/// One item stands alone, two join with " and ", and three or more get the separator and a
		/// space after each but the last, plus "and " before the last; e.g. {a, b, c} gives "a, b,
		/// and c". An empty list gives the empty string.
		/// </summary>
		public static string CreateSeriesSentencePart( string partSeperator, List<string> elementList )
		{
			string text = String.Empty;
			if( elementList.Count == 1 )
			{
				text = elementList[0];
			}
			else if( elementList.Count == 2)
			{
				text = elementList[0] + " and " + elementList[1];
			}
			else if( elementList.Count > 2 )
			{
				for( int i = 0; i < elementList.Count - 1; ++i )
				{
					text += elementList[i] + partSeperator + " ";
				}
				text += "and " + elementList[elementList.Count-1];
			}

			return text;
		}
	


		public static string GetUntil( this string str, char stopAt )
		{
			if( str == null )
				return null;

			int i = str.IndexOf( stopAt );

			// If stopAt is absent or is the first character, the whole string comes back; e.g.
			// "key=val" with '=' gives "key", but "=val" stays "=val".
			if( i > 0 )
				return str.Substring( 0, i );
			else
				return str;
		}


		public static string ToStringSafe(this object obj)
		{
			if( obj == null )
				return String.Empty;

			return obj.ToString();
		}


		public static void Append( this StringBuilder stringBuilder, StringBuilder otherStringBuilder )
		{
			// Reserves room for the combined length, then copies character by character.
			stringBuilder.EnsureCapacity(stringBuilder.Length + otherStringBuilder.Length);
			for( int i= 0; i < otherStringBuilder.Length; ++i )
				stringBuilder.Append(otherStringBuilder[i]);
		}
		
		
		public static string Repeat( this string str, int numTimes )
		{
			if( numTimes == 0 )
				return String.Empty;
			
			if( numTimes == 1 )
				return str;

			// Counts 0 and 1 return without a builder; otherwise the builder is sized to the exact
			// result length.
			var sb = new StringBuilder(str.Length * numTimes);
			
			for( int i = 0; i < numTimes; ++i )
				sb.Append(str);

			return sb.ToString();
		}
		
		
		/// <summary>
		/// 11, 12 and 13 within each hundred take "th"; otherwise the last digit picks st, nd or
		/// rd, e.g. 112 gives "112th" and 122 gives "122nd".
		/// </summary>
		public static string Nth( this int n )
		{
			if( n <= 0 )
				throw new ArgumentException( "n (" + n + ") must be greater than 0" );

            var ntOf100 = n % 100;

            if( ntOf100 >= 11 && ntOf100 <= 13 )
                return n + "th";
            
            // For positive n, n - n/10*10 is the last decimal digit, the same as n % 10.
            var ntOf10 = n - n/10*10;

			if( ntOf10 == 1 )
                return n + "st";

			if( ntOf10 == 2 )
                return n + "nd";

			if( ntOf10 == 3 )
                return n + "rd";
            
            return n + "th";
		}


		/// <summary>
		/// Truncates a string to not exceed a particular length
		/// </summary>
		/// <param name="value">The value to truncate</param>
		/// <param name="maxLength">
		/// The maximum length of the string, including the ellipsis
		/// </param>
		/// <returns>
		/// The truncated string (can be the exact same string if the
		/// original string's length is less than maxLength)
		/// </returns>
		public static string Truncate(this string value, int maxLength)
		{
			if (maxLength < 0)
				throw new ArgumentOutOfRangeException("maxLength cannot be less than zero");

			if (value == null || maxLength == 0)
				return string.Empty;

			if (value.Length <= maxLength)
				return value;

			// Below 3 there is no room for the ellipsis, so the text is cut without it; otherwise
			// the ellipsis counts toward maxLength, e.g. "abcdefgh" with 5 gives "ab...".
			if( maxLength < 3 )
				return value.Substring(0, maxLength);
			else
				return value.Substring(0, maxLength - 3) + "...";
		}
	}
}
