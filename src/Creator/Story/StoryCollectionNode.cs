/*
 * Makes a story node whose children are a variable list of T nodes that the editor can add, remove
 * and duplicate. Children are created through a factory shared by every collection with the same
 * T, which registers suitable T types from the assembly. Editor indexes count fixed children
 * first, so they are shifted by NumFixedChildren before reaching the dynamic-child methods.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Creator.Editor;

namespace Telmetra.StarDynasties.Engine.Creator.Story
{
    internal class StoryCollectionNode<T>
        : StoryParentNode, IEditorCollectionNode
        where T : class, IStoryNode
    {
        #region Inheritance
        #region IEditorCollectionNode Implementation

        public virtual IList<string> GetNodeTypes()
        {
            return Serialization.DynamicChildFactory.ReadableNameList;
        }
        public virtual void AddChild(string nodeType)
        {
            AddDynamicChild(Serialization.DynamicChildFactory.CreateInstanceFromReadableName(nodeType));
        }
        public virtual void RemoveChild(int index)
        {
            // For example, with two fixed children, editor index 3 removes dynamic child 1.
            RemoveDynamicChild(index - NumFixedChildren);
        }
        public virtual void DuplicateChild(int index, ICreatorPack pack)
        {
            // Limited collections ignore duplication requests.
            if (this is IEditorLimitedCollectionNode)
                return;

            var creatorPack = pack as CreatorPack;
            if (creatorPack != null)
                DuplicateDynamicChild(index - NumFixedChildren, creatorPack);
        }

        public virtual int MinRemovableChild
        {
            get { return NumFixedChildren; }
        }

		public virtual string ChildNodeTypesType
		{
			get 
			{ 
				if (!string.IsNullOrEmpty(Serialization.FixedChildBlueprintName))
					return null;
				return typeof(T).FullName;
			}
		}
		#endregion
		#endregion

		/// <summary>
		/// Static in a generic class, so one factory exists per T and is shared by all collections
		/// of that T.
		/// </summary>
		private static StoryChildNodeFactory<T> DynamicChildFactory = new StoryChildNodeFactory<T>();

        public StoryCollectionNode(string name = null, string helpInfo = null)
            : base(name, helpInfo)
        {
            Serialization.Mode = SerializationMode.ChildElement;
            Serialization.DynamicChildName = typeof(T).Name;
            // For example, a T named Foo gives dynamic children named Foo and the identifier
            // FooCollection.
            Serialization.IdentifierName = Serialization.DynamicChildName + "Collection";
            Serialization.DynamicChildFactory = DynamicChildFactory;
        }
    }
}
