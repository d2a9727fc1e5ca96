/*
 * Lets a character torture or humiliate another. Both actions share one check, which also requires
 * an adult target. The single-argument Do uses the ruler of the target's location as the actor.
 * Each action opens an event update and adds the target's emotion, which blames the actor. Unless
 * the caller turns morality off, it also triggers the action's crime, then lists both characters
 * and closes the update. Torture also adds a reaction for a cruel or kind actor. After the update
 * closes, torture may make the target ill.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.HealthSys;
using Telmetra.StarDynasties.Engine.SocialRank;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Punishment.Morality;
using Telmetra.StarDynasties.Engine.Simulation.SocialRank.Components;
using Telmetra.StarDynasties.Engine.Simulation.Traits;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.Punishment.Scripts
{
    internal class TortureCharacter
    {
        private Game Game;
        private PersonalDom PersonalDom;
        private TutorialDom TutorialDom;
        private EmotionDom EmotionDom;
        public MoralActFactory TortureCrime { get; private set; }
        public MoralActFactory HumiliateCrime { get; private set; }

        public TortureCharacter(Game game)
        {
            this.Game = game;
            this.PersonalDom = this.Game.Domains.Get<PersonalDom>();
            TutorialDom = this.Game.Domains.Get<TutorialDom>();
            this.EmotionDom = this.Game.Domains.Get<EmotionDom>();
            // Scores fall as the target's rank rises: Highest gives -3, High gives -2, and any
            // other rank gives -1. The same function drives both the general and the kinship rule
            // of TortureCrime.
            Func<Character, Character, Dictionary<string, object>, int> bonusFunc = (Character a, Character t, Dictionary<string, object> d) =>
            {
                switch (t.Get<CharacterSocialRank>().Rank)
                {
                    case Rank.Highest:
                        return -3;
                    case Rank.High:
                        return -2;
                    default:
                        return -1;
                }
            };

            TortureCrime = new SimpleMoralActFactory(Game, "Punishment.TortureCrime", MoralActType.Crime,
                new MoralRuleFactory(Game, "Punishment.TortureCrimeMoralRule", bonusFunc),
                new KinshipMoralRuleFactory(Game, bonusFunc, 1));
            // Humiliation uses fixed scores instead: -1 for the general rule and -1 for kin.
            HumiliateCrime = new SimpleMoralActFactory(Game, "Punishment.HumiliateCrime", MoralActType.Crime,
                new MoralRuleFactory(Game, "Punishment.HumiliateCrimeMoralRule", -1),
                new KinshipMoralRuleFactory(Game, -1));
        }

        internal bool CanBeTorturedByRuler(Character targetCharacter)
        {
            if (targetCharacter?.Location != null)
            {
                Character actor = targetCharacter.Location.GetCurrentRuler();
                return CanTorture(actor, targetCharacter);
            }
            return false;
        }
        internal bool CanTorture(Character actor, Character targetCharacter)
        {
            return CanTorture(actor, targetCharacter, null) == VisibleValidity.Valid;
        }
        /// <summary>
        /// Each failed check hides the action. A ruler may act on anyone present, and others only
        /// on their own house. Unlike execution, the target must also be an adult.
        /// </summary>
        internal VisibleValidity CanTorture(Character actor, Character targetCharacter, LazyText invalidReason)
        {
            if (actor == null || targetCharacter == null || actor == targetCharacter)
            {
                return VisibleValidity.InvalidHide;
            }
            if (!actor.IsCurrent())
            {
                return VisibleValidity.InvalidHide;
            }
            if (!targetCharacter.IsAlive())
            {
                return VisibleValidity.InvalidHide;
            }
            if (actor.Location != targetCharacter.Location)
            {
                return VisibleValidity.InvalidHide;
            }
            if (actor.House != targetCharacter.House && !actor.IsRuler())
            {
                return VisibleValidity.InvalidHide;
            }
            if (!PersonalDom.IsAdult(targetCharacter))
            {
                return VisibleValidity.InvalidHide;
            }
            return VisibleValidity.Valid;
        }

        /// <summary>
        /// Shames the target without hurting them; the rules of torture decide who may do it. A
        /// public humiliation is shown more widely. With useNormalMorality false, no moral acts
        /// are triggered.
        /// </summary>
        public void DoHumiliate(Character actor, Character targetCharacter, bool isPublic, bool useNormalMorality = true)
        {
            if (CanTorture(actor, targetCharacter))
            {
                if (actor.IsPlayerCharacter())
                {
                    TutorialDom.EnsureShown<PunishmentTutorial>();
                }
                EventUpdate update = Game.Events.OpenUpdate("Punishment.HumiliateUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
                update.SetLocation(actor.Location);
                EmotionDom.AddEventEmotion(update, "Punishment.HumiliatedEmotion", targetCharacter, ResponsibleParty.Solely(actor));
                if (useNormalMorality)
                {
                    HumiliateCrime.TriggerMoralActs(update, actor, targetCharacter);
                }
                // A public humiliation lists both characters at Medium and a private one at High;
                // this is how isPublic widens the event.
                update.AddRelatedCharacter(actor, isPublic ? MinimumImportance.Medium : MinimumImportance.High, "Character");
                update.AddRelatedCharacter(targetCharacter, isPublic ? MinimumImportance.Medium : MinimumImportance.High, "TargetCharacter");
                Game.Events.CloseUpdate(update);
            }
        }

        /// <summary>
        /// Does nothing when the target is null or has no location. Otherwise the ruler of that
        /// location acts.
        /// </summary>
        public void Do(Character targetCharacter, bool useNormalMorality = true)
        {
            if (targetCharacter?.Location != null)
            {
                Character actor = targetCharacter.Location.GetCurrentRuler();
                Do(actor, targetCharacter, useNormalMorality);
            }
        }
        /// <summary>
        /// After the checks pass, the target gets a pain emotion that blames only the actor. The
        /// actor may get a trait reaction, and the moral acts run unless useNormalMorality is
        /// false.
        /// </summary>
        public void Do(Character actor, Character targetCharacter, bool useNormalMorality = true)
        {
            if (CanTorture(actor, targetCharacter))
            {
                if (actor.IsPlayerCharacter())
                {
                    TutorialDom.EnsureShown<PunishmentTutorial>();
                }
                EventUpdate update = Game.Events.OpenUpdate("Punishment.TortureUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
                update.SetLocation(actor.Location);
                EmotionDom.AddEventEmotion(
                    update,
                    "Punishment.PainEmotion",
                    targetCharacter,
                    ResponsibleParty.Solely(actor)
                );
                CharacterTraits actorrTraits = actor.Get<CharacterTraits>();
                // Only one reaction is added. Cruel takes precedence, so a Cruel actor who is also
                // Kind only enjoys it.
                if (actorrTraits.Is<Cruel>())
                    EmotionDom.AddEventEmotion(
                        update,
                        "Punishment.EnjoyedTortureEmotion",
                        actor
                    );
                else if (actorrTraits.Is<Kind>())
                    EmotionDom.AddEventEmotion(
                        update,
                        "Punishment.DislikedTortureEmotion",
                        actor
                    );


                // When moral acts are skipped there are no outcomes. The actor is then listed at
                // Highest instead of the Medium or High chosen by outcome strength.
                if (useNormalMorality)
                {
                    IEnumerable<MoralActOutcome> outcomes = TortureCrime.TriggerMoralActs(update, actor, targetCharacter);
                    update.AddRelatedCharacter(actor,
                        (outcomes.Any(o => o.Strength != 0) ? MinimumImportance.Medium : MinimumImportance.High),
                        "Character");
                }
                else
                {
                    update.AddRelatedCharacter(actor, MinimumImportance.Highest, "Character");
                }
                update.AddRelatedCharacter(targetCharacter, MinimumImportance.Medium, "TargetCharacter");
                Game.Events.CloseUpdate(update);
                // A roll below 0.25, such as 0.2, makes the target ill, while 0.3 does not. The
                // illness comes after CloseUpdate, so it is not part of the torture update.
                if (Game.Random.NextFloat() < 0.25f)
                {
                    targetCharacter.Get<CharacterHealth>().BecomeIll();
                }
            }
        }
    }
}
