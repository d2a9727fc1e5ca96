/*
 * Runs the unrest mechanic between ruling houses. Awake registers UnrestRebellionFactor with
 * SystemRebellionDom, so a system's unrest value counts toward its rebellion risk, and adds the
 * assignment factories for creating and quelling unrest. CanCreateUnrest and CanSuppressUnrest
 * hold the eligibility rules. CreateUnrest rolls whether the culprit stays hidden, using a
 * probability built from the sending ambassador's skills against the target house's security. On
 * success it records a secret and calls Unrest, which raises the unrest value through
 * SystemUnrestComponent; on failure it triggers a crime and emotions instead. GetSuggestions warns
 * the player when their home system's rebellion probability is high.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DiplomacySys;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Simulation.Traits;
using Telmetra.StarDynasties.Engine.Suggestions;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Roles;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Unrest {
    [After(typeof(TraitDom))]
    class UnrestDom : Domain, ISuggestionGenerator {
        /// <summary>
        /// These domain references are resolved once in Awake, so the methods that use them must
        /// not run before Awake.
        /// </summary>
        private Telmetra.StarDynasties.Engine.SecuritySys.SecurityDom SecurityDom;
        private EmotionDom EmotionDom;
        private MoralityDom MoralityDom;
        private SystemRebellionDom SystemRebellionDom;
        private Engine.OpinionSys.OpinionDom OpinionDom;
        private SocialStatusDom SocialStatusDom;

        /// <summary>
        /// Builds the crime moral acts triggered when an unrest attempt is caught, from the
        /// creating house head against the targeted ruler.
        /// </summary>
        public SimpleMoralActFactory CreatedUnrestCrime { get; private set; }

        public override void Awake() {
            this.SecurityDom = Game.Domains.Get<Telmetra.StarDynasties.Engine.SecuritySys.SecurityDom>();
            this.EmotionDom = Game.Domains.Get<EmotionDom>();
            this.MoralityDom = Game.Domains.Get<MoralityDom>();
            this.SystemRebellionDom = Game.Domains.Get<SystemRebellionDom>();
            this.OpinionDom = Game.Domains.Get<Engine.OpinionSys.OpinionDom>();
            this.SocialStatusDom = Game.Domains.Get<SocialStatusDom>();

            CreatedUnrestCrime = new SimpleMoralActFactory(
                Game,
                "Unrest.CreatedUnrestCrime",
                MoralActType.Crime,
                new MoralRuleFactory(Game, "Unrest.DoNotCreateUnrestMoralRule", MoralityWeights.Rank.Low_Neg),
                new KinshipMoralRuleFactory(Game, MoralityWeights.Rank.Low_Neg)
                );

            // This registration is what makes SystemUnrestComponent.Unrest appear as a rebellion
            // risk factor.
            Game.Domains.Get<SystemRebellionDom>().Add(new UnrestRebellionFactor());
            this.Game.Domains.Get<AssignmentDom>().RegisterFactory(new CreateUnrestAssignmentFactory(this.Game));
            this.Game.Domains.Get<AssignmentDom>().RegisterFactory(new QuellUnrestAssignmentFactory(this.Game));
        }

        /// <summary>
        /// An iterator, so nothing is evaluated until the result is enumerated. It yields at most
        /// one suggestion, when the player's home system has a rebellion probability of 0.05 or
        /// more.
        /// </summary>
        public IEnumerable<IPlayerSuggestion> GetSuggestions() {
            Character player = Game.PlayerCharacter;
            if (player != null) {
                var playerSystem = player.GetHomeSystem();
                if(playerSystem != null && SystemRebellionDom.GetProb(playerSystem) >= 0.05f) { 
                    yield return new SimplePlayerSuggestion(Game,
                        "icon_revoltnoble", SuggestionGenerator.IconWarning,
                        LazyText.Get("The nobles on your capital system are looking likely to revolt.  Perhaps you should crack down on this unrest."),
                        new SuggestedInfo<SystemRebellionPanel>(playerSystem)
                    );
                }
            }
        }

        /// <summary>
        /// Passes a null reason so no text is built; InvalidShow and InvalidHide both map to false.
        /// </summary>
        public bool CanCreateUnrest(Character actor, StarSystem starSystem) {
            return CanCreateUnrest(actor, starSystem, null) == VisibleValidity.Valid;
        }
        /// <summary>
        /// Returns InvalidHide when the actor is missing, not current or not a ruler, when the
        /// system has no ruling house, or when the actor already rules the system. Returns
        /// InvalidShow when the actor's house has no ambassador at the ruling house, and appends
        /// the reason only if the caller supplied a text.
        /// </summary>
        public VisibleValidity CanCreateUnrest(Character actor, StarSystem starSystem, LazyText invalidReason) {
            if (actor == null || starSystem == null || !actor.IsCurrent() || !actor.IsRuler() || starSystem.RulingHouse == null || 
                starSystem.GetCurrentRuler() == actor
                ) {
                return VisibleValidity.InvalidHide;
            }
            if (actor.House.Get<HouseDiplomacy>().GetAmbassadorSentTo(starSystem.RulingHouse) == null) {
                if (invalidReason != null) {
                    invalidReason.Append(actor, " cannot create unrest in ", starSystem, " because they do not have an ambassador on that system");
                }
                return VisibleValidity.InvalidShow;
            }
            return VisibleValidity.Valid;
        }

        /// <summary>
        /// The actor must be the system's current ruler, and the system's rebellion probability
        /// must be above 0; a failed check is shown, and the reason is appended only when a text is
        /// given.
        /// </summary>
        public VisibleValidity CanSuppressUnrest(Character actor, StarSystem starSystem, LazyText invalidReason) {
            if (actor == null || starSystem == null || !actor.IsCurrent() || !actor.IsRuler()) {
                return VisibleValidity.InvalidHide;
            }
            if (starSystem.GetCurrentRuler() != actor) {
                if (invalidReason != null) {
                    invalidReason.Append(actor, " can suppress unrest only on their home system");
                }
                return VisibleValidity.InvalidShow;
            }
            if(SystemRebellionDom.GetProb(starSystem) <= 0) {
                if(invalidReason != null) {
                    invalidReason.Append("There is no unrest on ", starSystem);
                }
                return VisibleValidity.InvalidShow;
            }
            return VisibleValidity.Valid;
        }

        /// <summary>
        /// Returns null as soon as any link in the chain from house head to ambassador is missing.
        /// </summary>
        public Character GetAmbassadorToCreateUnrestOn(Character creatingHead, StarSystem starSystem) {
            if(starSystem != null && creatingHead != null && starSystem.RulingHouse != null) {
                var house = creatingHead.House;
                if(house != null) {
                    var diplomacy = house.Get<HouseDiplomacy>();
                    if(diplomacy != null) {
                        return diplomacy.GetAmbassadorSentTo(starSystem.RulingHouse);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Walks the chain from house head to ambassador and on to the ambassador's roles. It
        /// returns 1 whenever any link is missing. CreateUnrest only calls it after CanCreateUnrest
        /// has confirmed an ambassador exists.
        /// </summary>
        public float GetCreateUnrestCulpritUndiscoveredProb(StarSystem starSystem, Character creatingHead) {
            if (starSystem != null && creatingHead != null && starSystem.RulingHouse != null) {
                var house = creatingHead.House;
                if (house != null) {
                    var diplomacy = house.Get<HouseDiplomacy>();
                    if (diplomacy != null) {
                        var ambassador = diplomacy.GetAmbassadorSentTo(starSystem.RulingHouse);
                        if (ambassador != null) {
                            var roles = ambassador.Get<CharacterRoles>();
                            if (roles != null) {
                                return this.GetCreateUnrestCulpritUndiscoveredProb(
                                    roles.GetSkillLevel(HouseRole.Diplomacy),
                                    roles.GetSkillLevel(HouseRole.Security),
                                    SecurityDom.GetSecurityLevelRevised(starSystem.RulingHouse)
                                );
                            }
                        }
                    }
                }
            }
            return 1f;
        }

        /// <summary>
        /// Does nothing when CanCreateUnrest fails. That check also guarantees the ambassador
        /// looked up below is not null.
        /// </summary>
        public void CreateUnrest(StarSystem starSystem, Character creatingHead) {
            if (CanCreateUnrest(creatingHead, starSystem)) {
                var ambassador = creatingHead.House.Get<HouseDiplomacy>().GetAmbassadorSentTo(starSystem.RulingHouse);
                var ruler = starSystem.GetCurrentRuler();
                float prob = GetCreateUnrestCulpritUndiscoveredProb(starSystem, creatingHead);
                // A draw below the probability keeps the culprit hidden. For example, with prob
                // 0.6 a draw of 0.4 succeeds and a draw of 0.7 gets the attempt caught.
                if (Game.Random.NextFloat() < prob) {
                    var evt = Game.Events.OpenUpdate("Unrest.CreateUnrestHiddenUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
                    evt.SetLocation(starSystem);
                    evt.AddRelatedCharacter(creatingHead, "Character");
                    evt.AddRelatedCharacter(ambassador, "Ambassador");
                    evt.SetParameter("StarSystem", starSystem);
                    // The update is hidden, and the secret tracks it so that revealing the secret
                    // can expose it.
                    evt.IsHidden = true;

                    // The house head's emotion names the ambassador as solely responsible.
                    EmotionDom.AddEventEmotion(evt, "Unrest.CreatedUnrestInSecretEmotion", creatingHead, ResponsibleParty.Solely(ambassador));
                    EmotionDom.AddEventEmotion(evt, "Unrest.CreatedUnrestInSecretEmotion", ambassador);

                    var secret = new CreatedUnrestSecret(Game, creatingHead, starSystem, ambassador);
                    secret.TrackRevealableUpdate(evt);
                    SecurityDom.TriggerSecret(secret);
                    // Applies to the next child update, which Unrest opens while evt is still
                    // open. This call must therefore come immediately before Unrest, and evt is
                    // closed only after it.
                    Game.Events.SetNextChildEdge(StoryAbstraction.Replace);
                    Unrest(starSystem);
                    Game.Events.CloseUpdate(evt);
                } else {
                    // Caught: no unrest is applied, and instead the crime, thwarted emotions for
                    // both plotters and emotions for the ruler are recorded.
                    var evt = Game.Events.OpenUpdate("Unrest.CreateUnrestStoppedUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
                    evt.SetLocation(starSystem);
                    evt.AddRelatedCharacter(ruler, MinimumImportance.Medium, "Ruler");
                    evt.AddRelatedCharacter(creatingHead, MinimumImportance.Medium, "Sender");
                    evt.AddRelatedCharacter(ambassador, MinimumImportance.Low, "Ambassador");
                    evt.SetParameter("StarSystem", starSystem);

                    MoralityDom.TriggerMoralActs(evt, CreatedUnrestCrime.GetMoralActs(creatingHead, ruler), false);
                    EmotionDom.AddEventEmotion(evt, "Unrest.CreatedUnrestThwartedEmotion", creatingHead, ResponsibleParty.Solely(ambassador));
                    EmotionDom.AddEventEmotion(evt, "Unrest.CreatedUnrestThwartedEmotion", ambassador);
                    EmotionDom.AddEventEmotion(evt, "Unrest.CreatedUnrestCaughtEmotion", ruler);
                    // The ruler's attempt emotion splits responsibility equally between the house
                    // head and the ambassador.
                    EmotionDom.AddEventEmotion(evt, "Unrest.CreatedUnrestAttemptEmotion", ruler, ResponsibleParty.Equal(creatingHead, ambassador));

                    Game.Events.CloseUpdate(evt);
                }
            }
        }
        /// <summary>
        /// Does no eligibility check and can be called directly. It expects the system to have a
        /// ruler and a SystemUnrestComponent, since both are used without a null check.
        /// </summary>
        public void Unrest(StarSystem starSystem) {

            var ruler = starSystem.GetCurrentRuler();
            var evt = Game.Events.OpenUpdate("Unrest.UnrestOnSystemUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            evt.SetLocation(starSystem);
            evt.AddRelatedCharacter(ruler, MinimumImportance.High, "Ruler");
            evt.SetParameter("StarSystem", starSystem);

            EmotionDom.AddEventEmotion(evt, "Unrest.UnrestOnSystemEmotion", ruler);
            SocialStatusDom.AddEvent("Unrest.UnrestOnSystemStatusEvent", evt, ruler);
            starSystem.Get<SystemUnrestComponent>().OnCreateUnrest();

            Game.Events.CloseUpdate(evt);
        }
        /// <summary>
        /// Does no check of its own; CanSuppressUnrest holds the rules. Like Unrest, it uses the
        /// ruler and SystemUnrestComponent without null checks.
        /// </summary>
        public void SuppressUnrest(StarSystem starSystem) {
            var ruler = starSystem.GetCurrentRuler();
            var evt = Game.Events.OpenUpdate("Unrest.SuppressUnrestUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            evt.SetLocation(starSystem, "StarSystem");
            evt.AddRelatedCharacter(ruler, MinimumImportance.High, "Ruler");

            EmotionDom.AddEventEmotion(evt, "Unrest.SuppressUnrestEmotion", ruler);
            SocialStatusDom.AddEvent("Unrest.SuppressUnrestStatusEvent", evt, ruler);
            starSystem.Get<SystemUnrestComponent>().OnSuppressUnrest();

            Game.Events.CloseUpdate(evt);
        }

        /// <summary>
        /// Computes prob = (diplomacy + security) / (diplomacy + security + 2 × house security).
        /// For example, skills 3 and 2 against security 5 give 5 / 15 ≈ 0.33. Zero total skill
        /// returns 0, which also avoids 0/0 when house security is 0. Positive skill against
        /// security 0 gives 1.
        /// </summary>
        private float GetCreateUnrestCulpritUndiscoveredProb(float ambassadorDiplomacy, float ambassadorSecurity, float houseSecurityLevel) {
            float chance = ambassadorDiplomacy + ambassadorSecurity;
            if (chance == 0) {
                return 0;
            }
            float prob = chance / (chance + houseSecurityLevel * 2);
            return prob;
        }
    }
}
