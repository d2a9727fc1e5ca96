/*
 * Adapts a story-defined action to the engine's CharacterAction so that it can be offered to the
 * player character. Each override reads from the wrapped story action when one is set and
 * otherwise falls back to the base behaviour. Cost, name and category come from its ActionConfig,
 * and moral acts come from its outcomes. The description is extended with the story action's
 * script, which is parsed against text parameters that include the story context.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Creator.CustomActions
{
    internal abstract class CustomPlayerActionBase<T> : CharacterAction where T : StoryEventAsPlayerActionBase
    {
        protected readonly T StoryEventPlayerAction;

        public override Cost Cost
        {
            get { return StoryEventPlayerAction != null ? StoryEventPlayerAction.ActionConfig.Cost : base.Cost; }
        }

        public override string Name
        {
            get { return StoryEventPlayerAction != null ? StoryEventPlayerAction.ActionConfig.ActionName : base.Name; }
        }

        public CustomPlayerActionBase(Game game, T storyEventPlayerAction)
            : base(game, game.PlayerCharacter)
        {
            StoryEventPlayerAction = storyEventPlayerAction;
        }

        public override IEnumerable<MoralAct> GetMoralActs()
        {
            if (StoryEventPlayerAction != null)
            {
                var moralActOutcomes = new List<MoralActOutcome>();
                // GetOutcomes is handed an empty list to fill with outcomes for the player
                // character.
                StoryEventPlayerAction.GetOutcomes(Game.PlayerCharacter, moralActOutcomes);
                if (moralActOutcomes.Count > 0)
                {
                    var list = new List<MoralAct>();
                    for (int i = 0; i < moralActOutcomes.Count; i++)
                    {
                        // Outcomes can share a moral act, so duplicates are skipped: outcomes for
                        // acts A, B, A give the list [A, B], kept in the order each act is first
                        // seen.
                        if (!list.Contains(moralActOutcomes[i].MoralActAccess))
                        {
                            list.Add(moralActOutcomes[i].MoralActAccess);
                        }
                    }
                    return list;
                }
            }
            // Reached when there is no story action or when it produced no outcomes.
            return base.GetMoralActs();
        }

        public override string GetCategory(Entity context)
        {
            if (StoryEventPlayerAction != null)
            {
                return StoryEventPlayerAction.ActionConfig.Category;
            }
            return base.GetCategory(context);
        }

        protected override Dictionary<string, object> GetTextParameterDictionary()
        {
            var dictionary = base.GetTextParameterDictionary();
            if (StoryEventPlayerAction != null)
            {
                // The story context adds its values to the base parameters, so the description
                // script can refer to both.
                StoryEventPlayerAction.Context.Populate(dictionary);
            }
            return dictionary;
        }

        public override LazyText GetDescription(bool forceVisibility)
        {
            var description = base.GetDescription(forceVisibility);

            var descriptionScript = StoryEventPlayerAction != null ? StoryEventPlayerAction.GetDescriptionScript() : null;
            if (!string.IsNullOrEmpty(descriptionScript))
            {
                // Two line breaks separate the base description from the script text, and neither
                // is added when the script is null or empty.
                description.Append(System.Environment.NewLine + System.Environment.NewLine);
                Game.ParsingManager.AppendParsedText(descriptionScript, GetTextParameterDictionary(), description);
            }

            return description;
        }
    }
}
