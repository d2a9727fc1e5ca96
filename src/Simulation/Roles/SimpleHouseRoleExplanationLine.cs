/*
 * Adapts a delegate to IHouseRoleExplanationLine: GetLine passes the house, role and score
 * straight to the factory given at construction and returns its result unchanged.
 */
using System;

namespace Telmetra.StarDynasties.Engine.Simulation.Roles
{
	internal class SimpleHouseRoleExplanationLine
		: IHouseRoleExplanationLine
	{
		private readonly Func<House, HouseRole, float, object> LineFactory;

		public SimpleHouseRoleExplanationLine(Func<House, HouseRole, float, object> lineFactory)
		{
			LineFactory = lineFactory;
		}
			
		public object GetLine (House house, HouseRole role, float score)
		{
			return LineFactory.Invoke (house, role, score);
		}
	}
}
