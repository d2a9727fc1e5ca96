/*
 * Defines the settings of a player action built in the story editor: a title, a description, an AP
 * cost, a money cost and a category, each held as a fixed child node. Callers read them back
 * through ActionName, Cost and Category, which CustomPlayerActionBase uses to name, price and
 * group the action.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;

namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Creator.CustomActions
{
    internal class ActionConfiguration : StoryParentNode
    {
        private readonly StoryStringNode ActionTitle;
        private readonly StoryStringNode ActionDescription;
        private readonly StoryNumberNode APCost;
        private readonly StoryNumberNode MoneyCost;
        private readonly StoryStringNode CategoryString;

        public string ActionName
        {
            // The name comes from the node's text key, which the constructor tells the serializer
            // to store under the name "Action".
            get { return TextKey; }
        }

        public Cost Cost
        {
            // A new Cost is built from the two number nodes on every read, and the (int) casts
            // drop any fractional part, so an AP value of 2.9 gives a cost of 2 AP.
            get { return new Cost((int)APCost.GetValue(), (int)MoneyCost.GetValue()); }
        }

        public string Category
        {
            get { return CategoryString.GetValue(); }
        }

        public ActionConfiguration()
        {
            Serialization.TextKeyName = "Action";

            AddFixedChild(ActionTitle = new StoryStringNode(
                size: StringPropertySize.Medium,
                canBeEmpty: false,
                name: "Title",
                helpInfo: "The name of the action as it is shown in the list. As the action will only be \r\nshown if it's context matches, you have full access to it for this text."));
            // Title, description and category are switched to TextAttribute mode, while the two
            // cost nodes keep their default serialization mode.
            ActionTitle.Serialization.Mode = SerializationMode.TextAttribute;

            AddFixedChild(ActionDescription = new StoryStringNode(
                size: StringPropertySize.Large,
                canBeEmpty: true,
                name: "Description",
                helpInfo: "The description that will be show in the action's tooltip. You have full access \r\nto the context for this text."));
            ActionDescription.Serialization.Mode = SerializationMode.TextAttribute;

            AddFixedChild(APCost = new StoryNumberNode(name: "AP Cost", minValue: 0f, defaultValue: 0f, maxValue: 16f));
            AddFixedChild(MoneyCost = new StoryNumberNode(name: "Money Cost", minValue: 0f, defaultValue: 0f, maxValue: 1000f));
            AddFixedChild(CategoryString = new StoryStringNode(
                size: StringPropertySize.Small,
                canBeEmpty: true,
                name: "Category",
                helpInfo: "The action will be shown under this header in the action list. The context is\r\nnot available for this."));
            CategoryString.Serialization.Mode = SerializationMode.TextAttribute;
        }
    }
}
