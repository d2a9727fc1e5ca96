/*
 * A story effect that gives a character a personality trait taken relative to a target character.
 * The trait is either one the target holds, or, with AdoptOpposedPersonality, one opposed to a
 * trait the target holds. Do filters TraitDom.StandardTraits by the sign of ApprovalNone and by
 * what both characters hold. It collects the survivors in TraitList, picks one with Game.Random,
 * applies it, then clears the list. TraitDom is cached by OnRefsUpdated and must be set before Do
 * runs.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Traits.Creator
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    using log4net;

    using Telmetra.StarDynasties.Engine.Creator;
    using Telmetra.StarDynasties.Engine.Creator.Editor;
    using Telmetra.StarDynasties.Engine.Creator.Story;
    using Telmetra.StarDynasties.Engine.Creator.Story.Context;
    using Telmetra.StarDynasties.Engine.Creator.Story.Effects;

    internal class AddTraitPersonalityRelativeEffect : StoryNodeEffect
    {
        #region Enums

        /// <summary>
        /// Positive keeps traits with ApprovalNone above zero and Negative keeps those below zero.
        /// A trait with ApprovalNone exactly 0 passes only under Either.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private enum PersonalityTraitType
        {
            Positive, 

            Negative, 

            Either
        }

        #endregion

        #region Fields

        private static readonly ILog Log = LogManager.GetLogger(typeof(AddTraitPersonalityRelativeEffect));

        private Link<Character> CharacterLink;

        private Link<Character> TargetCharacterLink;

        private readonly StoryEnumSelectionNode<PersonalityTraitType> TraitTypeSelector;

        private readonly StoryBoolNode AdoptOpposedPersonality;

        private readonly StoryBoolNode FlipOpposedPersonality;

        /// <summary>
        /// Scratch candidate list reused across calls. Every early return in Do happens before
        /// anything is added, and the list is cleared at the end, so it is empty between calls.
        /// </summary>
        private readonly List<Trait> TraitList = new List<Trait>();

        private TraitDom TraitDom;

        #endregion

        #region Constructors and Destructors

        public AddTraitPersonalityRelativeEffect()
            : base(null, null)
        {
            this.AddFixedChild(CharacterLink = new Link<Character>(null));
            // The help text given here describes the target as the source the random trait is
            // drawn from.
            this.AddFixedChild(TargetCharacterLink = new Link<Character>("Target Character", "A random personality trait that this character has will be chosen"));
            this.AddFixedChild(TraitTypeSelector = new StoryEnumSelectionNode<PersonalityTraitType>());
            this.AddFixedChild(this.AdoptOpposedPersonality = new StoryBoolNode("Adopt Opposed Personality", "If set, the character will add a trait that is opposed to a personality trait of the target character"));

            var flipOpposedPersonalityHelp =
                @"By default, if the character has the opposite trait, this effect will reset 
their personality to neutral.  If this flag is explicitly set, than the character's
personality will flip to the new trait even when they started out with the opposite
trait.";
            this.AddFixedChild(this.FlipOpposedPersonality = new StoryBoolNode("Flip Opposed Personality", flipOpposedPersonalityHelp));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Caches TraitDom from the game's domains, or clears it when there is no game.
        /// </summary>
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
        /// Returns without effect if either character or either traits component is missing. An
        /// empty candidate list also leaves the character unchanged.
        /// </summary>
        public override void Do(EventUpdate update, Decision decision)
        {
            var character = CharacterLink.Get();
            if (character == null)
            {
                return;
            }

            var targetCharacter = TargetCharacterLink.Get();

            if (targetCharacter == null)
            {
                return;
            }

            var targetTraits = targetCharacter.Get<CharacterTraits>();
                
            if (targetTraits == null)
            {
                return;
            }

            var currentTraits = character.Get<CharacterTraits>();

            if (currentTraits == null)
            {
                return;
            }

            var traitType = TraitTypeSelector.GetSelectedItem();

            var traits = this.TraitDom.StandardTraits;

            // Select a random trait that belongs to the other character
            for (var i = 0; i < traits.Count; ++i)
            {
                // Example: with Positive selected, a trait with ApprovalNone 5 is considered,
                // while -5 and 0 are skipped before the ownership checks.
                if (traitType == PersonalityTraitType.Either || ((traitType == PersonalityTraitType.Positive && traits[i].ApprovalNone > 0) || (traitType == PersonalityTraitType.Negative && traits[i].ApprovalNone < 0)))
                {
                    // Adopting an opposed trait and the target has the opposed trait and the character doesn't already have the opposed trait
                    // Or
                    // Not adopting an opposed trait and the target has the same trait and the character doesn't already
                    if ((AdoptOpposedPersonality.IsChecked && targetTraits.IsOpposedTo(traits[i]) && !currentTraits.IsOpposedTo(traits[i])) || (!AdoptOpposedPersonality.IsChecked && targetTraits.Is(traits[i]) && !currentTraits.Is(traits[i])))
                    {
                        this.TraitList.Add(traits[i]);
                    }
                }
            }

            if (this.TraitList.Count > 0)
            {
                // Next(Count) picks an index from 0 to Count - 1, so every candidate can come up.
                var newTrait = this.TraitList[Game.Random.Next(this.TraitList.Count)];

                // When flipping, the trait is added, a second time if the first add only cancels
                // an opposite trait. Otherwise, holding the same trait type removes it, and lacking
                // it adds it.
                if (FlipOpposedPersonality.IsChecked)
                {
                    if (currentTraits.IsOpposedTo(newTrait))
                    {
                        currentTraits.Add(newTrait);
                    }

                    currentTraits.Add(newTrait);
                }
                else if (currentTraits.Is(newTrait.GetType()))
                {
                    currentTraits.Remove(newTrait.GetType());
                }
                else
                {
                    currentTraits.Add(newTrait);
                }
            }

            // Runs whether or not a candidate was found, so the next call starts from an empty
            // list.
            this.TraitList.Clear();
        }

        /// <summary>
        /// Returns null when no character is linked. Otherwise the wording is the same for every
        /// selector and flag setting.
        /// </summary>
        public override string GetDescriptionScript()
        {
            if (CharacterLink.HasValue)
            {
                return CharacterLink.GetDescriptionScript() + " gains a personality trait that " + TargetCharacterLink.GetDescriptionScript()
                       + " has";
            }

            return null;
        }

        #endregion
    }
}
