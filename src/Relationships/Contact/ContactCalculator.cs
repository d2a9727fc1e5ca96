/*
 * Derives how much contact one character has with another as a ContactLevel, by taking the
 * strongest of several floors and then nudging the result up or down. CalculateContact combines
 * three floors: a family-and-faction floor from GetContactLevelFromRelationships, a house floor
 * from either the same-house or the other-house rules, and a shared-location floor. It then
 * applies love, romance and awareness adjustments. The other-house path reads a static table
 * indexed by both house types and by a proximity tier that GetContactLevelFromHouseRelationship
 * picks from home systems, factions and leagues. Each instance resolves its domains once in its
 * constructor and keeps no other state between calls.
 */
using System;
using System.Linq;
using Telmetra.StarDynasties.Engine.DiplomacySys;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.RomanceSys;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys;

namespace Telmetra.StarDynasties.Engine.Relationships.Contact
{
    /// <summary>
    /// Results are directional: every rule looks at the observer (character) and the target
    /// separately, so CalculateContact(a, b) and CalculateContact(b, a) can differ. All arithmetic
    /// treats ContactLevel as consecutive integers ordered from Lowest up to Highest. A step of
    /// plus or minus one moves exactly one level, and every adjustment is clamped to that range.
    /// </summary>
    class ContactCalculator
    {
        /// <summary>
        /// Read only by the constructor; the methods use the cached domain fields instead.
        /// </summary>
        private readonly Game Game;
        private DiplomacyDom Diplomacy;
        /// <summary>
        /// Supplies the romantic-partner set that gives a one-level bonus in CalculateContact.
        /// </summary>
        private RomanceDom Romance;
        private ProximityDom Proximity;
        /// <summary>
        /// Answers council membership, which matters on both the same-house and the other-house
        /// paths.
        /// </summary>
        private RolesDom Roles;
        /// <summary>
        /// Decides close and normal kin, both for the relationship floor and for an observer's tie
        /// to its own house head.
        /// </summary>
        private KinshipDom Kinship;
        /// <summary>
        /// Supplies spouses, used for the top relationship tier and for a target's tie to its own
        /// house head.
        /// </summary>
        private PersonalDom Personal;

        /// <summary>
        /// Indexed [observer house type, target house type, proximity tier] and read only by
        /// GetContactLevelFromHouseRelationship. Tier 0 is the same home system and tier 1 the same
        /// faction. Tier 2 means the target side's proximity checker sees the observer's faction
        /// nearby, tier 3 the same league, tier 4 the checker sees the observer's league nearby,
        /// and tier 5 anything else. No cell is Highest, and in every row the level never rises as
        /// the tier grows.
        /// </summary>
        private static ContactLevel[, ,] MinContactByHouseRelationship;

