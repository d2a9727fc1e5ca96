/*
 * Represents one round of work that raises a star system's infrastructure level by one. Instances
 * come from a pool through Get, which also initializes them, so the constructor stays private.
 * Cost and validity add the next level's upgrade price and the economy domain's investment check
 * on top of the base assignment. Completion applies the new level, records it in an event update
 * and gives the system's rulers an emotion that holds the owning house's head responsible. The
 * nested utility scores this work for AI houses.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys
{
    internal class MaintainColonyAssignment : AssignmentOnSystem
    {
        public static MaintainColonyAssignment Get(Game game, MaintainColonyAssignmentFactory factory, House house, StarSystem targetSystem)
        {
            var assignment = DisposablePooledObject.Get(() => new MaintainColonyAssignment());
            
            // Whether the pool hands back a reused instance or a new one, it is reinitialized here
            // before it is returned.
            assignment.InitializeAssignmentOnSystem(game, "Economy.MaintainColonyAssignment", factory, house, targetSystem);

            return assignment;
        }

        private MaintainColonyAssignment() { }

        public override Cost GetCost()
        {
            // Adds the price of the next infrastructure level as the second Cost component. For
            // example, a system at level 3 adds CostToUpgradeToLevel[4] to the base cost.
            return base.GetCost() + new Cost(0, StarEconomy.CostToUpgradeToLevel[TargetSystem.Get<StarEconomy>().InfrastructureLevel + 1]);
        }

        public override VisibleValidity IsValid(LazyText invalidReason)
        {
            // The base checks run first and any result other than Valid is returned as is, so the
            // economy check only runs, and only adds its reason, for assignments that are
            // otherwise valid.
            var result = base.IsValid(invalidReason);
            if (result != VisibleValidity.Valid)
                return result;

            return Game.Domains.Get<EconomyDom>().CanEconomyBeInvestedIn(House.GetCurrentHead(), TargetSystem, invalidReason);
        }

        public override string[] GetPlayerActionHierarchy()
        {
            return new[] { "Economy", "Improve Infrastructure" };
        }

        public override string GetPlayerActionCategory(Entity context)
        {
            var targetSystem = context as StarSystem;
            // Targets other than the player's home system are grouped under Subject; the home
            // system and contexts that are not systems fall back to the base category.
            if (targetSystem != null && !targetSystem.IsPlayerHomeSystem()) return "Subject";
            return base.GetPlayerActionCategory(context);
        }

        protected override IAssignmentUtility GetUtility()
        {
            return new MaintainColonyUtility(this);
        }

        public override void AppendEffectDescription(LazyText text, TextContext context, float atEffectiveness)
        {
            text.Append("<av>1</av> to ", TargetSystem, "'s Infrastructure Level");
        }

        public override void AppendEffectDescription(LazyText text, TextContext context)
        {
            text.Append("<av>1</av> to ", TargetSystem, "'s Infrastructure Level");
        }

        protected override void CompleteSpecific()
        {
            base.CompleteSpecific();

            var economy = TargetSystem.Get<StarEconomy>();
            // A system without a StarEconomy completes silently: no update is opened and no level
            // is added.
            if (economy != null)
            {
                var emotionDom = Game.Domains.Get<EmotionDom>();
                Character allyCharacter = House.GetCurrentHead();

                // The level change and the emotion are both applied between OpenUpdate and
                // CloseUpdate, and the update is closed only after both.
                var update = Game.Events.OpenUpdate("Economy.MaintainColonyUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
                update.SetLocation(TargetSystem, "StarSystem");
                update.AddRelatedCharacter(allyCharacter, MinimumImportance.Highest, "Character");
                update.AddRelatedCharacter(TargetSystem.GetCurrentRuler(), MinimumImportance.Highest);
                update.AddRelatedCharacter(Assignee, MinimumImportance.Highest, "Assignee");

                economy.AddInfrastructureLevel(1);
                // Every ruler of the system receives the emotion, with the owning house's head as
                // the only responsible party at weight 1.
                emotionDom.AddEventEmotion(update, "EconomySys.InvestedInEconomyEmotion", TargetSystem.RulerList, new List<ResponsibleParty> { new ResponsibleParty(allyCharacter, 1f) });

                Game.Events.CloseUpdate(update);
            }
        }

        private class MaintainColonyUtility : AssignmentUtility<MaintainColonyAssignment>
        {
            public MaintainColonyUtility(MaintainColonyAssignment assignment) : base(assignment)
            {
            }

            protected override float GetUtilityAtMaxEffectiveness()
            {
                float utility = 0f;
                float systemSignificance;
                // Significance weights the score: 1 for the house's home system, 0.25 for another
                // system of its faction, and 0.125 otherwise.
                if (Assignment.House.HomeSystem == Assignment.TargetSystem) systemSignificance = 1f;
                else if (Assignment.House.GetFaction() == Assignment.TargetSystem.Faction) systemSignificance = 0.25f;
                else systemSignificance = 0.125f;

                var targetEconomy = Assignment.TargetSystem.Get<StarEconomy>();
                // Without a StarEconomy the utility stays 0. For example, an investment cost of 80
                // gives 0.4 + 0.6 × 0.5 = 0.7, which becomes 0.175 for a same-faction system; a
                // cost below 40 pushes the factor above 1.
                if (targetEconomy != null)
                {
                    // 1 to 0.4 based on cost of investment
                    utility = (0.4f + 0.6f * (40f / targetEconomy.GetCostOfInvestment())) * systemSignificance;
                }

                return utility;
            }
        }
    }
}
