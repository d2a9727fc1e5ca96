/*
 * A story effect that marries two linked characters. It checks again, at the moment it runs, that
 * they can marry each other, and silently skips the marriage otherwise. The description is
 * produced only when both links are bound.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Marriage.Creator
{
	internal class DoMarryEffect : StoryNodeEffect
	{
		/// <summary>The character who should be married</summary>
		private Link<Character> CharacterLink;

		/// <summary>The character the other should be married to</summary>
		private Link<Character> OtherCharacterLink;

		private PersonalDom PersonalDom;

		public DoMarryEffect() : base(null)
		{
			AddFixedChild(CharacterLink = new Link<Character>());
			// The second link carries the label "Other Character" to tell it apart from the
			// default-labelled first link.
			AddFixedChild(OtherCharacterLink = new Link<Character>("Other Character"));
		}

		protected override void OnRefsUpdated()
		{
			PersonalDom = (Game == null) ? null : Game.Domains.Get<PersonalDom>();
		}

		public override void Do(EventUpdate update, Decision decision)
		{
			Character character = CharacterLink.Get();

			if (character != null)
			{
				Character otherCharacter = OtherCharacterLink.Get();

				// Eligibility is tested when the effect runs, not when the story was built, so a
				// pair that has become ineligible is left unmarried.
				if ((otherCharacter != null) && PersonalDom.CanBeMarriedToEachOther(character, otherCharacter))
				{
					PersonalDom.Marry(character, otherCharacter);
				}
			}
		}

		public override string GetDescriptionScript()
		{
			if (CharacterLink.HasValue && OtherCharacterLink.HasValue)
			{
				return CharacterLink.GetDescriptionScript() + " and " + OtherCharacterLink.GetDescriptionScript() + " are married";
			}

			// Returns null unless both links have values.
			return null;
		}
	}
}