        /// <summary>
        /// Table is not symmetric: the first index is the observing house's type and the second the
        /// target's, so swapping the pair can change the result (Archon to Noble at tier 0 is High,
        /// Noble to Archon at tier 0 is also High, but Noble to Ruling at tier 1 is Low
        /// while Ruling to Noble at tier 1 is Lowest).
        /// </summary>
        static ContactCalculator()
        {
            // Only tiers 0 to 5 are assigned and read; the casts from HouseType must land in 0 to
            // 3 or indexing throws.
            MinContactByHouseRelationship = new ContactLevel[4, 4, 10]; //house types, house types, proximity (0-5)

            //Ruling
            MinContactByHouseRelationship[(int)HouseType.Ruling, (int)HouseType.Ruling, 0] = ContactLevel.High;
            MinContactByHouseRelationship[(int)HouseType.Ruling, (int)HouseType.Ruling, 1] = ContactLevel.High;
            MinContactByHouseRelationship[(int)HouseType.Ruling, (int)HouseType.Ruling, 2] = ContactLevel.High;
            MinContactByHouseRelationship[(int)HouseType.Ruling, (int)HouseType.Ruling, 3] = ContactLevel.High;
            MinContactByHouseRelationship[(int)HouseType.Ruling, (int)HouseType.Ruling, 4] = ContactLevel.Medium;
            // This cell and Leading toward Ruling at tier 5 are the only tier-5 cells above
            // Lowest, so a ruling house keeps some contact with those two types at any distance
            // tier.
            MinContactByHouseRelationship[(int)HouseType.Ruling, (int)HouseType.Ruling, 5] = ContactLevel.Low;

            MinContactByHouseRelationship[(int)HouseType.Ruling, (int)HouseType.Leading, 0] = ContactLevel.High;
            MinContactByHouseRelationship[(int)HouseType.Ruling, (int)HouseType.Leading, 1] = ContactLevel.High;
            MinContactByHouseRelationship[(int)HouseType.Ruling, (int)HouseType.Leading, 2] = ContactLevel.High;
            MinContactByHouseRelationship[(int)HouseType.Ruling, (int)HouseType.Leading, 3] = ContactLevel.High;
            MinContactByHouseRelationship[(int)HouseType.Ruling, (int)HouseType.Leading, 4] = ContactLevel.Low;
            MinContactByHouseRelationship[(int)HouseType.Ruling, (int)HouseType.Leading, 5] = ContactLevel.Lowest;

            // Asymmetric with the Archon rows: a ruling house starts at Medium toward an Archon
            // house even at home, while an Archon house starts at High toward a ruling one.
            MinContactByHouseRelationship[(int)HouseType.Ruling, (int)HouseType.Archon, 0] = ContactLevel.Medium;
            MinContactByHouseRelationship[(int)HouseType.Ruling, (int)HouseType.Archon, 1] = ContactLevel.Medium;
            MinContactByHouseRelationship[(int)HouseType.Ruling, (int)HouseType.Archon, 2] = ContactLevel.Low;
            MinContactByHouseRelationship[(int)HouseType.Ruling, (int)HouseType.Archon, 3] = ContactLevel.Lowest;
            MinContactByHouseRelationship[(int)HouseType.Ruling, (int)HouseType.Archon, 4] = ContactLevel.Lowest;
            MinContactByHouseRelationship[(int)HouseType.Ruling, (int)HouseType.Archon, 5] = ContactLevel.Lowest;

            MinContactByHouseRelationship[(int)HouseType.Ruling, (int)HouseType.Noble, 0] = ContactLevel.Medium;
            // A Noble target is Lowest from every observer type beyond tier 0, so it only gets
            // table contact when sharing the home system, and GetContactLevelFromOtherHouse then
            // returns early.
            MinContactByHouseRelationship[(int)HouseType.Ruling, (int)HouseType.Noble, 1] = ContactLevel.Lowest;
            MinContactByHouseRelationship[(int)HouseType.Ruling, (int)HouseType.Noble, 2] = ContactLevel.Lowest;
            MinContactByHouseRelationship[(int)HouseType.Ruling, (int)HouseType.Noble, 3] = ContactLevel.Lowest;
            MinContactByHouseRelationship[(int)HouseType.Ruling, (int)HouseType.Noble, 4] = ContactLevel.Lowest;
            MinContactByHouseRelationship[(int)HouseType.Ruling, (int)HouseType.Noble, 5] = ContactLevel.Lowest;

            //Leading
            MinContactByHouseRelationship[(int)HouseType.Leading, (int)HouseType.Ruling, 0] = ContactLevel.High;
            MinContactByHouseRelationship[(int)HouseType.Leading, (int)HouseType.Ruling, 1] = ContactLevel.High;
            MinContactByHouseRelationship[(int)HouseType.Leading, (int)HouseType.Ruling, 2] = ContactLevel.High;
            MinContactByHouseRelationship[(int)HouseType.Leading, (int)HouseType.Ruling, 3] = ContactLevel.High;
            MinContactByHouseRelationship[(int)HouseType.Leading, (int)HouseType.Ruling, 4] = ContactLevel.Medium;
            MinContactByHouseRelationship[(int)HouseType.Leading, (int)HouseType.Ruling, 5] = ContactLevel.Low;

            MinContactByHouseRelationship[(int)HouseType.Leading, (int)HouseType.Leading, 0] = ContactLevel.High;
            MinContactByHouseRelationship[(int)HouseType.Leading, (int)HouseType.Leading, 1] = ContactLevel.High;
            MinContactByHouseRelationship[(int)HouseType.Leading, (int)HouseType.Leading, 2] = ContactLevel.High;
            MinContactByHouseRelationship[(int)HouseType.Leading, (int)HouseType.Leading, 3] = ContactLevel.High;
            MinContactByHouseRelationship[(int)HouseType.Leading, (int)HouseType.Leading, 4] = ContactLevel.Low;
            MinContactByHouseRelationship[(int)HouseType.Leading, (int)HouseType.Leading, 5] = ContactLevel.Lowest;

            // One level above Ruling toward Archon at tiers 0 to 3 (High, High, Medium, Low
            // against Medium, Medium, Low, Lowest).
            MinContactByHouseRelationship[(int)HouseType.Leading, (int)HouseType.Archon, 0] = ContactLevel.High;
            MinContactByHouseRelationship[(int)HouseType.Leading, (int)HouseType.Archon, 1] = ContactLevel.High;
            MinContactByHouseRelationship[(int)HouseType.Leading, (int)HouseType.Archon, 2] = ContactLevel.Medium;
            MinContactByHouseRelationship[(int)HouseType.Leading, (int)HouseType.Archon, 3] = ContactLevel.Low;
            MinContactByHouseRelationship[(int)HouseType.Leading, (int)HouseType.Archon, 4] = ContactLevel.Lowest;
            MinContactByHouseRelationship[(int)HouseType.Leading, (int)HouseType.Archon, 5] = ContactLevel.Lowest;

            MinContactByHouseRelationship[(int)HouseType.Leading, (int)HouseType.Noble, 0] = ContactLevel.Medium;
            MinContactByHouseRelationship[(int)HouseType.Leading, (int)HouseType.Noble, 1] = ContactLevel.Lowest;
            MinContactByHouseRelationship[(int)HouseType.Leading, (int)HouseType.Noble, 2] = ContactLevel.Lowest;
            MinContactByHouseRelationship[(int)HouseType.Leading, (int)HouseType.Noble, 3] = ContactLevel.Lowest;
            MinContactByHouseRelationship[(int)HouseType.Leading, (int)HouseType.Noble, 4] = ContactLevel.Lowest;
            MinContactByHouseRelationship[(int)HouseType.Leading, (int)HouseType.Noble, 5] = ContactLevel.Lowest;

            //Archon
            MinContactByHouseRelationship[(int)HouseType.Archon, (int)HouseType.Ruling, 0] = ContactLevel.High;
            MinContactByHouseRelationship[(int)HouseType.Archon, (int)HouseType.Ruling, 1] = ContactLevel.High;
            MinContactByHouseRelationship[(int)HouseType.Archon, (int)HouseType.Ruling, 2] = ContactLevel.Medium;
            // Archon toward Ruling holds Medium through tier 3, where Archon toward Leading has
            // already dropped to Low.
            MinContactByHouseRelationship[(int)HouseType.Archon, (int)HouseType.Ruling, 3] = ContactLevel.Medium;
            MinContactByHouseRelationship[(int)HouseType.Archon, (int)HouseType.Ruling, 4] = ContactLevel.Lowest;
            MinContactByHouseRelationship[(int)HouseType.Archon, (int)HouseType.Ruling, 5] = ContactLevel.Lowest;

            MinContactByHouseRelationship[(int)HouseType.Archon, (int)HouseType.Leading, 0] = ContactLevel.High;
            MinContactByHouseRelationship[(int)HouseType.Archon, (int)HouseType.Leading, 1] = ContactLevel.High;
            MinContactByHouseRelationship[(int)HouseType.Archon, (int)HouseType.Leading, 2] = ContactLevel.Medium;
            MinContactByHouseRelationship[(int)HouseType.Archon, (int)HouseType.Leading, 3] = ContactLevel.Low;
            MinContactByHouseRelationship[(int)HouseType.Archon, (int)HouseType.Leading, 4] = ContactLevel.Lowest;
            MinContactByHouseRelationship[(int)HouseType.Archon, (int)HouseType.Leading, 5] = ContactLevel.Lowest;

            MinContactByHouseRelationship[(int)HouseType.Archon, (int)HouseType.Archon, 0] = ContactLevel.Medium;
            MinContactByHouseRelationship[(int)HouseType.Archon, (int)HouseType.Archon, 1] = ContactLevel.Medium;
            MinContactByHouseRelationship[(int)HouseType.Archon, (int)HouseType.Archon, 2] = ContactLevel.Low;
            MinContactByHouseRelationship[(int)HouseType.Archon, (int)HouseType.Archon, 3] = ContactLevel.Lowest;
            MinContactByHouseRelationship[(int)HouseType.Archon, (int)HouseType.Archon, 4] = ContactLevel.Lowest;
            MinContactByHouseRelationship[(int)HouseType.Archon, (int)HouseType.Archon, 5] = ContactLevel.Lowest;

            MinContactByHouseRelationship[(int)HouseType.Archon, (int)HouseType.Noble, 0] = ContactLevel.High;
            MinContactByHouseRelationship[(int)HouseType.Archon, (int)HouseType.Noble, 1] = ContactLevel.Lowest;
            MinContactByHouseRelationship[(int)HouseType.Archon, (int)HouseType.Noble, 2] = ContactLevel.Lowest;
            MinContactByHouseRelationship[(int)HouseType.Archon, (int)HouseType.Noble, 3] = ContactLevel.Lowest;
            MinContactByHouseRelationship[(int)HouseType.Archon, (int)HouseType.Noble, 4] = ContactLevel.Lowest;
            MinContactByHouseRelationship[(int)HouseType.Archon, (int)HouseType.Noble, 5] = ContactLevel.Lowest;

            //Noble
            MinContactByHouseRelationship[(int)HouseType.Noble, (int)HouseType.Ruling, 0] = ContactLevel.High;
            MinContactByHouseRelationship[(int)HouseType.Noble, (int)HouseType.Ruling, 1] = ContactLevel.Low;
            MinContactByHouseRelationship[(int)HouseType.Noble, (int)HouseType.Ruling, 2] = ContactLevel.Low;
            MinContactByHouseRelationship[(int)HouseType.Noble, (int)HouseType.Ruling, 3] = ContactLevel.Low;
            MinContactByHouseRelationship[(int)HouseType.Noble, (int)HouseType.Ruling, 4] = ContactLevel.Lowest;
            MinContactByHouseRelationship[(int)HouseType.Noble, (int)HouseType.Ruling, 5] = ContactLevel.Lowest;

            MinContactByHouseRelationship[(int)HouseType.Noble, (int)HouseType.Leading, 0] = ContactLevel.High;
            MinContactByHouseRelationship[(int)HouseType.Noble, (int)HouseType.Leading, 1] = ContactLevel.Low;
            MinContactByHouseRelationship[(int)HouseType.Noble, (int)HouseType.Leading, 2] = ContactLevel.Low;
            MinContactByHouseRelationship[(int)HouseType.Noble, (int)HouseType.Leading, 3] = ContactLevel.Lowest;
            MinContactByHouseRelationship[(int)HouseType.Noble, (int)HouseType.Leading, 4] = ContactLevel.Lowest;
            MinContactByHouseRelationship[(int)HouseType.Noble, (int)HouseType.Leading, 5] = ContactLevel.Lowest;

            MinContactByHouseRelationship[(int)HouseType.Noble, (int)HouseType.Archon, 0] = ContactLevel.High;
            MinContactByHouseRelationship[(int)HouseType.Noble, (int)HouseType.Archon, 1] = ContactLevel.Low;
            MinContactByHouseRelationship[(int)HouseType.Noble, (int)HouseType.Archon, 2] = ContactLevel.Lowest;
            MinContactByHouseRelationship[(int)HouseType.Noble, (int)HouseType.Archon, 3] = ContactLevel.Lowest;
            MinContactByHouseRelationship[(int)HouseType.Noble, (int)HouseType.Archon, 4] = ContactLevel.Lowest;
            MinContactByHouseRelationship[(int)HouseType.Noble, (int)HouseType.Archon, 5] = ContactLevel.Lowest;

            MinContactByHouseRelationship[(int)HouseType.Noble, (int)HouseType.Noble, 0] = ContactLevel.Medium;
            MinContactByHouseRelationship[(int)HouseType.Noble, (int)HouseType.Noble, 1] = ContactLevel.Lowest;
            MinContactByHouseRelationship[(int)HouseType.Noble, (int)HouseType.Noble, 2] = ContactLevel.Lowest;
            MinContactByHouseRelationship[(int)HouseType.Noble, (int)HouseType.Noble, 3] = ContactLevel.Lowest;
            MinContactByHouseRelationship[(int)HouseType.Noble, (int)HouseType.Noble, 4] = ContactLevel.Lowest;
            MinContactByHouseRelationship[(int)HouseType.Noble, (int)HouseType.Noble, 5] = ContactLevel.Lowest;
        }

