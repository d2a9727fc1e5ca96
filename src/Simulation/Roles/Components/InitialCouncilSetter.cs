/*
 * Seats an initial council for every enabled ruling house other than the player's, once the player
 * house has been chosen. The component subscribes to the player-house-changed event on start; the
 * first such event walks the galaxy's houses, fills each qualifying council and then detaches, so
 * the work happens once. Filling a council clears any existing seats, gives the head's spouse
 * their best-suited role, and then gives each remaining role to the most skilled adult member not
 * yet seated.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using log4net;
using Telmetra.StarDynasties.Engine.Roles;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Roles.Components
{
    /// <summary>
    /// After all the player settings are done and the Player House has been set, then we want to set all the councils of all the house.
    /// So listen for the Player House setting, and then set all the councils after it's done.
    /// </summary>
    [AttachOnCreate(typeof(Galaxy))]
    class InitialCouncilSetter :
        GalaxyComponent,
        IEntityEventSubscriber<PlayerHouseChangedEventArgs>
    {
        public override void OnStart()
        {
            base.OnStart();
            Game.Domains.Get<CoreDom>().PlayerManagement.PlayerHouseChangedEvent.Subscribe(this);
        }

        void IEntityEventSubscriber<PlayerHouseChangedEventArgs>.HandleEvent(Entity entity, PlayerHouseChangedEventArgs eventArgs)
        {
            IList<House> houses = Game.Galaxy.HouseList;
            for (int i = 0; i < houses.Count; i++)
            {
                if (houses[i].IsEnabled && houses[i].IsRuling() && !houses[i].IsPlayerHouse())
                {
                    SetCouncil(houses[i]);
                }
            }
            // Detaching after the first event keeps later player-house changes from reseating
            // councils.
            Detach();
        }
        private static readonly ILog Log = LogManager.GetLogger(typeof(InitialCouncilSetter));

        private void SetCouncil(House rulingHouse)
        {
            Character head = rulingHouse.GetCurrentHead();
            RolesDom rolesDom = Game.Domains.Get<RolesDom>();
            // A council seated while the galaxy aged is vacated first, so no one keeps an old seat
            // beside the new one.
            IList<HouseRole> roles = RolesDom.GetRoles();
            foreach (HouseRole role in roles)
            {
                Character councilMember = rolesDom.GetCouncilMember(rulingHouse, role);
                if (councilMember != null)
                {
                    // The sitting member's role is cleared by the head before the seat itself is
                    // emptied.
                    rolesDom.SetRole(councilMember, head, null);
                    rolesDom.SetCouncilMember(rulingHouse, null, role);
                }
            }
            Character spouse = Game.Domains.Get<PersonalDom>().GetSpouse(head);
            // Administration is only a placeholder: it is read only when a spouse exists, and by
            // then it has been replaced with the spouse's best role.
            HouseRole spouseRole = HouseRole.Administration;
            if (spouse != null)
            {
                spouseRole = rolesDom.GetBestRoleForSkillset(spouse); //sets role to best role instead of administration
                rolesDom.SetRole(spouse, head, spouseRole);
                rolesDom.SetCouncilMember(rulingHouse, spouse, spouseRole);
            }
            // Chosen members are removed from this pooled list so each character fills at most one
            // seat; the using block returns the list.
            using (PooledList<Character> adultMembers = rulingHouse.LivingMemberList.ToPooledList())
            { 
                for (int i = 0; i < roles.Count; i++)
                {
                    // With a spouse seated in, say, Administration, that role is skipped here and
                    // the other roles go to members.
                    if (spouse == null || spouseRole != roles[i]) //leaves out best role for spouse if spouse is represented on the council
                    {
                        // When the candidate list runs out the method returns early, leaving later
                        // roles unfilled; the using block still disposes the list.
                        if (adultMembers.Count == 0)
                        {
                            return;
                        }
                        Character bestCharacter = null;
                        // Starting at float.MinValue lets the first eligible adult win even with a
                        // negative skill, and the strict comparison keeps the earlier member on
                        // ties, so skills 5, 8, 8 pick the second member.
                        float bestScore = float.MinValue;
                        for (int j = 0; j < adultMembers.Count; j++)
                        {
                            // The head and spouse stay in the list but are never chosen.
                            if (adultMembers[j] == head)
                            {
                                continue;
                            }
                            if (adultMembers[j] == spouse)
                            {
                                continue;
                            }
                            // Non-adults are skipped but not removed, so they keep the list from
                            // becoming empty.
                            if (adultMembers[j].IsAdult())
                            {
                                Telmetra.StarDynasties.Engine.Roles.CharacterRoles roleSkills = adultMembers[j].Get<Telmetra.StarDynasties.Engine.Roles.CharacterRoles>();
                                if (roleSkills != null)
                                {
                                    float score = roleSkills.GetSkillLevel(roles[i]);
                                    if (score > bestScore)
                                    {
                                        bestScore = score;
                                        bestCharacter = adultMembers[j];
                                    }
                                }
                            }
                        }
                        // If no eligible adult is found, the role is left empty and the loop moves
                        // on.
                        if (bestCharacter != null)
                        {
                            rolesDom.SetRole(bestCharacter, head, roles[i]);
                            rolesDom.SetCouncilMember(rulingHouse, bestCharacter, roles[i]);
                            // Removing the winner stops them being picked again for a later role.
                            adultMembers.Remove(bestCharacter);
                        }
                    }
                }
            }
        }
    }
}
