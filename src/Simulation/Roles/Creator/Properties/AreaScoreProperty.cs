/*
 * Numeric house property giving the area score of an editor-selected role, declared over the range
 * 0 to 300. A house with no area-score component yields 0 instead of failing.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Roles.Creator.Properties
{
	using Telmetra.StarDynasties.Engine.Creator.Story;
	using Telmetra.StarDynasties.Engine.Creator.Story.Property;
	using log4net;

	// Returns an Area Score for a house
	internal class AreaScoreProperty : NumericProperty<House> 
	{
		private readonly StoryEnumSelectionNode<HouseRole> RoleSelector;
		private RolesDom RolesDom;
		private static readonly ILog Log = LogManager.GetLogger(typeof(AreaScoreProperty));

		public AreaScoreProperty()
		: base(0f, 300f)
		{
			this.AddFixedChild(this.RoleSelector = new StoryEnumSelectionNode<HouseRole>());
		}

		protected override void OnRefsUpdated()
		{
			base.OnRefsUpdated();
			this.RolesDom = (this.Game == null) ? null : this.Game.Domains.Get<RolesDom>();
		}

		public override float GetValue(House house)
		{
			HouseAreaScores areaScores = house.Get<HouseAreaScores>();
			if (areaScores == null)
				return 0f;
			return areaScores.GetRoleScore(RoleSelector.GetSelectedItem(), null);
		}

		public override string GetDescriptionScript()
		{
			// Labels the value with the role's area name from RolesDom rather than the enum name
			// that the skill properties use.
			return RolesDom.GetRoleAreaName(RoleSelector.GetSelectedItem()) + " score";
		}
	}
}
