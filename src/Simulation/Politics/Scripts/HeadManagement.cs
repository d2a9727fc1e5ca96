/*
 * Decides whether a character may act as a house's current head, and installs a character as a
 * house's legal head. SetLegalHead first moves the character into the house, then records the
 * change in an event update with a head-rank emotion. It reads the previous legal head before
 * replacing it, and gives the house a name only when it had no legal head before.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Components;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Emotions;
using Telmetra.StarDynasties.Engine.Evaluator;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Scripts
{
    class HeadManagement
    {
        private Game Game;
        private PersonalDom PersonalDom;
        private PoliticsDom PoliticsDom;
        private Core.CoreDom CoreDom;
        private EmotionDom EmotionDom;

        public AppointHead AppointHead { get; private set; }

        public HeadManagement(Game game)
        {
            this.Game = game;
            this.PersonalDom = this.Game.Domains.Get<PersonalDom>();
            this.PoliticsDom = this.Game.Domains.Get<PoliticsDom>();
            this.CoreDom = this.Game.Domains.Get<Core.CoreDom>();
            this.EmotionDom = this.Game.Domains.Get<EmotionDom>();
            this.AppointHead = new AppointHead(game);
        }

        /// <summary>
        /// All three must hold: the character is enabled, is an adult according to PersonalDom, and
        /// is not under arrest.
        /// </summary>
        public bool CanBeCurrentHead(Character character)
        {
            return character.IsEnabled && this.PersonalDom.IsAdult(character)
                && !character.IsUnderArrest();
        }

        /// <summary>
        /// When appointedBy is null the emotion gets no responsible party. Otherwise the appointer
        /// carries full weight 1.
        /// </summary>
        public void SetLegalHead(Character character, House house, Character appointedBy)
        {
            this.PoliticsDom.House.ChangeHouse(character, house, null);

            var update = this.Game.Events.OpenUpdate("Core.HeadManagement.SetLegalHeadUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            update.SetLocation(house.HomeSystem);
            update.AddRelatedCharacter(character, "Character");

            this.EmotionDom.AddEmotion(new HeadRankChangedEmotion(this.Game, update, character,
                responsiblePartyList: appointedBy == null ? null : new List<ResponsibleParty> { new ResponsibleParty(appointedBy, 1f) },
                fromHouseType: null, toHouseType: house.GetHouseType()));

            // Must be read before the edge change, which replaces the house's legal head. A house
            // that had no legal head until now, for example, is named through PoliticsDom.SetName
            // once the new head is set.
            var oldHead = house.LegalHead;
            this.CoreDom.EdgeChanges.SetLegalHead(character);
            if (oldHead == null)
                this.PoliticsDom.SetName(house);
            
            this.Game.Events.CloseUpdate(update);
        }
    }
}
