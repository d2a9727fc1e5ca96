/*
 * Models one proposed marriage between OfferSpouse and ConsiderSpouse as a negotiable item between
 * an actor and a target. Instances come from a pool through Get. Initialize caches the domains,
 * and OnRelease clears them and both spouses for reuse. While a deciding character weighs the
 * deal, AppendAcceptFactors masks the hypothetical marriage into kinship and house data, then adds
 * kinship, political, morality, household, territory and better-match factors, plus this object
 * itself. GetLocalUtilityValue then scores the spouses' own happiness. Accepted performs the
 * marriage, and GetDominantSpouse turns the move consequence into the character used for text and
 * for the marriage call.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Marriage;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Combat;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Relationships;
using Telmetra.StarDynasties.Engine.Text;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.Marriage.Negotiation
{
    internal class HandInMarriageNegotiable : Negotiable
    {
        [PersistableField]
        private Character OfferSpouse;

        [PersistableField]
        private Character ConsiderSpouse;

        private KinshipDom KinshipDom;
        private MarriageDom MarriageDom;
        private WarDom WarDom;
        private CoreDom CoreDom;
        private PoliticsDom PoliticsDom;
        private ChildrenDom ChildrenDom;
        private CombatDom CombatDom;
        private RolesDom RolesDom;
        private VisibilityDom VisibilityDom;
        private RelationshipsDom RelationshipsDom;

        /// <summary>
        /// Scales spouse happiness into negotiation utility: approval 0.25 plus 0.5 for love gives
        /// 0.75 × 32 = 24.
        /// </summary>
        private const float PersonalHappinessUtilityMultiplier = 32f;

        public static HandInMarriageNegotiable Get(Game game, Character actor, Character targetCharacter, NegotiableType negType,
            Character offerSpouse, Character considerSpouse)
        {
            // Pooled instances may be reused, so both spouses are set here before
            // InitializeNegotiable runs.
            HandInMarriageNegotiable negotiable = DisposablePooledObject.Get<HandInMarriageNegotiable>(() => new HandInMarriageNegotiable(), 128);
            negotiable.OfferSpouse = offerSpouse;
            negotiable.ConsiderSpouse = considerSpouse;
            negotiable.InitializeNegotiable(game, "Marriage.HandInMarriageNegotiable", actor, targetCharacter, negType);
            return negotiable;
        }

        public override Cost PlayerActionCost
        {
            get
            {
                // The player's cost is the arranged-marriage cost for the target and
                // ConsiderSpouse.
                return MarriageDom.ArrangeMarriageEvent.GetCost(TargetCharacter, ConsiderSpouse);
            }
        }

        protected HandInMarriageNegotiable() { }

        public override bool Equals(Object obj)
        {
            if (base.Equals(obj))
            {
                HandInMarriageNegotiable other = (HandInMarriageNegotiable)obj;
                // Equality ignores which side each spouse is on, so (A, B) equals (B, A) once the
                // base comparison passes.
                return (other.OfferSpouse == OfferSpouse && other.ConsiderSpouse == ConsiderSpouse) ||
                    (other.OfferSpouse == ConsiderSpouse && other.ConsiderSpouse == OfferSpouse);
            }

            return false;
        }

        public override int GetHashCode()
        {
            int hash = base.GetHashCode();

            // Skips null spouses and folds each present one in with a multiplier of 23.
            if (OfferSpouse != null) hash = hash * 23 + OfferSpouse.GetHashCode();
            if (ConsiderSpouse != null) hash = hash * 23 + ConsiderSpouse.GetHashCode();

            return hash;
        }

        public override void Initialize(Game game)
        {
            base.Initialize(game);

            KinshipDom = Game.Domains.Get<KinshipDom>();
            MarriageDom = Game.Domains.Get<MarriageDom>();
            WarDom = Game.Domains.Get<WarDom>();
            CoreDom = Game.Domains.Get<CoreDom>();
            PoliticsDom = Game.Domains.Get<PoliticsDom>();
            ChildrenDom = Game.Domains.Get<ChildrenDom>();
            CombatDom = Game.Domains.Get<CombatDom>();
            RolesDom = Game.Domains.Get<RolesDom>();
            VisibilityDom = Game.Domains.Get<VisibilityDom>();
            RelationshipsDom = Game.Domains.Get<RelationshipsDom>();
        }

        /// <summary>
        /// Clears every reference so a pooled instance keeps nothing from its previous use.
        /// </summary>
        protected override void OnRelease()
        {
            base.OnRelease();

            OfferSpouse = null;
            ConsiderSpouse = null;

            KinshipDom = null;
            MarriageDom = null;
            WarDom = null;
            CoreDom = null;
            PoliticsDom = null;
            ChildrenDom = null;
            CombatDom = null;
            RolesDom = null;
            VisibilityDom = null;
            RelationshipsDom = null;
        }

        public override bool IsCompatibleExt(Negotiable other)
        {
            // Cannot be bundled with another marriage. It can pair with other items only when
            // those items end a war or when the two factions are not at war.
            return (other is HandInMarriageNegotiable == false) && ((other is IEndsWarNegotiable) || (WarDom.AreAtWar(Actor.GetFaction(), TargetCharacter.GetFaction()) == false));
        }

        public override float GetEquivalence(Negotiable other)
        {
            // Scores overlap with another item: 1 for the same pair, 0.5 when the two marriages
            // share any spouse, and 0 otherwise.
            if (Equals(other))
            {
                return 1;
            }
            else
            {
                //They only needs to be a shared Marriage character 
                HandInMarriageNegotiable otherHand = other as HandInMarriageNegotiable;
                if (otherHand != null)
                {
                    if ((otherHand.OfferSpouse == OfferSpouse) ||
                         (otherHand.OfferSpouse == ConsiderSpouse) ||
                         (otherHand.ConsiderSpouse == OfferSpouse) ||
                         (otherHand.ConsiderSpouse == ConsiderSpouse))
                    {
                        return 0.5f;
                    }
                }
            }

            return 0;
        }

        protected override String GetTextKey()
        {
            //Hand in marriage with shared 
            if ((OfferSpouse == Actor && ConsiderSpouse == TargetCharacter) ||
                 (OfferSpouse == TargetCharacter && ConsiderSpouse == Actor))
            {
                // The Direct keys apply when the negotiators are themselves the couple. The
                // Seperate variants apply when nobody moves house and the spouses belong to
                // different houses.
                if (GetDominantSpouse() == null && OfferSpouse.House != ConsiderSpouse.House)
                {
                    return "Marriage.HandInMarriageNegotiable.Direct.Seperate";
                }
                else
                {
                    return "Marriage.HandInMarriageNegotiable.Direct";
                }
            }

            //Hand in marriage
            if (GetDominantSpouse() == null && OfferSpouse.House != ConsiderSpouse.House)
            {
                return "Marriage.HandInMarriageNegotiable.Seperate";
            }

            return "Marriage.HandInMarriageNegotiable";
        }

        protected override void PopulateTextGenerationDictionary(Dictionary<String, Object> textDictionary)
        {
            LazyText reason = LazyText.Get();
            // The dominant-spouse lookup also fills reason with the explanation of the move
            // consequence, which is stored under "Reason".
            Character dominant = GetDominantSpouse(reason);

            base.PopulateTextGenerationDictionary(textDictionary);
            textDictionary["OfferSpouse"] = OfferSpouse;
            textDictionary["ConsiderSpouse"] = ConsiderSpouse;
            textDictionary["DominantSpouse"] = (dominant == null) ? OfferSpouse : dominant;
            // With no dominant spouse, OfferSpouse is presented as dominant and ConsiderSpouse as
            // minor.
            textDictionary["MinorSpouse"] = (dominant == null || dominant == OfferSpouse) ? ConsiderSpouse : OfferSpouse;
            textDictionary["Reason"] = reason;
        }

        public override IList<MoralAct> AppendAcceptMoralActs(Character character, IList<MoralAct> moralActList)
        {
            return MarriageDom.IncestMarriageCrimes.AppendMatchMakerMoralActs(character, OfferSpouse, ConsiderSpouse, moralActList);
        }

        /// <summary>Called once on each proposer when the proposal is made</summary>
        public override void Proposed()
        {
            base.Proposed();

            // Both negotiators are made aware of both spouses as soon as the proposal is made.
            VisibilityDom.EnsureAwarenessOf(Actor, OfferSpouse);
            VisibilityDom.EnsureAwarenessOf(Actor, ConsiderSpouse);
            VisibilityDom.EnsureAwarenessOf(TargetCharacter, OfferSpouse);
            VisibilityDom.EnsureAwarenessOf(TargetCharacter, ConsiderSpouse);
        }

        public override void ExtendAccepted(EventUpdate update)
        {
            update.AddRelatedCharacter(OfferSpouse, MinimumImportance.High);
            update.AddRelatedCharacter(ConsiderSpouse, MinimumImportance.High);

            update.ImportanceAlgorithm = UpdateImportanceAlgo.MinimumTwo;
        }

        public override void Accepted(GiveContext context)
        {
            // Tells the marriage event whether the actor is the authority over OfferSpouse, and
            // passes true when nobody moves or OfferSpouse is dominant.
            Character marriageAuthority = MarriageDom.IdentifyMarriageAuthority(OfferSpouse);
            Character dominant = GetDominantSpouse();

            //Actually do the marriage
            MarriageDom.MarriageEvents.Marriage(OfferSpouse, ConsiderSpouse, marriageAuthority == Actor, dominant == null || dominant == OfferSpouse);
        }

        public override void AppendAcceptFactors(IList<IUtilityFactor> factorList, Character character)
        {
            //Information for minor 
            OfferSpouse.Get<CharacterCore>().MaskedSpouseList.Add(ConsiderSpouse);
            // Adds the couple to each other's masked spouse lists before kin distances are
            // recalculated, so the kinship factor sees the marriage as if it had happened.
            ConsiderSpouse.Get<CharacterCore>().MaskedSpouseList.Add(OfferSpouse);

            //KinDistances
            KinshipDom.RecalculateMaskedKinDistancesFor(character);
            KinshipDom.AllKinUtilityFactor.AddTo(factorList);

            //Political
            factorList.Add(PoliticsDom.AllAlliesValueUtilityFactor);

            //Vassal
            if (CoreDom.Traversal.GetMaster(character) != null)
            {
                // Only characters who have a master weigh the effect on that relationship.
                PoliticsDom.MasterRelationshipUtilityFactor.AddTo(factorList, 1f);
            }

            //Add Morality
            MoralityDom.MoralActUtilityFactor.AddTo(factorList, MarriageDom.IncestMarriageCrimes.GetMatchMakerMoralActs(character, OfferSpouse, ConsiderSpouse));

            //Work out if this will move OfferSpouse into TargetParnters house or vice versa, add in household consequences for those characters
            Character moves = null;
            Character notmove = null;
            // Works out which spouse would change house. Characters in the mover's house gain, and
            // characters in the other spouse's house lose.
            var consequence = MarriageDom.ArrangeMarriageEvent.GetMarriageMoveConsequence(OfferSpouse, ConsiderSpouse);
            if (consequence == ArrangeMarriageEvent.MarriageMoveConsequence.HouseMemberMoves)
            {
                moves = ConsiderSpouse;
            }
            else if (consequence == ArrangeMarriageEvent.MarriageMoveConsequence.TargetPartnerMoves)
            {
                moves = OfferSpouse;
            }

            if (moves != null)
            {
                notmove = (moves == OfferSpouse) ? ConsiderSpouse : OfferSpouse;

                if (character.House == moves.House && character.IsCurrent())
                {
                    // The weight is the staying spouse plus their house-change dependents: with
                    // two dependents, +3 here or -3 below.
                    ChildrenDom.HouseComfortUtilityFactor.AddTo(factorList, 1 + PoliticsDom.House.GetChangeHouseDependents(notmove, notmove.House).Count());
                }
                else if (character.House == notmove.House && character.IsCurrent())
                {
                    ChildrenDom.HouseComfortUtilityFactor.AddTo(factorList, -1 * (1 + PoliticsDom.House.GetChangeHouseDependents(notmove, notmove.House).Count()));
                    // Masks the staying spouse into the mover's house so that the following
                    // house-score factor sees the changed membership.
                    CoreDom.MaskedEdgeChanges.ChangeHouseOfCharacter(notmove, moves.House);
                    RolesDom.HouseScoresUtilityFactor.AddTo(factorList, notmove, false);
                }
            }

            //Castle Safety
            if (character.IsLeader())
            {
                // Only leaders weigh home-system safety, territory and expansion.
                CombatDom.SafetyOfHomeSystemUtilityFactor.AddTo(factorList, 1);
                PoliticsDom.DomainTerritoryUtility.AddTo(factorList, true, 1);
                PoliticsDom.ExpansionOpportunityUtility.AddTo(factorList, 1);
            }

            //FOMO
            MarriageDom.FOMOBetterMatchUtilityFactor.AddTo(factorList, character == Actor ? OfferSpouse : ConsiderSpouse);

            // Adding this object brings GetLocalUtilityValue into the sum.
            factorList.Add(this);
        }

        protected override float GetLocalUtilityValue(Character character)
        {
            float utility = 0f;
            // Only the two spouses get personal happiness. A non-zero value comes from approval of
            // the partner, plus 0.5 if that partner is the one loved. When there is no love, a
            // genetic distance below the minimum zeroes it.
            if (character == OfferSpouse || character == ConsiderSpouse)
            {
                Character otherSpouse = (character == OfferSpouse) ? ConsiderSpouse : OfferSpouse;
                utility += RelationshipsDom.GetAdjApprovalTowards(character, otherSpouse);

                if (character.Get<Engine.RomanceSys.Love>().LovedCharacter == otherSpouse)
                {
                    utility += 0.5f;
                }

                // If we are related, the relationship is too close for comfort
                else if (KinshipDom.GetGeneticDistanceBetween(character, otherSpouse) < MarriageDom.MinGeneticDistance)
                {
                    utility = 0f;
                }
            }

            return utility * PersonalHappinessUtilityMultiplier;
        }

        protected override void AppendLocalUtilityName(Character character, LazyText text, TextContext context)
        {
            Character otherSpouse = (character == OfferSpouse) ? ConsiderSpouse : OfferSpouse;
            // Labels the local utility with the other spouse from this character's point of view.
            text.Append("Desire for ", otherSpouse);
        }

        /// <summary>Returns the character that will move houses in an agreement. Return null if no one moves houses</summary>
        private Character GetDominantSpouse(LazyText reason = null)
        {
            // HouseMemberMoves gives ConsiderSpouse, TargetPartnerMoves gives OfferSpouse, and any
            // other consequence gives null.
            Character dominant = null;
            var consequence = MarriageDom.ArrangeMarriageEvent.GetMarriageMoveConsequence(OfferSpouse, ConsiderSpouse, reason);
            if (consequence == ArrangeMarriageEvent.MarriageMoveConsequence.HouseMemberMoves)
            {
                dominant = ConsiderSpouse;
            }
            else if (consequence == ArrangeMarriageEvent.MarriageMoveConsequence.TargetPartnerMoves)
            {
                dominant = OfferSpouse;
            }

            return dominant;
        }
    }
}
