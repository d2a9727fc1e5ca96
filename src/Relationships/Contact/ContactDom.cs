/*
 * Hosts the contact calculator as a game domain, offers on-demand contact calculation, and checks
 * or lists the contact levels stored on character relationships. Awake builds the calculator;
 * IntegrityCheck and CalculateContactLevel recompute levels with it, while DumpSortedContacts
 * reads only the stored values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;

namespace Telmetra.StarDynasties.Engine.Relationships.Contact
{
    class ContactDom : Domain
    {
        private RelationshipsDom RelationshipsDom;

        public ContactCalculator ContactCalculator { get; private set; }

        /// <summary>
        /// Building the calculator resolves its domains from Game.Domains, so they must be
        /// available when this domain wakes; ContactCalculator stays null until Awake runs.
        /// </summary>
        public override void Awake()
        {
            RelationshipsDom = Game.Domains.Get<RelationshipsDom>();
            ContactCalculator = new ContactCalculator(Game);
        }

        /// <summary>
        /// Only relationships in a living character's RelationshipList with a living target are
        /// compared. Each stored level is checked against a fresh CalculateContact result, with one
        /// failure per mismatch. Integrity levels other than Good and Exhaustive or above check
        /// nothing.
        /// </summary>
        public override void IntegrityCheck(Diagnostics.IntegrityReport integrityReport)
        {
            // Exhaustive recomputes every living pair; Good checks only one fixed pair of IDs to
            // keep the check cheap.
            if (integrityReport.IntegrityLevel >= IntegrityLevel.Exhaustive)
            {
                foreach (var c in Game.Galaxy.CharacterList)
                {
                    if (c.IsAlive())
                    {
                        foreach (var r in c.RelationshipList)
                        {
                            if (r.TargetCharacter.IsAlive())
                            {
                                var contactLevelFromRelationships = ContactCalculator.CalculateContact(c, r.TargetCharacter);
                                if (contactLevelFromRelationships != r.GetContactLevel())
                                    integrityReport.AddFailure("The contact from " + c + " to " + r.TargetCharacter + " was not updated correctly (should be " + contactLevelFromRelationships.ToString() + ", is " + r.GetContactLevel().ToString());
                            }
                        }
                    }
                }
            }
            else if (integrityReport.IntegrityLevel == IntegrityLevel.Good)
            {
                foreach (var c in Game.Galaxy.CharacterList)
                {
                    if (c.ID == 1986 && c.IsAlive())
                    {
                        foreach (var r in c.RelationshipList)
                        {
                            if (r.TargetCharacter.ID == 2364 && r.TargetCharacter.IsAlive())
                            {
                                var contactLevelFromRelationships = ContactCalculator.CalculateContact(c, r.TargetCharacter);
                                if (contactLevelFromRelationships != r.GetContactLevel())
                                    integrityReport.AddFailure("The contact from " + c + " to " + r.TargetCharacter + " was not updated correctly (should be " + contactLevelFromRelationships.ToString() + ", is " + r.GetContactLevel().ToString());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Always recomputes from current state, and never reads or updates the level stored on a
        /// relationship.
        /// </summary>
        public ContactLevel CalculateContactLevel(Character sourceCharacter, Character targetCharacter)
        {
            return ContactCalculator.CalculateContact(sourceCharacter, targetCharacter);
        }

        /// <summary>
        /// Living targets are listed from least to most stored contact; OrderBy is stable, so equal
        /// levels keep their RelationshipList order. The loop variable holds a relationship entry,
        /// whose target and stored level make up each line.
        /// </summary>
        internal string DumpSortedContacts(Character character)
        {
            var sb = new StringBuilder();
            sb.AppendLine("List of characters known by " + character + ", sorted by how much contact the latter has to each of them");
            sb.AppendLine();

            foreach (var targetCharacter in character.RelationshipList.Where(r => r.TargetCharacter.IsAlive()).OrderBy(r => r.GetContactLevel()))
            {
                sb.Append(targetCharacter.TargetCharacter.ToString() + " - " + targetCharacter.GetContactLevel().ToString());
                sb.Append(Environment.NewLine);
            }

            return sb.ToString();
        }
    }
}
