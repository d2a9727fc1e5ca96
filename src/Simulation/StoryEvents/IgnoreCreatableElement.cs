using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Config;

namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents
{
    /// <summary>
    /// Allows a mod to tell the game to ignore a <see cref="Engine.Creator.Mod.ModCreateable"/>
    /// when loading the mod, either from the core mod, or from any mod that implements the creatable
    /// </summary>
    internal class IgnoreCreatableElement : StoryParentNode, IConfigBundleElement
    {
        public IgnoreCreatableElement()
            : base(null, null)
        {
            HelpInfo = "Will ignore the createable with the given name, whether that exists in the \r\n" +
                       "core game, or another mod that is loaded with this one.";
            AddFixedChild(CreateableNameNode = new StoryStringNode(Engine.Creator.Editor.StringPropertySize.Small
                , false
                , "Name"));
        }

        private readonly StoryStringNode CreateableNameNode;

        /// <summary>
        /// Read live from the node on each access, so edits made in the editor show through
        /// straight away.
        /// </summary>
        public string CreateableName { get { return CreateableNameNode.GetValue(); } }

    }
}
