/*
 * A story effect node that gives a linked character the trait chosen in a TraitSelector. The
 * constructor attaches three fixed children: the character link, the selector and a flip flag.
 * OnRefsUpdated caches TraitDom from the game's domains, and both Do and GetDescriptionScript call
 * into it, so refs must be updated with a game before either runs. Do and GetDescriptionScript run
 * the same chain of guards, so the description is null exactly where Do would change nothing.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Traits.Creator
{
    using Telmetra.StarDynasties.Engine.Creator;
    using Telmetra.StarDynasties.Engine.Creator.Editor;
    using Telmetra.StarDynasties.Engine.Creator.Story;
    using Telmetra.StarDynasties.Engine.Creator.Story.Context;
    using Telmetra.StarDynasties.Engine.Creator.Story.Effects;

    using System.Collections.Generic;


    internal class AddTraitEffect : StoryNodeEffect
    {
        #region Fields

        /// <summary>
        /// Built with a null name, so the link carries no label or help text of its own.
        /// </summary>
        private Link<Character> CharacterLink;

        private readonly TraitSelector TraitSelector;

        private readonly StoryBoolNode FlipOpposedPersonality;

        /// <summary>
        /// Null until OnRefsUpdated sees a game, and reset to null when the game goes away.
        /// </summary>
        private TraitDom TraitDom;

        #endregion

        #region Constructors and Destructors

        public AddTraitEffect()
            : base(null, null)
        {
            this.AddFixedChild(CharacterLink = new Link<Character>(null));
            this.AddFixedChild(this.TraitSelector = new TraitSelector());

            var flipOpposedPersonalityHelp =
                @"By default, if the character has the opposite trait to this one, this effect will
reset their personality to neutral.  If this flag is explicitly set, than the character's
personality will flip to the new trait even when they started out with the opposite
trait.";
            this.AddFixedChild(this.FlipOpposedPersonality = new StoryBoolNode("Flip Opposed Personality", flipOpposedPersonalityHelp));
        }

        #endregion

        #region Methods

        protected override void OnRefsUpdated()
        {
            if (this.Game == null)
            {
                this.TraitDom = null;
                return;
            }

            this.TraitDom = Game.Domains.Get<TraitDom>();
        }

        /// <summary>
        /// Returns silently if there is no character, no selection, no matching trait instance, no
        /// traits component, or if the character already holds the trait.
        /// </summary>
        public override void Do(EventUpdate update, Decision decision)
        {
            var character = CharacterLink.Get();
            if (character == null)
            {
                return;
            }

            var traitType = this.TraitSelector.GetSelectedTrait();
            if (traitType == null)
            {
                return;
            }

            var newTrait = this.TraitDom.GetTrait(traitType);

            if (newTrait == null)
            {
                return;
            }

            var currentTraits = character.Get<CharacterTraits>();
            if (currentTraits == null)
            {
                return;
            }

            if (currentTraits.Is(newTrait))
            {
                return;
            }

            // Removing the opposite first means the following Add meets no opposing trait. Per the
            // help text, that makes the character end up with the new trait rather than reset to
            // neutral.
            if (FlipOpposedPersonality.IsChecked && currentTraits.IsOpposedTo(newTrait.GetType()))
            {
                currentTraits.Remove(newTrait.OpposedTrait);
            }

            currentTraits.Add(newTrait);
        }

        /// <summary>
        /// The text reflects the help text's rule: without the flip flag, an opposed character
        /// loses the opposite trait instead of gaining the new one.
        /// </summary>
        public override string GetDescriptionScript()
        {
            var character = CharacterLink.Get();
            if (character == null)
            {
                return null;
            }

            var traitType = this.TraitSelector.GetSelectedTrait();
            if (traitType == null)
            {
                return null;
            }

            var newTrait = this.TraitDom.GetTrait(traitType);

            if (newTrait == null)
            {
                return null;
            }

            var currentTraits = character.Get<CharacterTraits>();
            if (currentTraits == null)
            {
                return null;
            }

            if (currentTraits.Is(newTrait))
            {
                return null;
            }

            if (!FlipOpposedPersonality.IsChecked && currentTraits.IsOpposedTo(newTrait.GetType()))
            {
                // Uses the opposed trait's Text here, but the gains line below uses the selected
                // type's Name.
                return  CharacterLink.GetDescriptionScript() + " loses the <v>" + newTrait.OpposedTrait.Text + "</v> trait";
            }

            return CharacterLink.GetDescriptionScript() + " gains the <v>" + this.TraitSelector.GetSelectedTrait().Name
                   + "</v> trait";
        }

        #endregion
    }
}
