/*
 * Story creatable that groups config elements under an editable name and exposes no variable
 * context. The constructor builds a name input and an element collection as fixed children, then
 * links references. The owning pack calls SetRefs with itself to scope the name, and stores or
 * restores the bundle through the creatable Save and Load. Consumers pull out the elements of one
 * type with Append.
 */
using System.Collections.Generic;
using System.Xml;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Config
{
    internal class ConfigBundle : StoryletBase, ICreateableInternal
    {
        /// <summary>
        /// A single empty context is held for the bundle's lifetime and returned by Context,
        /// because a bundle has no variables.
        /// </summary>
        private readonly EmptyContext _EmptyContext;
        private readonly StoryNameInput StoryNameInput;
        private readonly StoryCollectionNode<IConfigBundleElement> ElementCollection;

        public ConfigBundle() : base(null, null)
        {
            Serialization.TextKeyName = "ConfigBundle";
            _EmptyContext = new EmptyContext();
            AddFixedChild( StoryNameInput = new StoryNameInput() );
            AddFixedChild( ElementCollection = new StoryCollectionNode<IConfigBundleElement>("Elements", null) );
            SetRefs(this, null);
        }

        public override string StoryName => StoryNameInput.GetValue();

        public override IVariableContainer Context => _EmptyContext;

        public string CreateableName => StoryName;

        public void SetRefs(CreatorPack creatorPack)
        {
            StoryNameInput.SetNamingScope(creatorPack, this, "NewConfigBundle");
        }

        /// <summary>
        /// Non-base saving for creatables
        /// </summary>
        public void Save(XmlElement createableElement, CreatorPack creatorPack)
        {
            Save(null, createableElement, creatorPack);
        }

        /// <summary>
        /// Non-base loading for creatables
        /// </summary>
        public void Load(XmlElement createableElement, CreatorPack creatorPack)
        {
            // Load repeats the constructor's two-argument SetRefs after the base load, so the
            // newly loaded children are linked the same way as at construction.
            Load(null, createableElement, creatorPack);
            SetRefs(this, null);
        }

        /// <summary>
        /// Adds the elements of type T from the internal collection to an external collection.
        /// </summary>
        public void Append<T>(IList<T> elementList) where T : class, IConfigBundleElement
        {
            // Only dynamic children are scanned. The as-cast skips any element that is not a T, so
            // the caller's list receives only matching items, in collection order. The list is
            // appended to and never cleared, so repeated calls add duplicates.
            for (var i = 0; i < ElementCollection.NumDynamicChildren; i++)
            {
                var element = ElementCollection.GetChild(i) as T;
                if(element != null)
                    elementList.Add(element);
            }
        }
    }
}
