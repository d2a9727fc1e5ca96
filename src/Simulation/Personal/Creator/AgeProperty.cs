/*
 * Story-creator numeric property that gives a character's age in years through the personal
 * domain. The base constructor bounds it to 0 to 200, and its description text is "years old".
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Property;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Personal;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Personal.Creator
{
	internal class AgeProperty : NumericProperty<Character>
	{
		private PersonalDom PersonalDom;

		public AgeProperty() : base(0, 200)
		{
		}

		/// <summary>
		/// The personal domain is looked up again whenever references change and cleared when there
		/// is no game, so GetValue on a non-null character needs a game attached.
		/// </summary>
		protected override void OnRefsUpdated()
		{
			if (Game == null)
			{
				PersonalDom = null;
			}
			else
			{
				PersonalDom = Game.Domains.Get<PersonalDom>();
			}
		}

		public override float GetValue(Character character)
		{
			// A null character yields 0 without touching the domain.
			return (character == null) ? 0 : PersonalDom.GetAgeInYears(character);
		}

		public override string GetDescriptionScript()
		{
			return "years old";
		}
	}
}