        /// <summary>
        /// Resolves the domains once, so the calculator has to be created after those domains are
        /// registered with the game; every later call reuses the same references.
        /// </summary>
        public ContactCalculator(Game game)
        {
            Game = game;
            Diplomacy = Game.Domains.Get<DiplomacyDom>();
            Romance = Game.Domains.Get<RomanceDom>();
            Proximity = Game.Domains.Get<ProximityDom>();
            Roles = Game.Domains.Get<RolesDom>();
            Kinship = Game.Domains.Get<KinshipDom>();
            Personal = Game.Domains.Get<PersonalDom>();
        }

        /// <summary>
        /// Floors are combined with Math.Max so the strongest reason wins. Two separate +1 bonuses,
        /// for love and for romantic partnership, can stack up to Highest. The awareness penalty
        /// comes last, so it applies even to a Highest result. Example: close kin in the same
        /// faction give Medium, an other-house Low and a shared location Low leave Medium, being in
        /// love raises it to High, and a target unaware of the observer drops it back to Medium.
        /// </summary>
        public ContactLevel CalculateContact(Character character, Character targetCharacter)
        {
            ContactLevel minContact = ContactLevel.Lowest;

            minContact = GetContactLevelFromRelationships(character, targetCharacter);
            
            // The house floor counts only when both characters belong to a house; otherwise only
            // the relationship and location floors decide.
            if (character.House != null && targetCharacter.House != null)
            {
                ContactLevel houseContact;

                // The same house reference picks the in-house rules, which yield only Low, Medium
                // or High; two different houses go through the type table.
                if (character.House == targetCharacter.House)
                    houseContact = GetContactLevelFromSameHouse(character, targetCharacter);
                else
                    houseContact = GetContactLevelFromOtherHouse(character, targetCharacter);
                minContact = (ContactLevel)Math.Max((int)minContact, (int)houseContact);
            }

            // The null check stops two characters without a location from counting as co-located;
            // sharing a real location guarantees at least Low.
            if (character.Location == targetCharacter.Location && character.Location != null)
                minContact = (ContactLevel)Math.Max((int)minContact, (int)ContactLevel.Low);

            // Skipped at Highest, since the capped increment could not change anything.
            if (minContact < ContactLevel.Highest)
            {
                //If in love
                var love = character.Get<Love>();
                // Love is read from the observer's own component, so it counts only when the
                // observer loves the target, not the reverse.
                if (love != null && love.LovedCharacter == targetCharacter)
                    minContact = (ContactLevel)Math.Min((int)minContact + 1, (int)ContactLevel.Highest);
            }

            if (minContact < ContactLevel.Highest)
            {
                //If I have a powerful crush on this person
                using (var romanticPartners = Romance.GetRomanticPartners(character))
                {
                    // Adds a level on top of any love bonus, so a Medium can reach Highest when
                    // both apply.
                    if (romanticPartners.Contains(targetCharacter))
                        minContact = (ContactLevel)Math.Min((int)minContact + 1, (int)ContactLevel.Highest);
                }
            }

            // Checked from the target's side, so only the target not knowing the observer costs a
            // level; the result is floored at Lowest.
            if (!targetCharacter.IsAwareOf(character)) //If they don't know me
                minContact = (ContactLevel)Math.Max((int)ContactLevel.Lowest, (int)minContact - 1); //bad contact

            return minContact;
        }

