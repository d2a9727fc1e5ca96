/*
 * An editor dropdown node that picks one Trait type from a static NodeTypeList shared by every
 * selector, storing only the chosen index. It serializes as an attribute named "Trait" whose value
 * is the list's serialization name for the selected type. Loading maps that name back to an index.
 * Every read goes through the index, so list positions must stay stable for a saved selection to
 * mean the same type.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Traits.Creator
{
    using System;
    using System.Linq;

    using Telmetra.StarDynasties.Engine.Creator;
    using Telmetra.StarDynasties.Engine.Creator.Editor;
    using Telmetra.StarDynasties.Engine.Creator.Story;

    internal class TraitSelector : StorySelectionNodeBase
    {
        #region Fields

        /// <summary>
        /// Static, so all selectors share one list and one index-to-type mapping.
        /// </summary>
        private static NodeTypeList<Trait> TraitTypeList = new NodeTypeList<Trait>(true);

        /// <summary>
        /// Defaults to 0, the first type in the list, until set from the dropdown or from text.
        /// </summary>
        private int SelectedIndex;

        #endregion

        #region Constructors and Destructors

        public TraitSelector(string name = null, string helpInfo = null)
            : base(name, helpInfo)
        {
            Serialization.IdentifierName = "Trait";
            Serialization.Mode = SerializationMode.Attribute;
        }
        #endregion

        #region Public Methods and Operators

        public override DropdownState GetState()
        {
            return new DropdownState(TraitTypeList.NameList.ToArray(), this.SelectedIndex);
        }

        public override void SetSelectedIndex(int index)
        {
            this.SelectedIndex = index;
        }

        public bool HasTrait(Character character)
        {
            return character.Get<CharacterTraits>().Is(TraitTypeList.GetType(this.SelectedIndex));
        }

        public Type GetSelectedTrait()
        {
            return TraitTypeList.GetType(this.SelectedIndex);
        }

        #endregion

        #region Methods

        protected override string GetValueAsText()
        {
            return TraitTypeList.GetSerializationTypeName(TraitTypeList.GetType(this.SelectedIndex));
        }

        /// <summary>
        /// An unknown name falls back to index 0. If the instance's type is found nowhere in the
        /// list, the loop leaves the previous index in place.
        /// </summary>
        protected override void SetValueFromText(string value)
        {
            var trait = TraitTypeList.GetInstanceFromSerializedName(value);

            if (trait == null)
            {
                this.SelectedIndex = 0;
                return;
            }

            for (var i = 0; i < TraitTypeList.NameList.Count; ++i)
            {
                if (trait.GetType() == TraitTypeList.GetType(i))
                {
                    this.SelectedIndex = i;
                    break;
                }
            }
        }

        #endregion
    }
}
