/*
 * Makes a master fine a subject who rules. Two sizes of fine are available, each tied to its own
 * crime. Both Do and DoLarge go through Levy, which repeats the check and records an event update.
 * That update holds the subject's emotion, the triggered moral acts and both characters. Levy then
 * charges the subject the fine and applies the mirrored counter-cost to the master. The
 * single-argument Do finds the master by traversal, and only a house head can be fined that way.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Punishment.Morality;
using Telmetra.StarDynasties.Engine.Text;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Morality;

namespace Telmetra.StarDynasties.Engine.Simulation.Punishment.Scripts
{
    internal class LevyFine
    {
        private readonly Game Game;
        private readonly EmotionDom EmotionDom;
        private readonly MoralityDom MoralityDom;
        private readonly CoreDom CoreDom;
        /// <summary>
        /// Fine and LargeFine are charged to the subject. Each counter-cost holds the same value
        /// with the opposite sign and is charged to the master in the same step.
        /// </summary>
        public static readonly Cost Fine = new Cost(0, 20f);
        private static readonly Cost CounterFine = new Cost(0, -20f);
        public static readonly Cost LargeFine = new Cost(0, 50f);
        private static readonly Cost LargeCounterFine = new Cost(0, -50f);
        private readonly EconomyDom EconomyDom;

        /// <summary>
        /// Regular fines use their own factory. The large fine uses a simple crime with fixed
        /// scores: -2 for the general rule and -1 for kin.
        /// </summary>
        public LevyFineCrimeMoralActFactory LevyFineCrime { get; private set; }
        public MoralActFactory LevyLargeFineCrime { get; private set; }

        public LevyFine(Game game)
        {
            this.Game = game;
            this.EmotionDom = this.Game.Domains.Get<EmotionDom>();
            MoralityDom = this.Game.Domains.Get<MoralityDom>();
            CoreDom = this.Game.Domains.Get<CoreDom>();
            EconomyDom = this.Game.Domains.Get<EconomyDom>();
            LevyFineCrime = new LevyFineCrimeMoralActFactory(Game);
            LevyLargeFineCrime = new SimpleMoralActFactory(Game, "Punishment.LevyLargeFineCrime", MoralActType.Crime,
                new MoralRuleFactory(Game, "Punishment.LevyLargeFineMoralRule", -2),
                new KinshipMoralRuleFactory(Game, -1));
        }

        /// <summary>
        /// Only the head of a house can be fined this way, and the master is found by traversal.
        /// Anyone else, or a null subject, returns false.
        /// </summary>
        public bool CanBeFinedByMaster(Character currentSubject)
        {
            if (currentSubject != null)
            {
                House house = currentSubject.House;
                if (house != null && house.GetCurrentHead() == currentSubject)
                {
                    Character actor = CoreDom.Traversal.GetMaster(currentSubject);
                    return CanLevyFine(actor, currentSubject);
                }
            }
            return false;
        }
        public bool CanLevyFine(Character currentMaster, Character currentSubject)
        {
            return CanLevyFine(currentMaster, currentSubject, null) == VisibleValidity.Valid;
        }
        /// <summary>
        /// Every failure hides the action. The subject must be a ruler, and currentMaster must be
        /// their master by CoreDom traversal.
        /// </summary>
        public VisibleValidity CanLevyFine(Character currentMaster, Character currentSubject, LazyText invalidReason)
        {
            if (currentMaster == null || currentSubject == null)
            {
                return VisibleValidity.InvalidHide;
            }
            if (!currentSubject.IsRuler())
            {
                return VisibleValidity.InvalidHide;
            }
            if (!CoreDom.Traversal.IsMaster(currentMaster, currentSubject))
            {
                return VisibleValidity.InvalidHide;
            }
            return VisibleValidity.Valid;
        }

        /// <summary>
        /// Does nothing unless the subject heads their house. It then uses the traversal master as
        /// the actor, the same way the check does.
        /// </summary>
        public void Do(Character currentSubject)
        {
            if (currentSubject != null)
            {
                House house = currentSubject.House;
                if (house != null && house.GetCurrentHead() == currentSubject)
                {
                    Character actor = CoreDom.Traversal.GetMaster(currentSubject);
                    Do(actor, currentSubject);
                }
            }
        }
        public void Do(Character currentMaster, Character currentSubject)
        {
            Levy(currentMaster, currentSubject, Fine, CounterFine, LevyFineCrime);
        }

        /// <summary>
        /// The large fine follows the same rules as the fine, for a larger sum and a heavier crime.
        /// </summary>
        public void DoLarge(Character currentMaster, Character currentSubject)
        {
            Levy(currentMaster, currentSubject, LargeFine, LargeCounterFine, LevyLargeFineCrime);
        }

        /// <summary>
        /// Shared by both fine sizes. Nothing happens unless CanLevyFine passes, and the tutorial
        /// is shown when either side is the player.
        /// </summary>
        private void Levy(Character currentMaster, Character currentSubject, Cost fine, Cost counterFine, MoralActFactory crime)
        {
            if (CanLevyFine(currentMaster, currentSubject))
            {
                if (currentMaster.IsPlayerCharacter() || currentSubject.IsPlayerCharacter())
                {
                    Game.Domains.Get<TutorialDom>().EnsureShown<PunishmentTutorial>();
                }
                EventUpdate update = Game.Events.OpenUpdate("Punishment.LeviedFineUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
                update.SetLocation(currentSubject.Location);
                // The emotion's intensity is 1 when the subject can afford the fine and 2 when
                // they cannot. Because it is checked before payment, it reflects the subject's
                // means before the deduction.
                EmotionDom.AddEventEmotion(
                    update,
                    "Punishment.LeviedFineEmotion",
                    currentSubject,
                    ResponsibleParty.Solely(currentMaster),
                    fine.CanPay(currentSubject) ? 1 : 2
                );

                IEnumerable<MoralActOutcome> outcomes = MoralityDom.TriggerMoralActs(update, crime.GetMoralActs(currentMaster, currentSubject, null));
                outcomes.Any(o => o.Strength != 0);

                // Both sides are added at Highest importance, whatever the moral outcomes were.
                update.AddRelatedCharacter(currentMaster, MinimumImportance.Highest, "Master");
                update.AddRelatedCharacter(currentSubject, MinimumImportance.Highest, "Subject");

                // Payment happens after the emotion and moral acts are recorded, and before the
                // update closes.
                fine.Pay(currentSubject);
                counterFine.Pay(currentMaster);
                Game.Events.CloseUpdate(update);
            }
        }
    }
}
