/*
 * Defines the entity event raised when a character's claim changes and its pooled argument object,
 * which carries the character and the claim that changed.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Components
{
	internal class CharacterClaimChangedEvent : EntityEvent<CharacterClaimChangeEventArgs>
	{
	}

	internal class CharacterClaimChangeEventArgs : DisposablePooledObject
	{
		protected CharacterClaimChangeEventArgs()
		{
		}

		/// <summary>
		/// Clears both references so an instance waiting in the pool does not keep a character or
		/// claim reachable.
		/// </summary>
		protected override void OnRelease()
		{
			this.Character = null;
			this.Claim = null;
		}

		public static CharacterClaimChangeEventArgs Get(Character character, Claim claim)
		{
			CharacterClaimChangeEventArgs characterClaimChangeEventArgs = DisposablePooledObject.Get(() => new CharacterClaimChangeEventArgs(), 128);

			characterClaimChangeEventArgs.Character = character;
			characterClaimChangeEventArgs.Claim = claim;

			return characterClaimChangeEventArgs;
		}

		public Character Character
		{
			get;
			private set;
		}

		public Claim Claim
		{
			get;
			private set;
		}
	}
}
