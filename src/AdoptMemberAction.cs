/*
 * Adds an adult character to the ruler's house as a new member and records it as a story update.
 * GetValidityExt hides the action unless the actor is the current ruler. GetMoralActs flags the
 * adoption only when the house is already at or above its fair population limit. Do creates the
 * character first, then opens an update, attaches the location, characters and emotion, and closes
 * it.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine
{
    class AdoptMemberAction : CharacterAction
    {
        public AdoptMemberAction(
            Game game,
            Character actor)
            : base(game, actor)
        {
        }

        public override string Name => "HouseMembership.AdoptMemberAction";

        public override Cost Cost => Cost.AP_Small;

        public override string[] GetHierarchy()
        {
            return new[]
            {
                "House Management"
            };
        }

        /// <summary>
        /// The action is hidden rather than shown as disabled, so non-rulers and past characters
        /// never see it in the menu.
        /// </summary>
        public override VisibleValidity GetValidityExt(LazyText invalidReason)
        {
            // Checked first so the later member calls on Actor cannot run on null.
            if (Actor == null) return VisibleValidity.InvalidHide;
            if (!Actor.IsCurrent() || !Actor.IsRuler()) return VisibleValidity.InvalidHide;
            return VisibleValidity.Valid;
        }

        public override IEnumerable<MoralAct> GetMoralActs()
        {
            var house = Actor.House;
            // The check runs on the count before adoption: with a limit of 10 and 10 living
            // members, adopting makes 11, so the overflow acts apply.
            if (house.LivingMemberList.Count >= house.Get<HouseChildrenComponent>().GetFairPopulationLimit())
            {
                // The acts are judged against the house's current head, who may differ from the
                // actor.
                return this.Game.Domains.Get<ChildrenDom>().AllowedPopOverflowShaltNot.GetMoralActs(
                        house.GetCurrentHead(), null);
            }
            return Enumerable.Empty<MoralAct>();
        }

        public override void Do()
        {
            var house = Actor.House;
            // The new character is placed straight into the actor's house at the adult age.
            var adult = this.Game.Domains.Get<CoreDom>().NodeChanges.CreateCharacter(PersonalDom.AdultAge, 35, null, null, null, house);
            // Everything added between OpenUpdate and CloseUpdate belongs to this one update, so
            // the steps below must stay inside that pair.
            var update = this.Game.Events.OpenUpdate("HouseMembership.AdoptMemberUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            update.SetLocation(house.HomeSystem);
            update.AddRelatedCharacter(Actor, "Actor");
            update.AddRelatedCharacter(adult, MinimumImportance.High, "TargetCharacter");
            // The adopted character's emotion names the actor as the only responsible party.
            this.Game.Domains.Get<EmotionDom>().AddEventEmotion(update, "HouseMembership.AdoptedAsMemberEmotion", adult, ResponsibleParty.Solely(Actor));
            this.Game.Events.CloseUpdate(update);
        }
    }
}
