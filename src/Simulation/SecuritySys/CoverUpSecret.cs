/*
 * Lets a ruling character cover up a secret through a member of their house's Security role. The
 * CanCoverUp checks run in a fixed order and return the first failure: the actor test, the actor's
 * awareness of the secret, the secret's own eligibility, then the perpetrator reach test. CoverUp
 * runs those checks again. It then either picks a member automatically or opens a decision with
 * one choice per Security member plus a back choice. Both ways of picking a member end in the
 * private CoverUp overload, which makes that member aware, records a hidden update on the secret
 * and calls secret.CoverUp().
 */
namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys
{
    using Telmetra.StarDynasties.Engine.Actions;
    using Telmetra.StarDynasties.Engine.AI.CalculationTree;
    using Telmetra.StarDynasties.Engine.Creator.Story.Context;
    using Telmetra.StarDynasties.Engine.Evaluator;
    using Telmetra.StarDynasties.Engine.SecuritySys;
    using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
    using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
    using Telmetra.StarDynasties.Engine.Simulation.Roles;
    using Telmetra.StarDynasties.Engine.SocialRank;
    using Telmetra.StarDynasties.Engine.Text;
    using System.Collections.Generic;
    using System.Linq;

    internal class CoverUpSecret
    {
        private readonly Game Game;
        private readonly RolesDom RolesDom;

        /// <summary>
        /// AI weights for the member decision. The back choice is fixed at zero. Each pick choice
        /// squares the product of the clamped, remapped mutual-approval sum and kinship factor
        /// between the "Actor" and "Member" entries. CoverUp supplies "Member" for each choice.
        /// </summary>
        private readonly ICalculationNode AIBackChoiceWeight;
        private readonly ICalculationNode AIPickChoiceWeight;

        public CoverUpSecret(Game game)
        {
            Game = game;
            RolesDom = Game.Domains.Get<RolesDom>();

            AIBackChoiceWeight = new ConstantValue(0);
            AIPickChoiceWeight = new Square(new Multiply(new LinearMapClamp(new AdjSumMutualApprovals(game, "Actor", "Member"), -2, 2, 0, 4),
                                                         new LinearMapClamp(new AdjKinshipFactor(game, "Actor", "Member", false), 0, 1, 1, 2)));
        }

        /// <summary>
        /// Scratch buffer for AutoIdentifySecurityMember. Each call fills it and then clears it, so
        /// it is empty between calls.
        /// </summary>
        private List<Character> SecurityTeamMemberList = new List<Character>();

        /// <summary>
        /// Checks only the actor. A missing, non-current or non-ruling actor hides the option. A
        /// house with no living Security member shows the option, disabled, with a reason.
        /// </summary>
        public VisibleValidity CanCoverUpSecrets(Character actor, LazyText invalidReason)
        {
            if (actor == null || !actor.IsCurrent() || !actor.IsRuler())
            {
                return VisibleValidity.InvalidHide;
            }

            if (!actor.House.LivingMemberList.Any(m => RolesDom.GetRole(m) == HouseRole.Security))
            {
                invalidReason?.Append(actor.House, " has no members assigned to <v>Security</v>");
                return VisibleValidity.InvalidShow;
            }

            return VisibleValidity.Valid;
        }
        /// <summary>
        /// Checks only the secret. Revealed or never-discoverable secrets hide the option. A secret
        /// that is not cover-up-able shows the option, disabled, with a reason.
        /// </summary>
        public VisibleValidity CanBeCoveredUp(Secret secret, LazyText invalidReason)
        {
            if (secret == null)
            {
                return VisibleValidity.InvalidHide;
            }

            if (secret.IsRevealed)
            {
                return VisibleValidity.InvalidHide;           // It's already revealed - knowing this is pointless
            }

            if (secret.EffectiveDiscoveryDifficulty == SecretDiscoveryDifficulty.Never)
            {
                return VisibleValidity.InvalidHide;           // This secret can never be discovered, hide it to avoid confusion
            }

            if (!secret.IsCoverUpAble)
            {
                invalidReason?.Append("This secret cannot be covered up");
                return VisibleValidity.InvalidShow;
            }

            return VisibleValidity.Valid;
        }
        /// <summary>
        /// Passes a null reason, so the ?. appends build no text.
        /// </summary>
        public bool CanCoverUp(Character actor, Secret secret)
        {
            return CanCoverUp(actor, secret, null) == VisibleValidity.Valid;
        }
        /// <summary>
        /// The order decides what the player sees: actor failures first, then an actor unaware of
        /// the secret (hidden), then the secret checks, and last the reach check. The reach check
        /// passes only when the actor is a perpetrator or shares a location with at least one
        /// perpetrator.
        /// </summary>
        public VisibleValidity CanCoverUp(Character actor, Secret secret, LazyText invalidReason)
        {
            VisibleValidity r = CanCoverUpSecrets(actor, invalidReason);
            if (r != VisibleValidity.Valid)
            {
                return r;
            }

            if (!secret.AwareCharacterList.Contains(actor))
            {
                return VisibleValidity.InvalidHide; // This seems sensible, go with it for now
            }

            r = CanBeCoveredUp(secret, invalidReason);
            if (r != VisibleValidity.Valid)
            {
                return r;
            }

            if (!secret.PerpetratorList.Contains(actor) && !secret.PerpetratorList.Any(p => p.Location == actor.Location))
            {
                invalidReason?.Append(actor, " cannot influence the discoverability of that secret");
                return VisibleValidity.InvalidShow;
            }

            return VisibleValidity.Valid;
        }
        public void CoverUp(Character actor, Secret secret)
        {
            // The full CanCoverUp chain is checked again here, and any failure returns with no
            // effect.
            if (!CanCoverUp(actor, secret))
            {
                return;
            }

            // Decide now whether the cover-up will be automatic or not. If no official security member is listed priority is
            // given to the security members who are themselves aware of the secret
            Character securityMemberToUse = AutoIdentifySecurityMember(actor, secret);
            if (securityMemberToUse != null)
            {
                CoverUp(actor, securityMemberToUse, secret);
                return;
            }

            // More than one - ask the player which one to use
            Actions.CoverUpSecretActionType.FixedCost.Refund(actor);

            // Reached when there is no council Security member, several Security members exist and
            // none of them is aware of the secret. The fixed cost was refunded just above. Each
            // pick choice below carries that same cost in its Config, while the back choice
            // carries none.
            EventUpdate guidance = Game.Events.OpenUpdate("Security.CoverUp.ChooseMemberUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            guidance.SetLocation(actor.Location, null);

            var chooseSecurityMember = new Decision(actor, null, null);

            chooseSecurityMember.AddChoice(new DecisionChoice(Game, "Security.CoverUp.BackChoice", () => { }, new DecisionChoice.Config()
            {
                DoNotFilter = true,
                WeightCalculation = AIBackChoiceWeight,
            }));

            // One pick choice per living Security member. "Member" goes into both
            // ParameterDictionary and ExtendContext, the same key that AIPickChoiceWeight is built
            // with.
            foreach (Character member in actor.House.LivingMemberList.Where(m => RolesDom.GetRole(m) == HouseRole.Security))
            {
                chooseSecurityMember.AddChoice(new DecisionChoice(Game, "Security.CoverUp.PickChoice", () => CoverUp(actor, member, secret), new DecisionChoice.Config()
                {
                    ParameterDictionary = new Dictionary<string, object>() { { "Member", member } },
                    Cost = Actions.CoverUpSecretActionType.FixedCost,
                    RelatedCharacter = member,
                    SuggestedInfo = new SuggestedInfo(member),
                    WeightCalculation = AIPickChoiceWeight,
                    ExtendContext = new RefList() { { "Member", member } },
                }));
            }

            Game.Events.CloseAsDecision(guidance, chooseSecurityMember, false);
        }
        /// <summary>
        /// Returns the council Security member if there is one. Otherwise it returns the only
        /// Security team member, or, when there are several, the first aware one in
        /// LivingMemberList order. Null means none qualifies, e.g. three members, none of whom
        /// knows the secret.
        /// </summary>
        private Character AutoIdentifySecurityMember(Character actor, Secret secret)
        {
            Character securityMemberToUse = null;
            Character officialSecurityMember = RolesDom.GetCouncilMember(actor.House, HouseRole.Security);

            if (officialSecurityMember != null)
            {
                securityMemberToUse = officialSecurityMember;
            }
            else
            {
                SecurityTeamMemberList.AddRange(actor.House.LivingMemberList.Where(m => RolesDom.GetRole(m) == HouseRole.Security));

                if (SecurityTeamMemberList.Count == 1)
                {
                    securityMemberToUse = SecurityTeamMemberList[0];
                }
                else if (SecurityTeamMemberList.Count > 0)
                {
                    securityMemberToUse = SecurityTeamMemberList.FirstOrDefault(m => secret.AwareCharacterList.Contains(m));
                }
                SecurityTeamMemberList.Clear();
            }

            return securityMemberToUse;
        }        
        /// <summary>
        /// Makes the member aware first. It then opens a hidden update at the member's location and
        /// links it to the secret with TrackRevealableUpdate before secret.CoverUp() runs; the
        /// update is closed last. The actor and the perpetrators are related only at PlayerOnly
        /// importance.
        /// </summary>
        private void CoverUp(Character actor, Character member, Secret secret)
        {
            if (!secret.AwareCharacterList.Contains(member))
            {
                secret.BecomeAware(member);
            }

            EventUpdate coverUpUpdate = Game.Events.OpenUpdate("Security.CoverUpUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            coverUpUpdate.SetLocation(member.Location, null);
            coverUpUpdate.AddRelatedCharacter(member);
            coverUpUpdate.AddRelatedCharacter(actor, MinimumImportance.PlayerOnly);
            coverUpUpdate.AddRelatedCharacters(secret.PerpetratorList, MinimumImportance.PlayerOnly);
            coverUpUpdate.SetParameter("Secret", secret);
            coverUpUpdate.IsHidden = true;

            secret.TrackRevealableUpdate(coverUpUpdate);
            secret.CoverUp();

            Game.Events.CloseUpdate(coverUpUpdate);
        }
    }
}
