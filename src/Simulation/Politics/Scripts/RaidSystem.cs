/*
 * Runs a raid by a house's head against a star system's ruler. Do opens a header update, then
 * DoRaidCombat fills a combat context with raid-specific update names and favour and crime
 * factories and hands it to CombatDom. On an attacker win the victim system loses infrastructure
 * and loot, which goes to the raider. Emotions and status events follow; a loss only records a
 * failure update. SurpriseLost is given to combat as a callback that records the victim's emotion
 * and triggers raid crime moral acts.
 */
using Telmetra.StarDynasties.Engine.Simulation.Combat;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Scripts
{
    class RaidSystem
    {
        private readonly Game Game;
        private readonly EmotionDom EmotionDom;
        private readonly CombatDom CombatDom;
        /// <summary>
        /// The only public factory; the four below are private and used only through the combat
        /// context.
        /// </summary>
        public readonly MoralActFactory RaidCrime;
        private readonly Engine.OpinionSys.OpinionDom OpinionDom;
        private readonly SocialStatusDom SocialStatusDom;
        private readonly MoralActFactory AssistRaidFavour;
        private readonly MoralActFactory AssistRaidDefenseFavour;
        private readonly MoralActFactory RefuseAssistRaidCrime;
        private readonly MoralActFactory RefuseAssistRaidDefenseCrime;

        public RaidSystem(Game game)
        {
            Game = game;
            EmotionDom = Game.Domains.Get<EmotionDom>();
            CombatDom = Game.Domains.Get<CombatDom>();
            OpinionDom = Game.Domains.Get<Engine.OpinionSys.OpinionDom>(); ;
            SocialStatusDom = Game.Domains.Get<SocialStatusDom>();

            // The rule value comes from the lambda's second argument: -3 when it is a leader and
            // an archon, -2 when it is a leader but not an archon, and -1 otherwise. A kinship
            // rule built with -2 is added alongside it.
            RaidCrime = new SimpleMoralActFactory(Game, "Politics.RaidCrime", MoralActType.Crime,
                new MoralRuleFactory(Game, "Politics.RaidCrimeMoralRule", (a, t, d) =>
                    t.IsLeader() ? (t.IsArchon() ? -3 : -2) : -1),
                new KinshipMoralRuleFactory(Game, -2));

            // Helping an attack gets no kinship rule, while helping a defence carries one built
            // with -1.
            AssistRaidFavour = new SimpleMoralActFactory(Game, "Politics.Raid.AssistRaidFavour", MoralActType.Favour,
                new MoralRuleFactory(Game, "Politics.Raid.AssistRaidFavourMoralRule", 1));

            AssistRaidDefenseFavour = new SimpleMoralActFactory(Game, "Politics.Raid.AssistRaidDefenseFavour", MoralActType.Favour,
                new MoralRuleFactory(Game, "Politics.Raid.AssistRaidDefenseFavourMoralRule", 1),
                new KinshipMoralRuleFactory(Game, -1));

            // Both refusal crimes are built with a flat -1, and only the defence refusal adds a
            // kinship rule.
            RefuseAssistRaidCrime = new SimpleMoralActFactory(Game, "Politics.Raid.RefuseAssistRaidCrime", MoralActType.Crime, -1);

            RefuseAssistRaidDefenseCrime = new SimpleMoralActFactory(Game, "Politics.Raid.RefuseAssistRaidDefenseCrime", MoralActType.Crime, -1,
                 new KinshipMoralRuleFactory(Game, -1));
        }

        public void Do(House raidingHouse, StarSystem targetSystem)
        {
            // This header stays open around the combat and outcome updates.
            // CopyPresentationFromLastChild at the end relies on the outcome update being the last
            // one closed inside it.
            var update = Game.Events.OpenUpdate("Politics.RaidHeaderUpdate", ContextWhileOpen.DoesntProvideContext, StoryAbstraction.TightDependent);

            update.SetLocation(targetSystem, "StarSystem");

            var raidingCurrentRuler = raidingHouse.GetCurrentHead();
            var victimSystem = targetSystem;
            var victimCurrentRuler = victimSystem.GetCurrentRuler();
            var victimEconomy = victimSystem.Get<StarEconomy>();


            // Combat may call SurpriseLost through the context, so a surprise update can appear
            // before the outcome update.
            var combatResult = DoRaidCombat(raidingCurrentRuler, victimCurrentRuler, targetSystem);

            if (combatResult.WasAttackerWinner)
            {
                var raidSucessful = Game.Events.OpenUpdate("Politics.RaidSuccessfulUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);

                raidSucessful.SetLocation(victimSystem, "StarSystem");
                raidSucessful.AddRelatedCharacter(raidingCurrentRuler, MinimumImportance.High, "Character");
                raidSucessful.AddRelatedCharacter(victimCurrentRuler, MinimumImportance.High, "Victim");

                // GetLootWealthGain is read before SetLootLevel(0) clears the loot, so the raider
                // gains the loot present at the time of the raid.
                victimEconomy.AddInfrastructureLevel(-1);
                raidingCurrentRuler.Get<CharacterEconomy>().AddWealth(victimEconomy.GetLootWealthGain());
                victimEconomy.SetLootLevel(0);

                // The raider's emotion shares responsibility with the attacker allies from the
                // combat result, while the victim's emotion blames only the raider.
                EmotionDom.AddEventEmotion(raidSucessful, "Politics.RaidSuccessfulEmotion", raidingCurrentRuler, ResponsibleParty.Equal(combatResult.AttackerAllies, 0.5f));
                EmotionDom.AddEventEmotion(raidSucessful, "Politics.WasRaidedEmotion", victimCurrentRuler, ResponsibleParty.Solely(raidingCurrentRuler));

                SocialStatusDom.AddEvent("Politics.Raid.SuccesfulRaiderStatusEvent", raidSucessful, raidingCurrentRuler);
                SocialStatusDom.AddEvent("Politics.Raid.RaidedFromStatusEvent", raidSucessful, victimCurrentRuler);

                Game.Events.CloseUpdate(raidSucessful);
            }
            else
            {
                // A failed raid records only this update, with no economy, emotion or status
                // changes.
                var raidUnsucessful = Game.Events.OpenUpdate("Politics.RaidUnsuccessfulUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);

                raidUnsucessful.SetLocation(victimSystem, "StarSystem");
                raidUnsucessful.AddRelatedCharacter(raidingCurrentRuler, MinimumImportance.High, "Character");
                raidUnsucessful.AddRelatedCharacter(victimCurrentRuler, MinimumImportance.High, "Victim");

                Game.Events.CloseUpdate(raidUnsucessful);
            }

            // Runs before the header closes, because the header has to be open to take the outcome
            // update's presentation.
            Game.Events.CopyPresentationFromLastChild();

            Game.Events.CloseUpdate(update);
        }


        /// <summary>
        /// Used only as the combat context's SurpriseLost callback. It makes the raider the
        /// responsible party for the victim's emotion and triggers raid crime moral acts from the
        /// raider toward the victim.
        /// </summary>
        private void SurpriseLost(House raidingHouse, StarSystem targetSystem)
        {
            var raidingCurrentRuler = raidingHouse.GetCurrentHead();
            var victimSystem = targetSystem;
            var victimCurrentRuler = victimSystem.GetCurrentRuler();

            var update = Game.Events.OpenUpdate("Politics.RaidUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);

            update.SetLocation(targetSystem, null);
            update.AddRelatedCharacter(raidingCurrentRuler, MinimumImportance.High, "Character");
            update.AddRelatedCharacter(victimCurrentRuler, MinimumImportance.High, "Victim");

            EmotionDom.AddEventEmotion(update, "Politics.BeingRaidedEmotion", victimCurrentRuler, ResponsibleParty.Solely(raidingCurrentRuler));

            RaidCrime.TriggerMoralActs(update, raidingCurrentRuler, victimCurrentRuler);

            Game.Events.CloseUpdate(update);
        }

        /// <summary>
        /// The settings below give the defender no free support request, allow at most one support
        /// request and disallow calls to arms.
        /// </summary>
        CombatResult DoRaidCombat(Character raidingCurrentRuler, Character victimCurrentRuler, StarSystem targetSystem)
        {
            var context = new CombatContext(Game);

            context.AttackingHouse = raidingCurrentRuler.House;
            context.DefendingHouse = victimCurrentRuler.House;
            context.StarSystem = victimCurrentRuler.House.HomeSystem;
            context.HasDefenderFreeSupportRequest = false;
            context.MaxSupportRequests = 1;
            context.CanMakeCallToArms = false;

            // These names are the updates combat opens when it asks for, accepts or refuses
            // support on either side of the raid.
            context.AskForAttackSupportUpdateName = "Politics.Raid.SupportAttackDecisionUpdate";
            context.AskForDefenseSupportUpdateName = "Politics.Raid.SupportDefenseDecisionUpdate";
            context.AttackSupportAcceptedUpdateName = "Politics.Raid.AcceptedAttackSupportUpdate";
            context.DefenseSupportAcceptedUpdateName = "Politics.Raid.AcceptedDefenseSupportUpdate";
            context.AttackSupportRefusedUpdateName = "Politics.Raid.RefusedAttackSupportUpdate";
            context.DefenseSupportRefusedUpdateName = "Politics.Raid.RefusedDefenseSupportUpdate";

            // Nice factories reward help given to each side, and nasty ones punish refusing it.
            context.AssistInAttackNice = AssistRaidFavour;
            context.AssistInDefenseNice = AssistRaidDefenseFavour;
            context.AssistInAttackNasty = RefuseAssistRaidCrime;
            context.AssistInDefenseNasty = RefuseAssistRaidDefenseCrime;

            // The combat itself never transfers the system; Do applies the raid's outcome after
            // combat returns.
            context.DoesVictorTakeSystem = false;

            // The lambda captures the raiding ruler, so it uses their house at the time combat
            // calls it, and the raided system passed to Do.
            context.SurpriseLost = () => SurpriseLost(raidingCurrentRuler.House, targetSystem);

            return CombatDom.DoCombat(context);
        }
    }
}
