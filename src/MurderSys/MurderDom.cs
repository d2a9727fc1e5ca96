/*
 * Holds the rules for murder in the simulation: moral-act factories for murder, attempted murder
 * and conspiracy, a registry of elimination-motive testers, validity checks for committing or
 * commissioning a murder, and the odds of a murder attempt. Awake resolves the sibling domains and
 * builds every factory and helper, so the other members rely on it having run first. Elimination
 * motives are kept in two parallel lists, one queried directly by HasEliminationMotive and one
 * turned into calculation nodes for the AI. CanAskToBeMurdered reuses CanMurder over the actor's
 * known characters.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.HealthSys;
using Telmetra.StarDynasties.Engine.Roles;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.MurderSys;
using Telmetra.StarDynasties.Engine.Simulation.MurderSys.AI;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.SocialRank;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.MurderSys
{
    [After(typeof(Simulation.Traits.TraitDom))]
    internal class MurderDom : Domain
    {
        /// <summary>
        /// Set in Awake; the four domain references are null until then.
        /// </summary>
        private HealthSys.HealthDom Health;
        private PersonalDom Personal;
        private SecurityDom SecurityDom;
        private RolesDom RolesDom;

        public AskToMurderEvent AskToMurderEvent { get; private set; }

        public MoralActFactory MurderCrime { get; private set; }
        public MoralActFactory MurderShaltNot { get; private set; }

        public MoralActFactory AttemptedMurderCrime { get; private set; }
        public MoralActFactory AttemptedMurderShaltNot { get; private set; }

        public MoralActFactory MurderConspiracyCrime { get; private set; }
        public MoralActFactory MurderConspiracyShaltNot { get; private set; }

        public AssassinationLogic AssassinationLogic { get; private set; }

        /// <summary>
        /// Kept parallel to EliminationMotiveFactoryList: entry i of each comes from the same
        /// motive, added together in AddEliminationMotive.
        /// </summary>
        readonly List<IEliminationMotiveTester> EliminationMotiveTesterList = new List<IEliminationMotiveTester>();
        readonly List<Func<string, string, ICalculationNode>> EliminationMotiveFactoryList = new List<Func<string,string,ICalculationNode>>( );


        public override void Awake()
        {
            Health = Game.Domains.Get<HealthDom>();
            Personal = Game.Domains.Get<PersonalDom>();
            SecurityDom = Game.Domains.Get<SecurityDom>();
            RolesDom = Game.Domains.Get<RolesDom>();

            AskToMurderEvent = new AskToMurderEvent(Game);

            // Each act comes as a Crime and a ThouShaltNot pair sharing one key, and both rules in
            // a pair score by the victim's rank through GetMoralStrength.
            MurderCrime = new SimpleMoralActFactory(Game, "Murder.MurderCrime", MoralActType.Crime, new MoralRuleFactory(Game, "Murder.DoNotMurderMoralRule", (a, t, d)=> GetMoralStrength(t)), new KinshipMoralRuleFactory(Game, (a, t, d)=> GetMoralStrength(t), 1));
            MurderShaltNot = new SimpleMoralActFactory(Game, "Murder.MurderCrime", MoralActType.ThouShaltNot, new MoralRuleFactory(Game, "Murder.DoNotMurderMoralRule", (a, t, d)=> GetMoralStrength(t)), new KinshipMoralRuleFactory(Game, (a, t, d)=> GetMoralStrength(t), 1));

            // Attempted murder is one step lighter than murder but never lighter than -1: a Medium
            // victim gives min(-1, -4+1) = -3, an Insignificant one gives min(-1, -2+1) = -1.
            AttemptedMurderCrime = new SimpleMoralActFactory(Game, "Murder.AttemptedMurderCrime", MoralActType.Crime, new MoralRuleFactory(Game, "Murder.DoNotMurderMoralRule", (a, t, d)=> Math.Min(-1, GetMoralStrength(t)+1)), new KinshipMoralRuleFactory(Game, (a, t, d)=> Math.Min(-1, GetMoralStrength(t)+1), 1));
            AttemptedMurderShaltNot = new SimpleMoralActFactory(Game, "Murder.AttemptedMurderCrime", MoralActType.ThouShaltNot, new MoralRuleFactory(Game, "Murder.DoNotMurderMoralRule", (a, t, d)=> Math.Min(-1, GetMoralStrength(t)+1)), new KinshipMoralRuleFactory(Game, (a, t, d)=> Math.Min(-1, GetMoralStrength(t)+1), 1));

            // Integer division truncates toward zero, so conspiracy weighs about half: High gives
            // -5/2 = -2, Low gives -3/2 = -1, and the top branch gives -6/2 = -3.
            MurderConspiracyCrime = new SimpleMoralActFactory(Game, "Murder.MurderConspiracyCrime", MoralActType.Crime, new MoralRuleFactory(Game, "Murder.DoNotConspireMurderMoralRule", (a, t, d)=> GetMoralStrength(t)/2), new KinshipMoralRuleFactory(Game, (a, t, d)=> GetMoralStrength(t)/2, 1));
            MurderConspiracyShaltNot = new SimpleMoralActFactory(Game, "Murder.MurderConspiracyCrime", MoralActType.ThouShaltNot, new MoralRuleFactory(Game, "Murder.DoNotConspireMurderMoralRule", (a, t, d)=> GetMoralStrength(t)/2), new KinshipMoralRuleFactory(Game, (a, t, d)=> GetMoralStrength(t)/2, 1));

            Game.Domains.Get<AssignmentDom>().RegisterFactory(new AssassinateAssignmentFactory(Game));

            AssassinationLogic = new AssassinationLogic(Game);
        }

        /// <summary>
        /// Null and already-registered testers (by List.Contains) are ignored, which keeps both
        /// lists the same length and free of duplicates.
        /// </summary>
        public void AddEliminationMotive(IEliminationMotiveTester motive)
        {
            if(motive != null && !EliminationMotiveTesterList.Contains(motive) )
            {
                EliminationMotiveTesterList.Add(motive);
                // The closure captures this motive so the node built later tests the same tester
                // with the character keys given at that time.
                EliminationMotiveFactoryList.Add(( a, t ) => new EliminationMotiveCalculation(Game, a, t, motive));
            }
        }


        public bool HasEliminationMotive(Character character, Character targetCharacter)
        {
            // Self-targeting, missing or disabled characters never have a motive, whatever the
            // testers say.
            if(character == targetCharacter || character == null || targetCharacter == null || !character.IsEnabled || !targetCharacter.IsEnabled)
            {
                return false;
            }

            // Testers run in registration order and the first true answer ends the search; with no
            // testers registered the result is false.
            foreach (var eliminationMotive in EliminationMotiveTesterList)
            {
                if (eliminationMotive.HasEliminationMotive(character, targetCharacter))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds one calculation node per registered motive from the two character keys, adds them
        /// under a Sum and takes its square root, so every motive contributes to a single combined
        /// check.
        /// </summary>
        public ICalculationNode GetHasEliminationMotiveCheck(string charMKey, string targetCharMKey)
        {
            var sum = new Sum();
            foreach (var tester in EliminationMotiveFactoryList)
            {
                sum.AddChildNode(tester(charMKey, targetCharMKey));
            }

            return new Sqrt(sum);
        }

        /// <summary>
        /// More negative values mean a heavier wrong. The strength runs from -2 for Rank.Insignificant to
        /// -6, and every rank above High falls into the final branch.
        /// </summary>
        public int GetMoralStrength(Character victim)
        {
            Rank rank = victim.Get<Simulation.SocialRank.Components.CharacterSocialRank>().Rank;
            int strength;
            if (rank == Rank.Insignificant)
            {
                strength = -2;
            }
            else if (rank == Rank.Low)
            {
                strength = -3;
            }
            else if (rank == Rank.Medium)
            {
                strength = -4;
            }
            else if (rank == Rank.High)
            {
                strength = -5;
            }
            else
            {
                strength = -6;
            }

            return strength;
        }

        /// <summary>
        /// Boolean shortcut that passes no reason text, so only the Valid outcome counts as true.
        /// </summary>
        internal bool CanMurder(Character actor, Character victim)
        {
            return CanMurder(actor, victim, null) == VisibleValidity.Valid;
        }
        internal VisibleValidity CanMurder(Character actor, Character targetCharacter, LazyText invalidReason)
        {
            // Failures that the player should not see return InvalidHide; only the location
            // mismatch below returns InvalidShow with an explanation.
            if (actor == null || targetCharacter == null || actor == targetCharacter)
            {
                return VisibleValidity.InvalidHide;
            }
            // The adult and illness checks apply to the actor only; the target need only be alive.
            if (!Personal.IsAdult(actor) || !actor.IsAlive() || !targetCharacter.IsAlive())
            {
                return VisibleValidity.InvalidHide;
            }
            if (actor.IsIll())
            {
                return VisibleValidity.InvalidHide;
            }
            if (actor.Location != targetCharacter.Location)
            {
                if (invalidReason != null)
                    invalidReason.Append(actor," is not in the same location as ",targetCharacter);
                return VisibleValidity.InvalidShow;
            }


            return VisibleValidity.Valid;
        }

        internal bool CanAskToBeMurdered(Character actor, Character victim)
        {
            return CanAskToBeMurdered(actor, victim, null) == VisibleValidity.Valid;
        }
        /// <summary>
        /// Only a current ruler may commission a murder, and only if someone they know could carry
        /// it out right now.
        /// </summary>
        internal VisibleValidity CanAskToBeMurdered(Character actor, Character victim, LazyText invalidReason)
        {
            if (actor == null || victim == null || actor == victim)
            {
                return VisibleValidity.InvalidHide;
            }
            if (!actor.IsCurrent() || !actor.IsRuler())
            {
                return VisibleValidity.InvalidHide;
            }
            if (!victim.IsAlive())
            {
                return VisibleValidity.InvalidHide;
            }

            bool knowsSomeoneWhoRuns = false;
            // CanMurder rejects a killer equal to the victim, so the victim appearing in the known
            // list never satisfies this search; the loop stops at the first usable killer.
            foreach (var knownCharacter in actor.KnownCharacterList)
            {
                if (CanMurder(knownCharacter, victim))
                {
                    knowsSomeoneWhoRuns = true;
                    break;
                }
            }

            if (!knowsSomeoneWhoRuns)
            {
                if (invalidReason != null)
                    invalidReason.Append(actor, " does not know anyone who is in a position to attempt murdering ", victim);
                return VisibleValidity.InvalidShow;
            }

            return VisibleValidity.Valid;
        }


        /// <summary>
        /// Outputs three probabilities of the form killerSkill / (killerSkill + k * securityLevel),
        /// with k = 1 for success, 0.5 for the attempt staying hidden and 4 for the killer staying
        /// unidentified. Example: killer skill 2, victim skill 1, house level 3 gives security 4,
        /// so success 2/6 ≈ 0.33, attempt hidden 2/4 = 0.5, killer hidden 2/18 ≈ 0.11.
        /// </summary>
        public void GetMurderAttemptProbabilities(Character killer, Character victim, out float successProb, out float attemptUndiscoveredProb, out float killerUndiscoveredProb)
        {
            float killerSkill = killer.Get<CharacterRoles>().GetSkillLevel(HouseRole.Security);
            float victimSkill = victim.Get<CharacterRoles>().GetSkillLevel(HouseRole.Security);

            // Security is measured in the house hosting the victim, not the killer's house.
            House securityHouse = victim.Get<CharacterCore>().HostingHouse;

            float houseSecurityLevel = SecurityDom.GetSecurityLevelRevised(securityHouse, new List<Character> {victim, killer} ); 
            float securityLevel = victimSkill + houseSecurityLevel;

            // A killer without security skill always fails; returning early also avoids 0/0 when
            // the security level is zero too.
            if (killerSkill == 0.0f)
            {
                successProb = 0.0f;
                attemptUndiscoveredProb = 0.0f;
                killerUndiscoveredProb = 0.0f;
                return;
            }

            successProb = killerSkill / (killerSkill + securityLevel);
            attemptUndiscoveredProb = killerSkill / (killerSkill + (securityLevel * 0.5f));
            killerUndiscoveredProb = killerSkill / (killerSkill + (securityLevel * 4.0f));
        }
    }
}
