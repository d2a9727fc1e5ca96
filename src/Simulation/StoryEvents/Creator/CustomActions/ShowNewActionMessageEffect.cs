/*
 * A story effect that, when run, records a change message announcing a new action or an
 * assignment. The message carries a name and help text authored on the node. Three fixed children
 * hold the action-or-assignment choice and the two strings, with the strings serialized as text
 * attributes under the NewActionMessage key. Do and GetDescriptionScript both look the strings up
 * through TextKey-based keys rather than reading the string nodes directly.
 */
using JetBrains.Annotations;
using System.Reflection;
using log4net;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Text.Parsing;

namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Creator.CustomActions
{
    [PublicAPI]
    class ShowNewActionMessageEffect : StoryNodeEffect
    {
        public ShowNewActionMessageEffect() : base()
        {
            Serialization.TextKeyName = "NewActionMessage";
            AddFixedChild(ActionTypeSelector = new StoryEnumSelectionNode<ActionType>());
            AddFixedChild(ActionName
                              = new StoryStringNode(StringPropertySize.Medium, false, "Action Name"));
            // Both strings use text-attribute serialization; later lookups fetch them by keys
            // ending in .ActionName and .AdditionalHelp.
            ActionName.Serialization.Mode = SerializationMode.TextAttribute;
            AddFixedChild(AdditionalHelp = new StoryStringNode(
                                              StringPropertySize.Medium,
                                              false,
                                              "Additional Help"));
            AdditionalHelp.Serialization.Mode = SerializationMode.TextAttribute;
        }

        private readonly StoryEnumSelectionNode<ActionType> ActionTypeSelector;
        private readonly StoryStringNode ActionName;
        private readonly StoryStringNode AdditionalHelp;

        public override void Do(EventUpdate update, Decision decision)
        {
            // Each text is resolved with the update's parameter dictionary, so the message is
            // built from the current event's parameters.
            var nam = ParamedKeyedScriptNamed.Get(
                Game,
                $"{TextKey}.ActionName",
                update.GetParameterDictionary());
            var hlp = ParamedKeyedScriptNamed.Get(
                Game,
                $"{TextKey}.AdditionalHelp",
                update.GetParameterDictionary());
            // Any selection other than Action picks the assignment key; name and help fill the
            // next two arguments, and the remaining three are null.
            Game.Events.AddChangeRecord(
                ActionTypeSelector.GetSelectedItem() == ActionType.Action
                    ? "Prediction.Effect.ShowNewActionMessage.Action"
                    : "Prediction.Effect.ShowNewActionMessage.Assignment",
                nam,
                hlp,
                null,
                null,
                null);
        }

        public override string GetDescriptionScript()
        {
            // Binds the raw stored strings to parameters named 0 and 1 of the same message key
            // that Do uses.
            return Parameters.Format(
                ActionTypeSelector.GetSelectedItem() == ActionType.Action
                    ? "Prediction.Effect.ShowNewActionMessage.Action"
                    : "Prediction.Effect.ShowNewActionMessage.Assignment",
                "0",
                Parameters.GetString($"{TextKey}.ActionName", true),
                "1",
                Parameters.GetString($"{TextKey}.AdditionalHelp", true));
        }

        [Obfuscation(Exclude = true)]
        private enum ActionType
        {
            Action,
            Assignment
        }
    }
}
