/*
 * An emotion felt by the ruler of a quell-unrest assignment's target system, with the head of the
 * assigning house held solely responsible. Its intensity follows the assignment's unrest change
 * rate while the assignment is active, the system's ruler is still the affected character, and
 * that character's master is the house head. Otherwise intensity falls to zero, and once no
 * approval is produced the emotion drops its assignment and finishes.
 */
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Emotion;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Unrest
{
	internal class QuellUnrestEmotion : DynamicEmotion
	{
		[PersistableProperty]
		public QuellUnrestAssignment Assignment
		{
			get;
			private set;
		}

		public QuellUnrestEmotion(Game game, QuellUnrestAssignment assignment)
			: base(game, "Unrest.QuellUnrestEmotion", assignment.TargetSystem.GetCurrentRuler(), ResponsibleParty.Solely(assignment.House.GetCurrentHead(), 1f))
		{
			Assignment = assignment;
		}

		public override void Initialize(Game game)
		{
			base.Initialize(game);
			// CoreDom is cached here because UpdateStateExceptional needs it for the master
			// lookup, so Initialize must run before any state update.
			CoreDom = Game.Domains.Get<CoreDom>();
		}

		protected override void UpdateState()
		{
			UpdateStateExceptional();
		}

		protected override System.Collections.Generic.Dictionary<string, object> GetTextDictionary()
		{
			return base.GetTextDictionary().ChainAdd("StarSystem", Assignment.TargetSystem);
		}

		public bool UpdateStateExceptional()
		{
			if (Assignment != null)
			{
				if (Assignment.State == TaskAssignment.Assignment.AssignmentState.Active && Assignment.TargetSystem.GetCurrentRuler() == EffectedCharacter && CoreDom.Traversal.GetMaster(EffectedCharacter) == Assignment.House.GetCurrentHead())
				{
					// The rate is scaled by -0.01, so a rate of 20 gives an intensity of -0.2.
					Intensity = Assignment.GetUnrestChangeRate(Assignment.CalculateEffectiveness(null, "")) * -0.01f;
					return true;
				}
				Intensity = 0f;
				if (IsNoLongerGeneratingAnyApproval())
				{
					// Clearing the assignment makes every later call skip straight to returning
					// false.
					Assignment = null;
					Finish();
				}
			}
			// True only when the emotion is still driven by a live, matching assignment.
			return false;
		}

		private CoreDom CoreDom;
	}
}
