namespace Telmetra.StarDynasties.Engine.Simulation.Map.Generation
{
	/// <summary>
	/// Links the generated systems into hyperlanes: two systems are linked when no other system
	/// lies inside the circle whose diameter is the line between them. Such links never cross and
	/// connect every system.
	/// </summary>
	class MapLinker
	{
		private readonly Game Game;

		public MapLinker(Game game)
		{
			Game = game;
		}

		public void Link()
		{
			var starList = Game.Galaxy.AllStarSystemList;
			for (var i = 0; i < starList.Count; ++i)
			{
				for (var j = i + 1; j < starList.Count; ++j)
				{
					var midX = (starList[i].X + starList[j].X) / 2;
					var midY = (starList[i].Y + starList[j].Y) / 2;
					var radiusSquared = SquaredDistance(starList[i], midX, midY);
					var isLinked = true;
					for (var k = 0; k < starList.Count && isLinked; ++k)
					{
						isLinked = k == i || k == j || SquaredDistance(starList[k], midX, midY) >= radiusSquared;
					}
					if (isLinked)
					{
						((IStarSystemDataAccess)starList[i]).AddLinkedSystem(starList[j]);
						((IStarSystemDataAccess)starList[j]).AddLinkedSystem(starList[i]);
					}
				}
			}
		}

		private static float SquaredDistance(StarSystem starSystem, float x, float y)
		{
			return (starSystem.X - x) * (starSystem.X - x) + (starSystem.Y - y) * (starSystem.Y - y);
		}
	}
}