        /// <summary>
        /// Family ties set a starting level, then a faction penalty can lower it; a starting Lowest
        /// is returned unchanged. Example: close kin in different factions share no league and the
        /// target-side checker does not see the observer's faction. They lose two levels, Medium to
        /// Lowest, or only one, Medium to Low, if the checker sees the observer's league.
        /// </summary>
        private ContactLevel GetContactLevelFromRelationships(Character character, Character targetCharacter)
        {
            ContactLevel minContact;

            // Spouse, or parent or child in either direction, gives Highest; this is tested first
            // so the strongest tie wins.
            if (Personal.GetSpouse(character) == targetCharacter || character.Father == targetCharacter || character.Mother == targetCharacter || character == targetCharacter.Father || character == targetCharacter.Mother)
                minContact = ContactLevel.Highest;
            else if (character.Father != null && character.Father == targetCharacter.Father && character.Mother != null && character.Mother == targetCharacter.Mother)
                minContact = ContactLevel.High;
            else if (Kinship.AreCloseKin(character, targetCharacter))
                minContact = ContactLevel.Medium;
            else if (Kinship.AreNormalKin(character, targetCharacter))
                minContact = ContactLevel.Low;
            else
                minContact = ContactLevel.Lowest;

            if (minContact != ContactLevel.Lowest) //no need to penalize those with no bonus to start with
            {
                var faction = character.GetFaction();
                var targetFaction = targetCharacter.GetFaction();
                // A missing faction on either side costs two levels, so even a spouse drops from
                // Highest to Medium.
                if (faction == null || targetFaction == null)
                    minContact = (ContactLevel)Math.Max((int)ContactLevel.Lowest, (int)minContact - 2);
                else if (faction != targetFaction)
                {
                    //Penalty if they belong to diff factions with diff proximity
                    var targetHouse = targetCharacter.House;
                    var targetHouseType = targetHouse.GetHouseType();
                    IProximityChecker houseProximity;
                    // The object that judges nearness depends on the target's house type: the
                    // target faction's league for Archon houses, the target faction for Leading
                    // houses, and the target house's home system otherwise.
                    // GetContactLevelFromHouseRelationship makes the same choice.
                    if (targetHouseType == HouseType.Archon)
                        houseProximity = targetFaction.League.Get<IProximityChecker>();
                    else if (targetHouseType == HouseType.Leading)
                        houseProximity = targetFaction.Get<IProximityChecker>();
                    else
                        houseProximity = targetHouse.HomeSystem.Get<IProximityChecker>();

                    // Different factions cost nothing while the target-side checker sees the
                    // observer's faction nearby.
                    if (!houseProximity.IsNearbyTo(faction))
                    {
                        if (faction.League == null || faction.League != targetFaction.League) //no penalty for being in the same league
                        {
                            // An observer without a league fails this test and takes the two-level
                            // branch.
                            if (faction.League != null && houseProximity.IsNearbyTo(faction.League))
                                minContact = (ContactLevel)Math.Max((int)ContactLevel.Lowest, (int)minContact - 1); //reduce contact by extra one level if they are far away but the other person is a member of a league/respects it
                            else
                                minContact = (ContactLevel)Math.Max((int)ContactLevel.Lowest, (int)minContact - 2); //reduce contact by extra two levels if they are far away
                        }
                    }
                }
            }

            return minContact;
        }

