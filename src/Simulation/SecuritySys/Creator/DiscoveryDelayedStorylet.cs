/*
 * Editor-facing storylet that runs when a character discovers a secret. Besides the parent
 * context, it offers a DiscoveringCharacter variable, which CustomSecret adds to the saved context
 * just before running the storylet.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Saved;
using Telmetra.StarDynasties.Engine.Evaluator;


namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Creator
{
    internal class DiscoveryDelayedStorylet : DelayedStorylet
    {
        public DiscoveryDelayedStorylet() : base("Effects of Character Becoming Aware of Secret",
                                                 "SecretDiscovered")
        {
            HelpInfo = "A standard storylet is triggered whenever a character discovers a secret. This\r\n" +
                       "allows you to add additional related characters and effects to that storylet.\r\n" +
                       "Note that you get an additional piece of context: DiscoveringCharacter.";
        }


        /// <summary>
        /// Wraps the parent context instead of changing it, so the extra variable is only visible
        /// inside this storylet.
        /// </summary>
        protected override IVariableContainer GetEditorContext(IVariableContainer parentContext)
        {
            var context = new DynamicContext(parentContext);

            context.AddVariable(new ControlledValue<Character>("DiscoveringCharacter"));

            return context;
        }
    }
}
