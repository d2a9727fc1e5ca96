using System;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Map.Generation
{
	/// <summary>
	/// Places the stars of a new map: the colonizable region spreads over the whole map, and the
	/// colonized region is a disc in its centre that holds the extra colonized stars. The star
	/// nearest the centroid of each quarter of that disc is a sub-region centroid.
	/// </summary>
	class MapLayout
	{
		public enum Region
		{
			Colonized,
			Colonizable
		}

		public class Star
		{
			public float X { get; private set; }
			public float Y { get; private set; }
			public Region Region { get; private set; }
			public bool IsSubRegionCentroid { get; internal set; }

			public Star(float x, float y, Region region)
			{
				X = x;
				Y = y;
				Region = region;
			}
		}

		private const float MinStarDistance = 40;
		private const float ColonizedRadiusShare = 0.3f;
		private const int NumSubRegions = 4;

		public List<Star> StarList { get; private set; }

		public MapLayout(Game game, int numColonizable, int numColonized, float width, float height)
		{
			StarList = new List<Star>();
			var centreX = width / 2;
			var centreY = height / 2;
			var radius = Math.Min(width, height) * ColonizedRadiusShare;
			for (var i = 0; i < numColonizable; ++i)
			{
				AddStar(game.Random, 0, 0, width, height, centreX, centreY, radius);
			}
			for (var i = 0; i < numColonized; ++i)
			{
				AddStar(game.Random, centreX - radius, centreY - radius, 2 * radius, 2 * radius, centreX, centreY, radius);
			}
			for (var subRegion = 0; subRegion < NumSubRegions; ++subRegion)
			{
				var members = StarList.FindAll(s => s.Region == Region.Colonized && GetSubRegion(s, centreX, centreY) == subRegion);
				if (members.Count == 0)
				{
					continue;
				}
				var x = 0f;
				var y = 0f;
				foreach (var star in members)
				{
					x += star.X / members.Count;
					y += star.Y / members.Count;
				}
				var nearest = members[0];
				foreach (var star in members)
				{
					if (Distance(star, x, y) < Distance(nearest, x, y))
					{
						nearest = star;
					}
				}
				nearest.IsSubRegionCentroid = true;
			}
		}

		/// <summary>
		/// Adds one star at a random point of the given rectangle that lies inside the disc when
		/// the star is a colonized one, keeping clear of the stars already placed where it can.
		/// </summary>
		private void AddStar(Random random, float left, float top, float width, float height, float centreX, float centreY, float radius)
		{
			var insideDisc = width < 2 * radius + 1;
			float x = 0, y = 0;
			for (var attempt = 0; attempt < 1000; ++attempt)
			{
				x = left + (float)random.NextDouble() * width;
				y = top + (float)random.NextDouble() * height;
				if ((insideDisc && (x - centreX) * (x - centreX) + (y - centreY) * (y - centreY) > radius * radius) ||
				    StarList.Exists(s => Distance(s, x, y) < MinStarDistance))
				{
					continue;
				}
				break;
			}
			var isColonized = (x - centreX) * (x - centreX) + (y - centreY) * (y - centreY) <= radius * radius;
			StarList.Add(new Star(x, y, isColonized ? Region.Colonized : Region.Colonizable));
		}

		private static int GetSubRegion(Star star, float centreX, float centreY)
		{
			return (star.X < centreX ? 0 : 1) + (star.Y < centreY ? 0 : 2);
		}

		private static float Distance(Star star, float x, float y)
		{
			return (float)Math.Sqrt((star.X - x) * (star.X - x) + (star.Y - y) * (star.Y - y));
		}
	}
}
