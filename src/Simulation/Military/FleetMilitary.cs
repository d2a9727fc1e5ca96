/*
 * Works out a fleet's strength by combining each participating house's military, scaled down by
 * how many hops its home is from the fleet and raised by additive percentage bonuses, with
 * mercenary strength that gets only fleet-wide bonuses. CheckUpdateCache rebuilds the per-house
 * effective strengths and the projected and maximum totals. The strength getters, the calculators,
 * the explanations and the damage methods call it first, and Recalculate forces the next call to
 * rebuild. Damage to the fleet is split among houses and mercenaries by effective share and
 * converted back into each house's base strength in MilitaryDom, while the Explain methods render
 * the same arithmetic as indented, colour-coded text.
 */
using log4net;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Military.Creator;
using Telmetra.StarDynasties.Engine.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Military.Creator.HouseFleetStrengthFlagEffect;
using Encoding=System.Text.Encoding;

#pragma warning disable 660,661

namespace Telmetra.StarDynasties.Engine.Simulation.Military
{
    internal class FleetMilitary
    {
        /// <summary>
        /// Shared logger for all instances; its debug messages trace how damage is distributed.
        /// </summary>
        public static readonly ILog Log = LogManager.GetLogger(typeof(FleetMilitary));
        /// <summary>
        /// House whose military-score lead bonus and commander bonus are added to every
        /// participant's multiplier, and whose attack flags are checked against the fleet's
        /// location.
        /// </summary>
        public readonly House FleetLeadingHouse;
        private readonly Game Game;
        private readonly Fleet Fleet;
        private readonly MilitaryDom MilitaryDom;
        /// <summary>
        /// Source of participant and member house lists, commanders, hop distances and the
        /// per-house and fleet-wide modifier lists; AddDynamicModifiersWhereApplicable also writes
        /// modifiers into it.
        /// </summary>
        private readonly FleetBuildup Membership;
        /// <summary>
        /// These totals are only written inside CheckUpdateCache; outside the damage code, read
        /// them through the properties, which refresh first.
        /// </summary>
        private FleetStrength _ProjectedStrength;
        private FleetStrength _MaxProjectedStrength;
        /// <summary>
        /// Mercenary strength after the fleet-wide bonus, set on each rebuild and used as the
        /// mercenaries' share when damage is distributed.
        /// </summary>
        private FleetStrength EffectiveMercenaryStrength;

        /// <summary>
        /// Indexed by hop count: 0 and 1 hops supply everything, 2 hops 75%, 3 hops 50%, 4 hops
        /// 25%.
        /// </summary>
        private static readonly float[] FractionMilitarySuppliedByHopDistance = new float[] { 1, 1, 0.75f, 0.50f, 0.25f};
        /// <summary>
        /// Any count outside the table, negative or five or more hops, supplies nothing, so such a
        /// house adds zero strength.
        /// </summary>
        public static float GetFractionOfMilitarySupplied(int numHops)
        {
            if(numHops < 0 || numHops >= FractionMilitarySuppliedByHopDistance.Length)
                return 0;
            return FractionMilitarySuppliedByHopDistance[numHops];
        }
        /// <summary>
        /// Raw mercenary strength before the fleet-wide bonus; changed only through
        /// AddMercenaryStrength and ApplyMercenaryDamage.
        /// </summary>
        public FleetStrength MercenaryStrength
        {
            get; private set;
        }
        public FleetStrength ProjectedStrength
        {
            get
            {
                CheckUpdateCache();
                return _ProjectedStrength;
            }
        }
        public FleetStrength MaxProjectedStrength
        {
            get
            {
                CheckUpdateCache();
                return _MaxProjectedStrength;
            }
        }
        /// <summary>
        /// Snapshot of the participants taken at the last rebuild; EffectHouseStrengthList holds
        /// each one's effective strength at the same index, which the damage methods rely on.
        /// </summary>
        private readonly List<House> HouseList = new List<House>();
        private readonly List<FleetStrength> EffectHouseStrengthList = new List<FleetStrength>();
        /// <summary>
        /// MinValue makes the next CheckUpdateCache rebuild; Recalculate puts it back to this
        /// value.
        /// </summary>
        private WorldTime CachedAtTime = WorldTime.MinValue;

