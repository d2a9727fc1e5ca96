/*
 * Applies child-permission decisions as event updates. Each method opens an update, attaches the
 * location and characters, changes the permission through ChildrenDom and closes the update. Moral
 * acts and emotions recorded in between therefore belong to that update. Both resolve updates are
 * hidden, and granting a member's permit also triggers favoritism moral acts and emotions for the
 * couple.
 */
using Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.MoralActs;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Evaluator;

namespace Telmetra.StarDynasties.Engine.ChildrenSys {
    class PermitEventLogic
    {
        Game Game;
        ChildrenDom Children;
        MoralityDom Morality;
        EmotionDom Emotion;
        PersonalDom Personal;

        public ChildPermissionFavoritismShaltNot ChildPermissionFavoritismShaltNot { get; private set; }

        public PermitEventLogic(Game game, ChildrenDom children) 
            : base()
        {
            Game = game;
            Children = children;
            Morality = game.Domains.Get<MoralityDom>();
            Emotion = game.Domains.Get<EmotionDom>();
            Personal = game.Domains.Get<PersonalDom>();
            ChildPermissionFavoritismShaltNot = new ChildPermissionFavoritismShaltNot(Game);
        }

        public void ResolveToHaveMoreChildren(Character currentHead) {
            var partialUpdate = Game.Events.OpenUpdate("ChildrenSys.ResolveToHaveMoreChildrenUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            partialUpdate.SetLocation(currentHead.Location);
            partialUpdate.AddRelatedCharacter(currentHead, "Character");
            partialUpdate.IsHidden = true;
            Children.GiveHeadPermissionForAdditionalChild(currentHead);
            Game.Events.CloseUpdate(partialUpdate);
        }

        public void ResolveToStopHavingChildren(Character currentHead) {
            var partialUpdate = Game.Events.OpenUpdate("ChildrenSys.ResolveToStopHavingChildrenUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            partialUpdate.SetLocation(currentHead.Location);
            partialUpdate.AddRelatedCharacter(currentHead, "Character");
            partialUpdate.IsHidden = true;
            Game.Domains.Get<ChildrenDom>().RemoveHeadPermissionForAdditionalChild(currentHead);
            Game.Events.CloseUpdate(partialUpdate);
        }

        /// <summary>
        /// Grants an additional-child permission to a member, with the current head as the source
        /// of the moral acts and the party responsible for the couple's emotions.
        /// </summary>
        public void HeadGrantsNextChildPermit(Character member) {
            Character currentHead = member.GetCurrentHead();
            Character spouse = Personal.GetSpouse(member);
            House nonWifeHouse = member.House;

            var partialUpdate = Game.Events.OpenUpdate("ChildrenSys.PermitNextChildUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            partialUpdate.SetLocation(member.Location);
            // The head's presence matters only in the player's view, while member and spouse are
            // marked as of highest importance.
            partialUpdate.AddRelatedCharacter(currentHead, MinimumImportance.PlayerOnly);
            partialUpdate.AddRelatedCharacter(member, MinimumImportance.Highest, "Character");
            partialUpdate.AddRelatedCharacter(spouse, MinimumImportance.Highest);
            // Moral acts are triggered from the head and member before the permission itself
            // changes.
            Morality.TriggerMoralActs(partialUpdate, ChildPermissionFavoritismShaltNot.GetMoralActs(currentHead, member));
            Children.GiveHeadPermissionForAdditionalChild(member);
            // Both spouses receive the same emotion key, each with the head as the sole
            // responsible party.
            Emotion.AddEventEmotion(partialUpdate, "ChildrenSys.PermittedNextChildEmotion", member, ResponsibleParty.Solely(currentHead));
            Emotion.AddEventEmotion(partialUpdate, "ChildrenSys.PermittedNextChildEmotion", spouse, ResponsibleParty.Solely(currentHead));
            Game.Events.CloseUpdate(partialUpdate);
        }

    }

}
