/*
 * Builds character action point effects from node data. GetConfig creates the config under the
 * node's TextKey, and Get later resolves the effect by that same TextKey, so the two must stay in
 * step.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator {
	using Core;
	using Flags;
	using Flags.Creator;
	using StarDynasties.Engine;

	internal class ActionPointsModifierFlagEffectOnCharacterNode : SimpleFlagEffectWithAmountNode<Character, ActionPointsModifierFlagEffectOnCharacter, ActionPointsModifierFlagEffectOnCharacter.EffectConfig> {
		protected override ActionPointsModifierFlagEffectOnCharacter.EffectConfig GetConfig(string reasonDescriptionScript, float amount) {
			return new ActionPointsModifierFlagEffectOnCharacter.EffectConfig(TextKey, reasonDescriptionScript, amount);
		}

		public override IFlagEffect Get(Character character) {
			return ActionPointsModifierFlagEffectOnCharacter.Get(Game, TextKey, character);
		}
	}
}
