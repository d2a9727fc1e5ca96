/*
 * A story effect that arrests a linked character on behalf of the current ruler of that
 * character's location. Do runs a chain of guards: the character exists, has an arrestable
 * CharacterArrest component, and has a ruler who may arrest them. It then calls Arrest with the
 * "Caught Red Handed" flag. As a moral-act generator, it reports the arrest crime's outcomes only
 * when the acting character is that ruler. The domain references it uses are cached in
 * OnRefsUpdated, which must run before GetOutcomes.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Simulation.Morality;

namespace Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Creator
{
    internal class DoArrestCharacterEffect : StoryNodeEffect, IMoralActGenerator
    {
        /// <summary>
        /// Set in OnRefsUpdated and null while no Game is attached; GetOutcomes uses both without a
        /// null check.
        /// </summary>
        private ArrestDom ArrestDom;
        MoralityDom MoralityDom;

        private readonly Link<Character> CharacterLink;
        private readonly StoryBoolNode CaughtRedHanded;

        public DoArrestCharacterEffect() : base(null, null)
        {
            HelpInfo = "The given character is placed under arrest by the current ruler of the \r\n" +
                        "location at which they currently reside";

            AddFixedChild(CharacterLink = new Link<Character>((string)null, false));
            AddFixedChild(CaughtRedHanded = new StoryBoolNode("Caught Red Handed",
                                                              "If true, then the character was arrested doing something wrong, and the arrest is not a crime",
                                                              false));
        }

        /// <summary>
        /// Caches both domains from the current Game, or clears them when the node has no Game.
        /// </summary>
        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            ArrestDom = Game == null ? null : Game.Domains.Get<ArrestDom>();
            MoralityDom = Game == null ? null : Game.Domains.Get<MoralityDom>();
        }

        /// <summary>
        /// Each guard returns quietly, so a missing character, a missing component, a
        /// non-arrestable character, no ruler, or a ruler not allowed to arrest all leave the game
        /// unchanged.
        /// </summary>
        public override void Do(EventUpdate update, Decision decision)
        {
            var character = CharacterLink.Get();
            if(character == null)
                return;

            var characterArrest = character.Get<CharacterArrest>();
            if(characterArrest == null || !characterArrest.CanBeArrested)
                return;

            var ruler = character.Location.GetCurrentRuler();
            if(ruler == null || !characterArrest.CanBeArrestedBy(ruler))
                return;

            characterArrest.Arrest(CaughtRedHanded.IsChecked);
        }

        public override string GetDescriptionScript()
        {
            return CharacterLink.HasValue ?
                CharacterLink.GetDescriptionScript() + " is arrested" :
                null;
        }

        /// <summary>
        /// Adds nothing unless the linked character exists and the location's current ruler is the
        /// actor. It does not check CanBeArrestedBy, so outcomes can be reported for an arrest that
        /// Do would skip.
        /// </summary>
        public void GetOutcomes(Character actor, List<MoralActOutcome> outcomeList)
        {
            var character = CharacterLink.Get();
            if(character == null)
                return;

            var ruler = character.Location.GetCurrentRuler();
            if(ruler == null || ruler != actor)
                return;

            // The pooled list, with an initial capacity of 4, is disposed when the block ends, so
            // only what AddFromList places in outcomeList should be kept.
            using (var actList = PooledList<MoralAct>.Get(4))
            {
                outcomeList.AddFromList(MoralityDom.GetOutcomes(ArrestDom.ArrestCrime.AppendMoralActs(ruler, character, CaughtRedHanded.IsChecked, actList)));
            }
        }
    }
}
