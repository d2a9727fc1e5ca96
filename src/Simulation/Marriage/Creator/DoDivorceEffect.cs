/*
 * A story effect that divorces the linked character from their current spouse, whoever that is. It
 * takes a single character link and looks up the spouse when the effect runs.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Marriage.Creator
{
	internal class DoDivorceEffect : StoryNodeEffect
	{
		/// <summary>The character who should be divorced</summary>
		private Link<Character> CharacterLink;

		private PersonalDom PersonalDom;

		public DoDivorceEffect() : base(null)
		{
			AddFixedChild(CharacterLink = new Link<Character>());
		}

		protected override void OnRefsUpdated()
		{
			PersonalDom = (Game == null) ? null : Game.Domains.Get<PersonalDom>();
		}

		/// <summary>
		/// Does nothing when the link resolves to null or the character has no spouse, so repeating
		/// the effect is harmless.
		/// </summary>
		public override void Do(EventUpdate update, Decision decision)
		{
			Character character = CharacterLink.Get();

			if (character != null)
			{
				Character spouse = PersonalDom.GetSpouse(character);

				if (spouse != null)
				{
					PersonalDom.Divorce(character, spouse);
				}
			}
		}

		public override string GetDescriptionScript()
		{
			if (CharacterLink.HasValue)
			{
				return CharacterLink.GetDescriptionScript() + " gets divorced";
			}

			// Without a bound character there is no description.
			return null;
		}
	}
}
