/*
 * Tells whether a character is ill without needing a CharacterHealth component. It returns false
 * for a null character or one that has no CharacterHealth, and otherwise returns
 * CharacterHealth.IsIll.
 */
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.HealthSys;
using Telmetra.StarDynasties.Engine.Simulation.HealthSys.FlagEffects;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Memory;

namespace Telmetra.StarDynasties.Engine.HealthSys
{
	internal static class HealthExtensions
	{
		public static bool IsIll(this Character character)
		{
			if (character == null)
				return false;

			CharacterHealth health = character.Get<CharacterHealth>();
			if (health == null)
				return false;

			return health.IsIll;
		}
	}
}