        public FleetMilitary(Game game, Fleet fleet, House fleetLeadingHouse, FleetBuildup membership)
        {
            this.Game = game;
            Fleet = fleet;
            FleetLeadingHouse = fleetLeadingHouse;
            Membership = membership;
            // MilitaryDom holds each house's current and maximum strength and turns military
            // ability and commanders into bonus fractions.
            MilitaryDom = game.Domains.Get<MilitaryDom>();
        }
        /// <summary>
        /// The value may be negative to remove mercenaries; the sum is checked with IsReal before
        /// assigning, so a rejected change throws and leaves MercenaryStrength as it was.
        /// Recalculate then marks the totals stale.
        /// </summary>
        public void AddMercenaryStrength(FleetStrength value)
        {
            if (!(MercenaryStrength + value).IsReal)
                throw new Exception("Cannot modify mercenary strength such that it becomes less than zero");
            MercenaryStrength += value;
            Recalculate();
        }
        /// <summary>
        /// Gives what a house would contribute to this fleet, with an optional extra modifier. The
        /// house need not be in the snapshot, because the private overload reads strength, supply
        /// and bonuses directly. Only the current strength is returned; the maximum is discarded.
        /// </summary>
        public FleetStrength CalculateEffectiveStrength(House house, IFleetStrengthModifier additionalModifier)
        {
            CheckUpdateCache();
            FleetStrength strength;
            FleetStrength maxStrength;
            CalculateEffectiveHouseStrength(house, out strength, out maxStrength, additionalModifier);
            return strength;
        }
        /// <summary>
        /// Applies only the fleet-wide modifier sum: 100 mercenaries with modifiers of +0.2 and
        /// -0.05 give 100 × 1.15 = 115.
        /// </summary>
        public FleetStrength CalculateEffectiveStrength(FleetStrength mercenaryStrength)
        {
            CheckUpdateCache();
            return CalculateEffectiveMercenaryStrength(mercenaryStrength);
        }
        /// <summary>
        /// Text for the fleet total. The first block shows a base built from each house's supplied
        /// strength times its own bonuses, then the leader and fleet-wide percentages on top; the
        /// second block repeats each house's part and, when showFullExplanation is set, its
        /// breakdown.
        /// </summary>
        public LazyText ExplainProjectedStrength(bool showFullExplanation = true)
        {
            CheckUpdateCache();
            var stb = LazyText.Get("Fleet Strength: ", ProjectedStrength.AsNonDefaultText());
            FleetStrength baseStrength = FleetStrength.Zero;
            // Leader and fleet-wide bonuses and mercenaries are left out of this base because they
            // are shown separately, so it differs from ProjectedStrength whenever those are
            // non-zero.
            for (int i = 0; i < HouseList.Count; i++)
            {
                FleetStrength strength = MilitaryDom.GetStrength(HouseList[i]);
                var fracSupplied = GetFractionOfMilitarySupplied(HouseList[i]);
                float modBonus = 0;
                // GetModifiers rents a pooled list; the using block hands it back once the bonuses
                // are summed.
                using(var modList = GetModifiers(HouseList[i]))
                {
                    for (var j = 0; j < modList.Count; j++)
                    {
                        modBonus += modList[j].Bonus;
                    }
                }
                var strengthF = 1 + MilitaryDom.GetStrengthBonusFromMilAbility(HouseList[i]) + GetCommandBonus(HouseList[i]) + modBonus;
                baseStrength += strength * fracSupplied * strengthF;
            }
            stb.Append(Environment.NewLine + "<indent=4em>Base: ", baseStrength.AsNonDefaultText(), "</indent>");
            var leadingHouseLeadBonus = MilitaryDom.GetStrengthBonusFromFleetLeadingHouseMilAbility(FleetLeadingHouse);
            if(leadingHouseLeadBonus != 0)
                stb.Append(Environment.NewLine + "<indent=4em>").AppendColorCodedSigned(leadingHouseLeadBonus*100, 0, "%").Append("</indent><indent=16em>Fleet Leading Military Score</indent>");
            var leadingHouseCommandBonus = GetCommandBonus(FleetLeadingHouse);
            if(leadingHouseCommandBonus != 0)
                stb.Append(Environment.NewLine + "<indent=4em>").AppendColorCodedSigned(leadingHouseCommandBonus*100, 0, "%").Append("</indent><indent=16em>Fleet Commander (", Membership.GetCommander(FleetLeadingHouse), ")</indent>");
            
            for (var i = 0; i < Membership.ModifierList.Count; i++)
            {
                if (Membership.ModifierList[i].Bonus != 0)
                    stb.Append(Environment.NewLine + "<indent=4em>").AppendColorCodedSigned(Membership.ModifierList[i].Bonus*100, 0, "%").Append("</indent><indent=16em>", Membership.ModifierList[i].Description, "</indent>");
            }
            stb.Append(Environment.NewLine);
            stb.Append(Environment.NewLine + "Sum of House and Mercenary Strength: ", baseStrength.AsNonDefaultText());
            for (int i = 0; i < HouseList.Count; i++)
            {
                FleetStrength strength = MilitaryDom.GetStrength(HouseList[i]);
                var fracSupplied = GetFractionOfMilitarySupplied(HouseList[i]);
                float modBonus = 0;
                using (var modList = GetModifiers(HouseList[i]))
                {
                    for (var j = 0; j < modList.Count; j++)
                    {
                        modBonus += modList[j].Bonus;
                    }
                }
                var milBonus = MilitaryDom.GetStrengthBonusFromMilAbility(HouseList[i]);
                var cmdBonus = GetCommandBonus(HouseList[i]);
                var strengthF = 1 + milBonus + cmdBonus + modBonus;
                var actualStrength = strength * fracSupplied * strengthF;
                stb.Append(Environment.NewLine + "<indent=0em> - ", HouseList[i], ": ", actualStrength.AsNonDefaultText(), "</indent>");
                if (showFullExplanation)
                {
                    stb.Append(Environment.NewLine + "<indent=8em>Base: ", strength.AsNonDefaultText());
                    // Shown as a penalty: a fraction of 0.75 prints -25%, and full supply prints
                    // 0%.
                    stb.Append(Environment.NewLine + "<indent=8em>").AppendColorCodedSigned(fracSupplied * 100 - 100, 0, "%").Append("</indent><indent=24em>Distance Supply Penalty</indent>");
                    stb.Append(Environment.NewLine).Append("<indent=8em>=> Supplied: ", (strength * fracSupplied).AsNonDefaultText(), "</indent>");
                    if(milBonus != 0)
                        stb.Append(Environment.NewLine + "<indent=8em>").AppendColorCodedSigned(milBonus*100, 0, "%").Append("</indent><indent=24em>House Military Score</indent>");
                    if(cmdBonus != 0)
                        stb.Append(Environment.NewLine + "<indent=8em>").AppendColorCodedSigned(cmdBonus*100, 0, "%").Append("</indent><indent=24em>House Commander (", Membership.GetCommander(HouseList[i]), ")</indent>");

                    using (var modList = GetModifiers(HouseList[i]))
                        for (var j = 0; j < modList.Count; j++)
                        {
                            if (modList[j].Bonus != 0)
                                stb.Append(Environment.NewLine + "<indent=8em>").AppendColorCodedSigned(modList[j].Bonus*100, 0, "%").Append("</indent><indent=24em>", modList[j].Description, "</indent>");
                        }
                }
            }
            // Mercenaries are listed at their raw strength, without the fleet-wide bonus.
            stb.Append(Environment.NewLine + "<indent=0em> - Mercenaries: ", MercenaryStrength, "</indent>");
            return stb;
        }
        /// <summary>
        /// Breaks down CalculateEffectiveStrength for one house in the order its terms are added:
        /// supply penalty, house military score, house commander, house modifiers, the optional
        /// extra modifier, then the leader's bonuses and fleet-wide modifiers. showStrengthCaveat
        /// adds a note whose wording depends on whether the fleet has a commander yet.
        /// </summary>
        public LazyText ExplainEffectiveStrength(House house, bool showStrengthCaveat, IFleetStrengthModifier additionalModifier)
        {
            CheckUpdateCache();
            var stb = LazyText.Get();
            FleetStrength thisStrength = CalculateEffectiveStrength(house, additionalModifier);
            stb.Append("Military Strength that ", house, " can provide at ", Fleet.Location, ":" + Environment.NewLine, thisStrength.AsNonDefaultText());
            stb.Append(Environment.NewLine);
            FleetStrength baseStrength = MilitaryDom.GetStrength(house);
            stb.Append(Environment.NewLine).Append("Base: ", baseStrength.AsNonDefaultText());
            var fracSupplied = GetFractionOfMilitarySupplied(house);
            stb.Append(Environment.NewLine).AppendColorCodedSigned(fracSupplied * 100 - 100, 0, "%").Append("<indent=16em>Distance Supply Penalty</indent>");
            stb.Append(Environment.NewLine).Append("=> Supplied: ", (baseStrength * fracSupplied).AsNonDefaultText());
            
            var militaryBonus = MilitaryDom.GetStrengthBonusFromMilAbility(house);
            if (militaryBonus != 0)
                stb.Append(Environment.NewLine).AppendColorCodedSigned(militaryBonus * 100, 0, "%").Append("<indent=16em>House Military Score</indent>");
            var cmdrBonus = GetCommandBonus(house);
            if (cmdrBonus != 0)
                stb.Append(Environment.NewLine).AppendColorCodedSigned(cmdrBonus * 100, 0, "%").Append("<indent=16em>House Commander (", Membership.GetCommander(house), ")</indent>");
            
            using (var modList = GetModifiers(house))
            {
                for (int i = 0; i < modList.Count; i++)
                {
                    if (modList[i].Bonus != 0)
                        stb.Append(Environment.NewLine).AppendColorCodedSigned(modList[i].Bonus*100, 0, "%").Append("<indent=16em>", modList[i].Description, "</indent>");
                }
            }
            // Unlike the other bonus lines, the extra modifier is printed even when its bonus is
            // zero.
            if (additionalModifier != null)
                stb.Append(Environment.NewLine).AppendColorCodedSigned(additionalModifier.Bonus*100, 0, "%").Append("<indent=16em>", additionalModifier.Description, "</indent>");

            var leadingHouseLeadBonus = MilitaryDom.GetStrengthBonusFromFleetLeadingHouseMilAbility(FleetLeadingHouse);
            if (leadingHouseLeadBonus != 0)
                stb.Append(Environment.NewLine).AppendColorCodedSigned(leadingHouseLeadBonus * 100, 0, "%").Append("<indent=16em>Fleet Leading Military Score</indent>");
            var leadingHouseCommandBonus = GetCommandBonus(FleetLeadingHouse);
            if (leadingHouseCommandBonus != 0)
                stb.Append(Environment.NewLine).AppendColorCodedSigned(leadingHouseCommandBonus * 100, 0, "%").Append("<indent=16em>Fleet Commander (", Membership.GetCommander(FleetLeadingHouse), ")</indent>");

            for (var i = 0; i < Membership.ModifierList.Count; i++)
            {
                if (Membership.ModifierList[i].Bonus != 0)
                    stb.Append(Environment.NewLine).AppendColorCodedSigned(Membership.ModifierList[i].Bonus*100, 0, "%").Append("<indent=16em>", Membership.ModifierList[i].Description, "</indent>");
            }
            stb.Append(Environment.NewLine).Append("=> Final: ", thisStrength.AsNonDefaultText());

            if (showStrengthCaveat)
            {
                if (Fleet.Commander == null)
                    stb.Append(Environment.NewLine + Environment.NewLine + "NB: ", Fleet.FleetLeader, "'s fleet has not yet chosen a commander, who will increase the effective strength of ", house, "'s military.");
                else
                    stb.Append(Environment.NewLine + Environment.NewLine + "NB: This is the effective strength of ", house, "'s military if it becomes a member of ", Fleet.FleetLeader, "'s fleet. The effective strength will be different if it becomes a member of the opponent fleet, as that is led by a different commander.");
            }
            return stb;
        }
        /// <summary>
        /// A house without a home system supplies nothing; otherwise its hop distance comes from
        /// Membership and is looked up in the table above.
        /// </summary>
        public float GetFractionOfMilitarySupplied(House house)
        {
            if (house.HomeSystem == null)
                return 0;
            return GetFractionOfMilitarySupplied(Membership.GetDistanceFromLocation(house));
        }
        /// <summary>
        /// Damage is in effective units. After ToReal it is capped element by element at the
        /// projected strength, then shared out by effective share: with a projected 200 made of one
        /// house at 150 and mercenaries at 50, 40 damage sends 30 to the house and 10 to the
        /// mercenaries.
        /// </summary>
        public void ApplyDamage(FleetStrength damage)
        {
            CheckUpdateCache();
            damage = FleetStrength.MinEachElement(damage.ToReal(), _ProjectedStrength);
            if (Log.IsDebugEnabled)
                Log.Debug("Applying " + damage + " damage to fleet that has " + _ProjectedStrength + " strength");
            for (int i = 0; i < HouseList.Count; i++)
            {
                // The ratio is this house's share of the projected total, taken from the snapshot
                // just refreshed, so indexes in both lists match.
                var houseDamage = damage * (EffectHouseStrengthList[i] / _ProjectedStrength);
                // Houses whose share works out to zero are skipped, leaving their strength in
                // MilitaryDom untouched.
                if (houseDamage != FleetStrength.Zero)
                    ApplyDamageUnsafe(i, houseDamage);
            }
            if (EffectiveMercenaryStrength != FleetStrength.Zero)
            {
                ApplyMercenaryDamage(damage * (EffectiveMercenaryStrength/_ProjectedStrength));
            }
            // House and mercenary strengths have changed, so the totals must be rebuilt on the
            // next read.
            Recalculate();
        }
        /// <summary>
        /// Applies the whole amount to one house, which must be a participant or the method throws
        /// before touching any state. The cache is refreshed first so IndexOf finds the house in
        /// the current snapshot.
        /// </summary>
        public void ApplyDamage(House house, FleetStrength damage)
        {
            if (!Membership.IsParticipant(house))
                throw new Exception("Cannot apply damage to a house that is not participating in the fleet");
            CheckUpdateCache();
            ApplyDamageUnsafe(HouseList.IndexOf(house), damage);
            Recalculate();
        }
        /// <summary>
        /// Turns effective damage back into raw mercenaries by scaling: effective 60 from raw 50,
        /// hit for 30, leaves effective 30, a ratio of 0.5, so raw becomes 25. It reads
        /// EffectiveMercenaryStrength from the last rebuild and does not refresh it itself.
        /// </summary>
        public void ApplyMercenaryDamage(FleetStrength amount)
        {
            var newMercEffective = (EffectiveMercenaryStrength - amount).ToReal();
            MercenaryStrength *= newMercEffective / EffectiveMercenaryStrength;
            Recalculate();
        }
        /// <summary>
        /// Only marks the cache stale; the work happens on the next call that goes through
        /// CheckUpdateCache.
        /// </summary>
        public void Recalculate()
        {
            CachedAtTime = WorldTime.MinValue;
        }
        /// <summary>
        /// Rebuilds when the participant count differs from the snapshot or game time is later than
        /// CachedAtTime. A rebuild regenerates the flag-based fleet modifiers, works out the leader
        /// and fleet-wide bonuses once and passes the same values for every house, then adds
        /// mercenaries with the fleet-wide bonus only.
        /// </summary>
        public void CheckUpdateCache()
        {
            if (HouseList.Count != Membership.ParticipantHouseList.Count || 
                Game.Galaxy.CurrentTime.IsLaterThan(CachedAtTime))
            {
                // Must run before the fleet-wide sum below so the modifier list reflects whether
                // the fleet is attacking or defending.
                AddDynamicModifiersWhereApplicable();
                var commandBonus = GetCommandBonus(FleetLeadingHouse);
                var leadingHouseLeadingBonus = MilitaryDom.GetStrengthBonusFromFleetLeadingHouseMilAbility(FleetLeadingHouse);
                var bonusMultiplier = Membership.ModifierList.Sum(m => m.Bonus);
                _ProjectedStrength = FleetStrength.Zero;
                _MaxProjectedStrength = FleetStrength.Zero;
                HouseList.Clear();
                // The snapshot is copied from the participant list, so a change in the number of
                // participants shows up as a mismatch on the next check.
                MemoryHelper.AddFromList(HouseList, Membership.ParticipantHouseList);
                EffectHouseStrengthList.Clear();
                // One pooled list serves every house and is cleared at the start of each iteration
                // so modifiers do not carry over between houses.
                using (var modList = PooledList<IFleetStrengthModifier>.Get(16))
                {
                    for (int i = 0; i < HouseList.Count; i++)
                    {
                        modList.Clear();
                        AppendModifiers(HouseList[i], modList);
                        float houseBonusMultiplier = 0;
                        for (int j = 0; j < modList.Count; j++)
                        {
                            houseBonusMultiplier += modList[j].Bonus;
                        }
                        FleetStrength strength;
                        FleetStrength maxStrength;
                        CalculateEffectiveHouseStrength(HouseList[i], out strength, out maxStrength, leadingHouseLeadingBonus, commandBonus, bonusMultiplier, houseBonusMultiplier);
                        // Added in the same order as HouseList so the damage code can pair the two
                        // lists by index.
                        EffectHouseStrengthList.Add(strength);
                        _ProjectedStrength += strength;
                        _MaxProjectedStrength += maxStrength;
                    }
                }
                // Mercenaries get neither house bonuses nor the leader's bonuses, only the
                // fleet-wide sum.
                EffectiveMercenaryStrength = MercenaryStrength * (1 + bonusMultiplier);
                _ProjectedStrength += EffectiveMercenaryStrength;
                _MaxProjectedStrength += EffectiveMercenaryStrength;
            }
        }
        /// <summary>
        /// Variant for a house that may not be in the snapshot: sums its modifiers plus the
        /// optional extra one, and works out the leader and fleet-wide bonuses afresh instead of
        /// taking them from a rebuild.
        /// </summary>
        private void CalculateEffectiveHouseStrength(House house, out FleetStrength strength, out FleetStrength maxStrength, IFleetStrengthModifier additionalModifier)
        {
            float modBonus = 0;
            using (var modList = GetModifiers(house))
            {
                for (int i = 0; i < modList.Count; i++)
                {
                    modBonus += modList[i].Bonus;
                }
                if (additionalModifier != null)
                    modBonus += additionalModifier.Bonus;
            }
            var commandBonus = GetCommandBonus(FleetLeadingHouse);
            var leadingHouseLeadingBonus = MilitaryDom.GetStrengthBonusFromFleetLeadingHouseMilAbility(FleetLeadingHouse);
            var bonusMultiplier = Membership.ModifierList.Sum(m => m.Bonus);
            CalculateEffectiveHouseStrength(house, out strength, out maxStrength, leadingHouseLeadingBonus, commandBonus, bonusMultiplier, modBonus);
        }
        /// <summary>
        /// Bonuses add rather than multiply: the multiplier is 1 plus the house's military score
        /// bonus, its commander bonus, its modifiers, the leader's lead and commander bonuses and
        /// the fleet-wide sum. A base of 100 at two hops becomes 75, and bonuses of 0.1, 0.2, 0.05,
        /// 0.1, 0.15 and 0 give 1.6, so 120.
        /// </summary>
        private void CalculateEffectiveHouseStrength(House house, out FleetStrength strength, out FleetStrength maxStrength, float leadingHouseLeadingBonus,
            float leadingHouseCommandBonus, float bonusMultiplier, float houseBonusMultiplier)
        {
            FleetStrength baseStrength = MilitaryDom.GetStrength(house);
            var maxBaseStrength = MilitaryDom.GetMaxStrength(house);
            var fractionSupplied = GetFractionOfMilitarySupplied(house);
            // Supply scales both current and maximum strength, so a house five or more hops away,
            // or without a home system, adds zero to both.
            baseStrength *= fractionSupplied;
            maxBaseStrength *= fractionSupplied;
            var strengthMultiplierF = 1f;
            var milBonus = strengthMultiplierF += MilitaryDom.GetStrengthBonusFromMilAbility(house);
            var commandBonus = strengthMultiplierF += GetCommandBonus(house);
            strengthMultiplierF += houseBonusMultiplier;
            strengthMultiplierF += leadingHouseLeadingBonus;
            strengthMultiplierF += leadingHouseCommandBonus;
            strengthMultiplierF += bonusMultiplier;
            strength = baseStrength * strengthMultiplierF;
            // A non-real result is reported through Error.Assert with the inputs in the message,
            // and the value is still returned.
            if (!strength.IsReal)
                Error.Assert(strength.IsReal, "projectedStrength=" + strength + " for " + house + " (bms=" + baseStrength + ",fs=" + fractionSupplied + ",bm=" + bonusMultiplier + ")");
            // The maximum uses the same multiplier as current strength, so the two stay
            // proportional.
            maxStrength = maxBaseStrength * strengthMultiplierF;
        }
        private FleetStrength CalculateEffectiveMercenaryStrength(FleetStrength strength)
        {
            float bonusMultiplier = Membership.ModifierList.Sum(m => m.Bonus);
            return CalculateEffectiveMercenaryStrength(strength, bonusMultiplier);
        }
        private FleetStrength CalculateEffectiveMercenaryStrength(FleetStrength strength, float bonusMultiplier)
        {
            return strength*(1 + bonusMultiplier);
        }
        /// <summary>
        /// Damage arrives in effective units and is scaled by base over effective strength before
        /// being taken off the base: base 100 with effective 150 hit for 30 loses 20, leaving 80.
        /// The index must come from the current snapshot, so callers refresh the cache first.
        /// </summary>
        private void ApplyDamageUnsafe(int houseIndex, FleetStrength damage)
        {
            var currentHouseStrength = MilitaryDom.GetStrength(HouseList[houseIndex]);
            if (Log.IsDebugEnabled)
                Log.Debug("Appying " + damage + " damage to " + HouseList[houseIndex] + " (strength = " + currentHouseStrength + " / " + EffectHouseStrengthList[houseIndex] + ")");
            var actualDamageToHouse = damage * (currentHouseStrength/EffectHouseStrengthList[houseIndex]);
            var newHouseStrength = (currentHouseStrength - actualDamageToHouse).ToReal();
            if (Log.IsDebugEnabled)
                Log.Debug("Appying " + actualDamageToHouse + " actual damage to " + HouseList[houseIndex] + " (strength = " + currentHouseStrength + " / " + EffectHouseStrengthList[houseIndex] + ")");
            MilitaryDom.SetStrength(HouseList[houseIndex], newHouseStrength);
        }
        /// <summary>
        /// Looks up this house's commander in Membership and asks MilitaryDom for the bonus
        /// fraction that commander gives.
        /// </summary>
        private float GetCommandBonus(House house)
        {
            return MilitaryDom.GetStrengthBonusFromCommand(Membership.GetCommander(house));
        }

