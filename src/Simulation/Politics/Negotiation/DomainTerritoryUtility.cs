/*
 * Values the star systems in a character's own house domain by comparing a masked view with the
 * prototypical one, each summed through the politics domain's SystemOwnershipUtility. One instance
 * carries per-use state: each AddTo overload sets the multiplier, the label flag and the systems
 * to leave out, then adds this same object to the factor list. GetValue subtracts the unmasked sum
 * from the masked sum, both skipping the excluded systems, and scales the difference. The public
 * GetPrototypicalUtility sums every system with no exclusions.
 */
using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation
{
    internal class DomainTerritoryUtility : UtilityFactor
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DomainTerritoryUtility));

        /// <summary>
        /// Only AppendName reads this flag to choose the label; the value calculation ignores it.
        /// </summary>
        public bool IsSafetyOrEconomy;

        private readonly CoreDom CoreDom;
        private readonly PoliticsDom PoliticsDom;
        /// <summary>
        /// Both sums in GetValue skip these systems. Every AddTo refills the list, so it reflects
        /// only the most recent call.
        /// </summary>
        private readonly List<StarSystem> ExceptSystemList = new List<StarSystem>();
        /// <summary>
        /// Scales the masked-minus-unmasked difference, so a multiplier of 0 makes the factor
        /// contribute nothing.
        /// </summary>
        private float Multiplier;

        public DomainTerritoryUtility(Game game) : base(game, null)
        {
            CoreDom = Game.Domains.Get<CoreDom>();
            PoliticsDom = Game.Domains.Get<PoliticsDom>();
        }

        public override float GetValue(Character character)
        {
            // Example: masked sum 120, unmasked 100 and multiplier 0.5 give (120 - 100) * 0.5 =
            // 10. A negative result means the masked view is worth less than the prototype.
            return (GetUtilityMasked(character) - GetUtilityUnmasked(character)) * Multiplier;
        }

        public override void AppendName(Character character, LazyText text, TextContext context)
        {
            if (IsSafetyOrEconomy)
            {
                if (character.IsLeader())
                    text.Append("Safety and Wealth of ", character.GetFaction());
                else
                    text.Append("Safety and Wealth of Owned Territory");
            }
            else
            {
                if (character.IsLeader())
                    text.Append("Wealth of ", character.GetFaction());
                else
                    text.Append("Wealth of Owned Territory");
            }
        }

        /// <summary>
        /// This overload adds the instance itself, so calling any AddTo again also reconfigures the
        /// entries already placed in earlier lists.
        /// </summary>
        public void AddTo(IList<IUtilityFactor> factorList, IList<StarSystem> exceptSystemList,
            bool isSafetyOrEconomy = true, float multiplier = 1f)
        {
            Multiplier = multiplier;
            IsSafetyOrEconomy = isSafetyOrEconomy;
            // Clearing first stops exclusions from an earlier AddTo from carrying into this one.
            ExceptSystemList.Clear();
            ExceptSystemList.AddFromList(exceptSystemList);
            factorList.Add(this);
        }

        public void AddTo(IList<IUtilityFactor> factorList, StarSystem exceptSystem, bool isSafetyOrEconomy = true,
            float multiplier = 1f)
        {
            Multiplier = multiplier;
            IsSafetyOrEconomy = isSafetyOrEconomy;
            ExceptSystemList.Clear();
            ExceptSystemList.Add(exceptSystem);
            factorList.Add(this);
        }

        public void AddTo(IList<IUtilityFactor> factorList, bool isSafetyOrEconomy = true,
            float multiplier = 1f)
        {
            Multiplier = multiplier;
            IsSafetyOrEconomy = isSafetyOrEconomy;
            ExceptSystemList.Clear();
            factorList.Add(this);
        }

        /// <summary>
        /// Unlike GetUtilityUnmasked, this ignores ExceptSystemList and gives the full value of the
        /// house's current domain. A house with no domain yields 0.
        /// </summary>
        public float GetPrototypicalUtility(Character character)
        {
            float value = 0;

            var domain = character.House.GetDomain();
            if (domain != null)
            {
                // The systems collection is disposed when the block ends, so it must not be kept.
                using (var systems = CoreDom.Traversal.GetSystems(domain))
                {
                    for (int i = 0; i < systems.Count; i++)
                    {
                        value += PoliticsDom.SystemOwnershipUtility.GetPrototypicalUtility(character, systems[i]);
                    }
                }
            }

            return value;
        }

        private float GetUtilityMasked(Character character)
        {
            float utility = 0;

            // In the masked view the house or the domain can come back null, and either case
            // leaves the sum at 0.
            var house = CoreDom.MaskedTraversal.GetHouse(character);
            if (house != null)
            {
                var domain = CoreDom.MaskedTraversal.GetDomain(house);
                if (domain != null)
                {
                    using (var systems = CoreDom.MaskedTraversal.GetSystems(domain))
                    {
                        for (int i = 0; i < systems.Count; i++)
                        {
                            if (!ExceptSystemList.Contains(systems[i]))
                            {
                                utility += PoliticsDom.SystemOwnershipUtility.GetUtilityFromMasked(character,
                                    systems[i]);
                            }
                        }
                    }
                }
            }

            return utility;
        }

        private float GetUtilityUnmasked(Character character)
        {
            float utility = 0;

            // Reads the real house and domain directly rather than through the masked traversal,
            // which makes this the baseline that GetValue subtracts.
            var domain = character.House.GetDomain();
            if (domain != null)
            {
                using (var systems = CoreDom.Traversal.GetSystems(domain))
                {
                    for (int i = 0; i < systems.Count; i++)
                    {
                        if (!ExceptSystemList.Contains(systems[i]))
                        {
                            utility += PoliticsDom.SystemOwnershipUtility.GetPrototypicalUtility(character, systems[i]);
                        }
                    }
                }
            }

            return utility;
        }
    }
}