        /// <summary>
        /// A house head is High with other heads and with council members. Other members are High
        /// only toward the head, because Roles is consulted only when the observer is the head.
        /// Everyone else gets Medium when co-located and Low otherwise, so this path never returns
        /// Lowest or Highest.
        /// </summary>
        private ContactLevel GetContactLevelFromSameHouse(Character character, Character targetCharacter)
        {
            if (character.IsHead())
            {
                if (targetCharacter.IsHead() || Roles.IsCouncilMember(targetCharacter))
                    return ContactLevel.High;
                else if (character.Location == targetCharacter.Location)
                    return ContactLevel.Medium;
                else
                    return ContactLevel.Low;
            }
            else
            {
                if (targetCharacter.IsHead())
                    return ContactLevel.High;
                else if (character.Location == targetCharacter.Location)
                    return ContactLevel.Medium;
                else
                    return ContactLevel.Low;
            }
        }

        /// <summary>
        /// Starts from the house-type table and, unless that gave Lowest, adjusts for each side's
        /// standing in its house. An ordinary observer not close kin to its own head loses one
        /// level, a non-head target loses one or two, and a head target gains one if the observer's
        /// house has an ambassador at the target's house. Example: two Ruling houses sharing a home
        /// system start at High. An unrelated ordinary observer makes it Medium, and an ordinary
        /// target with no tie to its head makes it Lowest.
        /// </summary>
        private ContactLevel GetContactLevelFromOtherHouse(Character character, Character targetCharacter)
        {
            ContactLevel contactLevel = GetContactLevelFromHouseRelationship(character.House, targetCharacter.House);
            // A Lowest base skips every adjustment, including the ambassador bonus, so that
            // contact is never raised here.
            if (contactLevel != ContactLevel.Lowest)
            {
                // Heads and council members keep the full base level on the observer side.
                if (!character.IsHead() && !Roles.IsCouncilMember(character))
                {
                    // A house with no legal head is treated the same as an observer who is not
                    // close kin to it.
                    if (character.House.LegalHead == null || !Kinship.AreCloseKin(character, character.House.LegalHead))
                        contactLevel = (ContactLevel)Math.Max((int)ContactLevel.Lowest, (int)contactLevel - 1);
                }

                if (!targetCharacter.IsHead())
                {
                    // A target hosted by the observer's house loses one level, the same as a
                    // target who is a child or spouse of its own house's head; anyone else loses
                    // two.
                    if (targetCharacter.Get<Simulation.Core.CharacterCore>().HostingHouse == character.House)
                        contactLevel = (ContactLevel)Math.Max((int)ContactLevel.Lowest, (int)contactLevel - 1);
                    else
                    {
                        if (targetCharacter.House.LegalHead != null && (targetCharacter.Mother == targetCharacter.House.LegalHead || targetCharacter.Father == targetCharacter.House.LegalHead || Personal.GetSpouse(targetCharacter) == targetCharacter.House.LegalHead))
                            contactLevel = (ContactLevel)Math.Max((int)ContactLevel.Lowest, (int)contactLevel - 1);
                        else
                            contactLevel = (ContactLevel)Math.Max((int)ContactLevel.Lowest, (int)contactLevel - 2);
                    }
                }
                else
                {
                    // The bonus is capped one below Highest, and no table cell is Highest, so this
                    // method never returns more than High.
                    if (character.House.Get<HouseDiplomacy>().HasSentAmbassadorTo(targetCharacter.House))
                        contactLevel = (ContactLevel)Math.Min((int)ContactLevel.Highest - 1, (int)contactLevel + 1);
                }
            }
            return contactLevel;
        }