        /// <summary>
        /// Rebuilds the flag-derived fleet-wide modifiers, first removing every
        /// IDynamicFleetStrengthModifier already on Membership; this runs on each cache rebuild.
        /// </summary>
        private void AddDynamicModifiersWhereApplicable()
        {
            Membership.RemoveModifiers(m => m is IDynamicFleetStrengthModifier);
            // Attacking: ruling member houses whose home system is near the fleet's location
            // contribute that system's attack-on-nearby flags, and the leading house's attack
            // flags count only when they target this location.
            if (Fleet.IsAttacking)
            {
                StarProximity proximity = Membership.Location.Get<StarProximity>();
                IList<House> houseMemberList = Membership.MemberHouseList;
                for (int i = 0; i < houseMemberList.Count; i++)
                {
                    if (houseMemberList[i].IsRuling())
                    {
                        StarSystem homeSystem = houseMemberList[i].HomeSystem;
                        if (proximity.IsNearbyTo(homeSystem))
                        {
                            using (var flagEffectList = (PooledList<AttackOnNearbySystemModifierFlagEffect>)homeSystem.Get<EntityFlags>().AppendAllFlagEffects<AttackOnNearbySystemModifierFlagEffect>())
                            {
                                for (int j = 0; j < flagEffectList.Count; j++)
                                {
                                    Membership.AddModifier(flagEffectList[j].GetFleetStrengthModifier());
                                }
                            }
                        }
                    }
                }
                using (var flagEffectList = FleetLeadingHouse.Get<EntityFlags>().GetAllFlagEffects<IAttackOnTargetSystemFlagEffect>())
                {
                    for (int i = 0; i < flagEffectList.Count; i++)
                    {
                        if (flagEffectList[i].TargetSystem == Membership.Location)
                        {
                            Membership.AddModifier(flagEffectList[i].GetFleetStrengthModifier());
                        }
                    }
                }
            }
            else
            {
                // Defending: every defensive flag on the location applies, while a ruling member's
                // own defensive flags apply only when aimed at this location.
                using (var flagEffectList = (PooledList<IDefensiveFleetStrengthBonusFlagEffect>)Membership.Location.Get<EntityFlags>().AppendAllFlagEffects<IDefensiveFleetStrengthBonusFlagEffect>())
                {
                    for (int i = 0; i < flagEffectList.Count; i++)
                    {
                        Membership.AddModifier(flagEffectList[i].GetFleetStrengthModifier());
                    }
                }
                IList<House> houseMemberList = Membership.MemberHouseList;
                for (int i = 0; i < houseMemberList.Count; i++)
                {
                    if (houseMemberList[i].IsRuling())
                    {
                        using (var flagEffectList = (PooledList<IDefensiveFleetStrengthBonusFlagEffect>)houseMemberList[i].Get<EntityFlags>().AppendAllFlagEffects<IDefensiveFleetStrengthBonusFlagEffect>())
                        {
                            for (int j = 0; j < flagEffectList.Count; j++)
                            {
                                if(flagEffectList[j].StarSystem == Membership.Location)
                                    Membership.AddModifier(flagEffectList[j].GetFleetStrengthModifier());
                            }
                        }
                    }
                }
            }
            // A fleet led by a non-ruling house also gets the location's noble bonus flags; the
            // leading house's multiplier flags below apply in every case.
            if (!Fleet.FleetLeadingHouse.IsRuling())
            {
                using (var flagEffectList = (PooledList<NobleFleetStrengthBonusFlagEffect>)Membership.Location.Get<EntityFlags>().AppendAllFlagEffects<NobleFleetStrengthBonusFlagEffect>())
                {
                    for (int i = 0; i < flagEffectList.Count; i++)
                    {
                        Membership.AddModifier(flagEffectList[i].GetFleetStrengthModifier());
                    }
                }
            }
            using (var flagEffectList = (PooledList<FleetStrengthMultiplierFromLeadingHouseFlagEffect>)Fleet.FleetLeadingHouse.Get<EntityFlags>().AppendAllFlagEffects<FleetStrengthMultiplierFromLeadingHouseFlagEffect>())
            {
                for (int i = 0; i < flagEffectList.Count; i++)
                {
                    Membership.AddModifier(flagEffectList[i].GetFleetStrengthModifier());
                }
            }
        }
        /// <summary>
        /// Adds the per-house modifiers Membership holds for the house, plus those from the house's
        /// own flag effects, to the given list and returns that same list so GetModifiers can cast
        /// it back.
        /// </summary>
        private IList<IFleetStrengthModifier> AppendModifiers(House house, IList<IFleetStrengthModifier> modifierList)
        {
            Membership.AppendModifiers(house, modifierList);
            using (var flagEffectList = house.Get<EntityFlags>().GetAllFlagEffects<IHouseFleetStrengthFlagEffect>())
            {
                for (int i = 0; i < flagEffectList.Count; i++)
                {
                    modifierList.Add(flagEffectList[i].GetFleetStrengthModifier());
                }
            }
            return modifierList;
        }
        /// <summary>
        /// The caller owns the returned pooled list and must dispose it; every caller here does so
        /// with using.
        /// </summary>
        private PooledList<IFleetStrengthModifier> GetModifiers(House house)
        {
            return AppendModifiers(house, PooledList<IFleetStrengthModifier>.Get(100)) as PooledList<IFleetStrengthModifier>;
        }
    }
}
