/*
 * Adds a MaxChildren count that the editor sees through the limited-collection interface, and can
 * make the node invalid unless it holds exactly that many dynamic children.
 */
using Telmetra.StarDynasties.Engine.Creator.Editor;

namespace Telmetra.StarDynasties.Engine.Creator.Story
{
    internal class StoryLimitedCollectionNode<T>
        : StoryCollectionNode<T>, IEditorLimitedCollectionNode
        where T : class, IStoryNode
    {
        #region Properties

        public int MaxChildren { get; internal set; }

        private bool InvalidIfNotFull;
        #endregion

        #region Inheritance

        public override bool IsValid
        {
            // When InvalidIfNotFull is false, only the base validity counts. When it is true and
            // MaxChildren is 3, two children make the node invalid.
            get { return base.IsValid && (NumDynamicChildren == MaxChildren || !InvalidIfNotFull); }
        }
        #endregion
		
        /// <summary>
        /// With the defaults, the limit is one child and the child count does not affect validity.
        /// </summary>
        public StoryLimitedCollectionNode(string name = null, string helpInfo = null, int maxChildren = 1, bool invalidIfNotFull = false)
            : base(name, helpInfo)
        {
            MaxChildren = maxChildren;
            InvalidIfNotFull = invalidIfNotFull;
        }

        public StoryLimitedCollectionNode(int maxChildren, bool invalidIfNotFull = false)
            : this(null, null, maxChildren, invalidIfNotFull)
        {
        }
    }
}
