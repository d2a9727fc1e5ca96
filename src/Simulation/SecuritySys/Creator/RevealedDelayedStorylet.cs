/*
 * Editor-facing storylet that runs when a secret is revealed. Besides the parent context, it
 * offers a RevealingCharacter variable, which CustomSecret adds to the saved context just before
 * running the storylet.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Saved;
using Telmetra.StarDynasties.Engine.Evaluator;


namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Creator
{
    internal class RevealedDelayedStorylet : DelayedStorylet
    {
        public RevealedDelayedStorylet() : base("Effects of Secret Being Revealed",
                                                "SecretRevealed")
        {
            HelpInfo = "A standard storylet is triggered whenever a secret is revealed. This \r\n" +
                       "allows you to add additional related characters and effects to that storylet.\r\n" +
                       "Note that you get an additional piece of context: RevealingCharacter.";
        }


        /// <summary>
        /// The variable name must stay the same as the one CustomSecret.RevealedExt injects.
        /// </summary>
        protected override IVariableContainer GetEditorContext(IVariableContainer parentContext)
        {
            var context = new DynamicContext(parentContext);

            context.AddVariable(new ControlledValue<Character>("RevealingCharacter"));

            return context;
        }
    }
}