        /// <summary>
        /// Picks a proximity tier for the two houses and reads the table cell for their types.
        /// Tiers are tried from closest to farthest and the first match wins, so houses in the same
        /// league that are also nearby get tier 2, not 3. A null home system on either side returns
        /// Lowest before any house type is read.
        /// </summary>
        private ContactLevel GetContactLevelFromHouseRelationship(House house, House targetHouse)
        {
            if (house.HomeSystem != null && targetHouse.HomeSystem != null)
            {
                var houseType = house.GetHouseType();
                var targetHouseType = targetHouse.GetHouseType();
                if (house.HomeSystem == targetHouse.HomeSystem) //at home with them
                    return MinContactByHouseRelationship[(int)houseType, (int)targetHouseType, 0];

                // Factions come from the houses' home systems, not from any character; a null
                // faction on either side skips straight to tier 5.
                var faction = house.HomeSystem.Faction;
                var targetFaction = targetHouse.HomeSystem.Faction;
                if (faction != null && targetFaction != null)
                {
                    if (faction == targetFaction)
                        return MinContactByHouseRelationship[(int)houseType, (int)targetHouseType, 1];

                    IProximityChecker houseProximity;
                    if (targetHouseType == HouseType.Archon)
                        houseProximity = targetFaction.League.Get<IProximityChecker>();
                    else if (targetHouseType == HouseType.Leading)
                        houseProximity = targetFaction.Get<IProximityChecker>();
                    else
                        houseProximity = targetHouse.HomeSystem.Get<IProximityChecker>();

                    // Nearness is judged by the target side's checker against the observer's
                    // faction, so swapping the houses can change the tier.
                    if (houseProximity.IsNearbyTo(faction))
                        return MinContactByHouseRelationship[(int)houseType, (int)targetHouseType, 2];

                    // Tiers 3 and 4 need the observer's home faction to have a league; without
                    // one, a distant pair falls to tier 5.
                    if (faction.League != null)
                    {
                        // Example: a Ruling observer and a Leading target in different, non-nearby
                        // factions of the same league hit tier 3 and read High; if only the
                        // observer's league is seen nearby, they hit tier 4 and read Low.
                        if (faction.League == targetFaction.League)
                            return MinContactByHouseRelationship[(int)houseType, (int)targetHouseType, 3];
                        else if (houseProximity.IsNearbyTo(faction.League))
                            return MinContactByHouseRelationship[(int)houseType, (int)targetHouseType, 4];
                    }
                }

                return MinContactByHouseRelationship[(int)houseType, (int)targetHouseType, 5];
            }
            return ContactLevel.Lowest;
        }
    }
}
