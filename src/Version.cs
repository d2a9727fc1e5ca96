/*
 * Represents a four-part version number with an optional trailing suffix, and parses version
 * strings through a locked cache so each distinct matching string is parsed once. CompareTo orders
 * versions by product, major, minor and patch numbers, then ranks a version that has a suffix
 * below the same numbers without one.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine
{
	public class Version : IComparable<Version>
	{
		readonly string VersionString;

		/// <summary>
		/// Allows you to track a version even if it isn't the same as us.
		/// Facilitated by a cache that is used to avoid spending lots of resources in parsing stuff.
		/// </summary>
		/// <param name="versionString">If provided, the version is parsed from this string.  Otherwise, you get the exact version of the running game.</param>
		public static Version Get(string versionString)
		{
			// A null string stands for the running game's version.
			if (versionString == null)
				return Main.Version;

			Version v;
			// The lock covers lookup, parse and insert together, so concurrent callers cannot race
			// on the shared dictionary.
			lock (VersionMap)
			{
				if (!VersionMap.TryGetValue(versionString, out v))
				{
					try
					{
						Match m = VersionRegex.Match(versionString);
						// Strings that do not match, or that throw while parsing, resolve to
						// Main.Version and are not cached, so they are parsed again on every call.
						if (m.Success)
						{
							int b;
							// TryParse leaves 0 when a group is empty or too large for an int, so
							// "1..3.4" yields a major version of 0.
							Int32.TryParse(m.Groups[1].Value, out b);
							int ma;
							Int32.TryParse(m.Groups[2].Value, out ma);
							int mi;
							Int32.TryParse(m.Groups[3].Value, out mi);
							int p;
							Int32.TryParse(m.Groups[4].Value, out p);
							string s = m.Groups[5].Value;

							v = new Version(b, ma, mi, p, s);
							VersionMap[versionString] = v;
						}
						else
							v = Main.Version;
					}
					catch
					{
						v = Main.Version;
					}
				}
			}
			return v;
		}

		private static readonly Dictionary<string, Version> VersionMap = new Dictionary<string, Version>();
		private static readonly Regex VersionRegex = new Regex("([0-9]*)[.]([0-9]*)[.]([0-9]*)[.]([0-9]*)(.*)");

		public int ProductVersion { get; private set; }
		public int MajorVersion { get; private set; }
		public int MinorVersion { get; private set; }
		public int PatchVersion { get; private set; }

		public string BuildSuffix { get; private set; }

		public Version(int product, int major, int minor, int patch, string buildSuffix = "")
		{
			ProductVersion = product;
			MajorVersion = major;
			MinorVersion = minor;
			PatchVersion = patch;
			BuildSuffix = buildSuffix;
			VersionString = ProductVersion + "." + MajorVersion + "." + MinorVersion + "." + PatchVersion + BuildSuffix;
		}

		public override string ToString()
		{
			return VersionString;
		}

		private static AlphanumComparator AlphanumComparator = new AlphanumComparator();

		public int CompareTo(Version other)
		{
			if (other == null) return 1;

			if (ProductVersion < other.ProductVersion) return -1;
			if (ProductVersion > other.ProductVersion) return 1;
			if (MajorVersion < other.MajorVersion) return -1;
			if (MajorVersion > other.MajorVersion) return 1;
			if (MinorVersion < other.MinorVersion) return -1;
			if (MinorVersion > other.MinorVersion) return 1;
			if (PatchVersion < other.PatchVersion) return -1;
			if (PatchVersion > other.PatchVersion) return 1;

			bool nullOrA = String.IsNullOrEmpty(BuildSuffix);
			bool nullOrB = String.IsNullOrEmpty(other.BuildSuffix);
			if (!nullOrA && nullOrB) return -1;
			if (nullOrA && !nullOrB) return 1;

			if (!nullOrA && !nullOrB)
				return AlphanumComparator.Compare(BuildSuffix, other.BuildSuffix);

			return 0;
		}
	}
}
