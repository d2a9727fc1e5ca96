using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.Simulation.MurderSys.AI;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.AI
{
	/// <summary>
	/// Decides whether the character has enough secrets regarding the target character to consider who knows exactly those secrets as a target.
	/// </summary>
	internal class EliminateMultipleSecretKnowerMotive : IEliminationMotiveTester
	{
		/// <summary>
		/// Targets a character who knows more than one secret related to the given character; a
		/// single known secret is not enough.
		/// </summary>
		public bool HasEliminationMotive(Character character, Character targetCharacter)
		{
			var charSecs = targetCharacter.Get<CharacterSecrets>();
			// The returned collection is pooled; CountAndDispose releases it after counting.
			return charSecs != null && charSecs.GetKnownSecretsRelatedTo(character).CountAndDispose(false) > 1;
		}
	}
}
