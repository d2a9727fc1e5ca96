/*
 * Story-creator filters over characters for marriage conditions: being married, being married to a
 * linked character, or being able to marry one. Each filter caches PersonalDom in OnRefsUpdated
 * and sets it to null when there is no Game, so PassesFilter relies on refs having been updated
 * with a Game. GetDescriptionScript gives the phrase for each condition, combined with the link's
 * own description where there is a link.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Marriage.Creator
{
	/// <summary>checks character is married</summary>
	internal class IsMarriedFilter : Filter<Character>
	{
		private PersonalDom PersonalDom;

		protected override void OnRefsUpdated()
		{
			// Refreshes the cached domain whenever references change.
			PersonalDom = (Game == null) ? null : Game.Domains.Get<PersonalDom>();
		}

		public override bool PassesFilter(Character character)
		{
			return (character != null) && PersonalDom.IsMarried(character);
		}

		public override string GetDescriptionScript()
		{
			return "married";
		}
	}

	/// <summary>checks character is married, returns character spouse</summary>
	internal class IsMarriedToFilter : FilterOnRelationship<Character, Character>
	{
		private PersonalDom PersonalDom;

		protected override void OnRefsUpdated()
		{
			PersonalDom = (Game == null) ? null : Game.Domains.Get<PersonalDom>();
		}

		public override bool PassesFilter(Character character)
		{
			if (character != null)
			{
				Character otherCharacter = OtherLink.Get();
				// Passes only when the link resolves and the character's current spouse is exactly
				// that linked character.
				return (otherCharacter != null) && (PersonalDom.GetSpouse(character) == otherCharacter);
			}

			return false;
		}

		public override string GetDescriptionScript()
		{
			return "married to " + OtherLink.GetDescriptionScript();
		}
	}

	/// <summary>
	/// Passes when PersonalDom says the filtered character and the linked character could marry
	/// each other.
	/// </summary>
	internal class CanBeMarriedToFilter : FilterOnRelationship<Character, Character>
	{
		private PersonalDom PersonalDom;

		protected override void OnRefsUpdated()
		{
			PersonalDom = (Game == null) ? null : Game.Domains.Get<PersonalDom>();
		}

		public override bool PassesFilter(Character character)
		{
			Character otherCharacter = OtherLink.Get();
			// Unlike the two filters above, the character and the linked value go straight to
			// PersonalDom without a local null test.
			return PersonalDom.CanBeMarriedToEachOther(character, otherCharacter);
		}

		public override string GetDescriptionScript()
		{
			return "marriagable to " + OtherLink.GetDescriptionScript();
		}
	}
}
