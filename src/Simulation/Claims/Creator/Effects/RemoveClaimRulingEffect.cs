/*
 * A story effect that weakens a character's ruling claim on a star system, once, or twice when
 * Remove is selected. Its three fixed children supply the character, the system and that choice.
 */
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Creator.Effects
{
	internal class RemoveClaimRulingEffect : StoryNodeEffect
	{
		public RemoveClaimRulingEffect() : base(null, null)
		{
			AddFixedChild(this.CharacterLink = new Link<Character>("Claiming Character", false));
			AddFixedChild(this.StarSystemLink = new Link<StarSystem>("Claimed System", false));
			AddFixedChild(this.ClaimChange = new StoryEnumSelectionNode<RemoveClaimRulingEffect.RemoveClaimStrength>("Claim", null));
		}

		/// <summary>
		/// Does nothing when either link is empty, the character has no claims component, or the
		/// character holds no claim on the system. The second Weaken runs only if the first left
		/// the claim at something other than None, so Remove takes at most two steps. For example,
		/// with Weaken selected a claim drops one step; with Remove selected, a claim not yet None
		/// after the first step drops a second.
		/// </summary>
		public override void Do(EventUpdate update, Decision decision)
		{
			Character character = this.CharacterLink.Get();

			if (character != null)
			{
				StarSystem starSystem = this.StarSystemLink.Get();

				if (starSystem != null)
				{
					CharacterClaims characterClaims = character.Get<CharacterClaims>();

					if (characterClaims != null)
					{
						Claim claim = characterClaims.GetRulingClaim(starSystem);

						if (claim != null)
						{
							claim.Weaken();

							if (claim.Strength != Telmetra.StarDynasties.Engine.Claims.ClaimStrength.None)
							{
								if (this.ClaimChange.GetSelectedItem() == RemoveClaimRulingEffect.RemoveClaimStrength.Remove)
								{
									claim.Weaken();
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds text of the form: character, then "loses their" or "weakens their" claim on, then
		/// system.
		/// </summary>
		public override string GetDescriptionScript()
		{
			return this.CharacterLink.GetDescriptionScript() + ((this.ClaimChange.GetSelectedItem() == RemoveClaimRulingEffect.RemoveClaimStrength.Remove) ? " loses their" : " weakens their") + " claim on " + this.StarSystemLink.GetDescriptionScript();
		}

		private Link<Character> CharacterLink;

		private Link<StarSystem> StarSystemLink;

		private StoryEnumSelectionNode<RemoveClaimRulingEffect.RemoveClaimStrength> ClaimChange;

		private enum RemoveClaimStrength
		{
			Remove,
			Weaken
		}
	}
}
