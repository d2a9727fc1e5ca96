/*
 * Gives the consort of a ruling house's head a delayed claim to a council seat. On each pre-turn
 * event, the consort may qualify: the house rules, and the head's spouse belongs to this house, is
 * not on the council and is not ill. If so, a pending request for that consort and head is fetched
 * from the consort, or created on it. The request is ticked until it has aged one year and is then
 * submitted through the roles domain. A turned-down submission marks it refused for good. A debug
 * action makes the same submission at once under the same conditions.
 */
namespace Telmetra.StarDynasties.Engine
{
    using Telmetra.StarDynasties.Engine.Diagnostics;
    using Telmetra.StarDynasties.Engine.DomainComponentModel;
    using Telmetra.StarDynasties.Engine.HealthSys;
    using Telmetra.StarDynasties.Engine.Persistence;
    using Telmetra.StarDynasties.Engine.Simulation.Politics;
    using System.Collections.Generic;
    using System.Reflection;

    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    [AttachOnEnable(typeof(House))]
    [DetachOnDisable(true)]
    internal class ConsortCouncilMemberTraditionTrigger : HouseComponent, IPreTurnEventHandler, IDebugActionFactory
    {
        private PoliticsDom Politics;
        private RolesDom Roles;
        private PersonalDom Personal;
        private HealthDom Health;

        // When a consort marries the house of the King then they become a candidate for The Elite Council.  To preserve stability this naturally is not accepted immediately, but after 1 yr - assuming the consort, king and House of the king haven't fallen from grace completely.
        private class ConsortCouncilMemberPendingRequest : IPersistable
        {
            /// <summary>
            /// Identifies which head the request belongs to. One consort can hold a separate
            /// request, with its own count, for each head they have been the spouse of.
            /// </summary>
            [PersistableProperty]
            public Character Head { get; private set; }

            /// <summary>
            /// Holds both the age and the state: it counts up from 0 while pending, and -1 marks
            /// the request as refused.
            /// </summary>
            [PersistableField]
            private int NumTimesTicked;

            public ConsortCouncilMemberPendingRequest(Character head)
            {
                Head = head;
                NumTimesTicked = 0;
            }

            /// <summary>
            /// If YearsToTicks(1) returned Y, the request becomes mature on the turn its count
            /// reaches Y.
            /// </summary>
            public bool IsMature => NumTimesTicked >= TimeDom.YearsToTicks(1);
            /// <summary>
            /// Once refused, the count is -1, so IsMature is false and PreTurnEvent neither ticks
            /// nor resubmits this request.
            /// </summary>
            public bool IsRefused => NumTimesTicked == -1;

            public void Tick()
            { 
                // PreTurnEvent only ticks a request that is neither mature nor refused, so this
                // assert holds on that path.
                Error.Assert(NumTimesTicked != -1, "This request has already been refused and cannot be ticked");
                NumTimesTicked++;
            }

            public void Refused()
            {
                NumTimesTicked = -1;
            }
        }

        /// <summary>
        /// Domains are looked up once on attach, so PreTurnEvent and GetDebugActions depend on
        /// OnAttach having run first.
        /// </summary>
        public override void OnAttach()
        {
            Politics = Game.Domains.Get<PoliticsDom>();
            Roles = Game.Domains.Get<RolesDom>();
            Personal = Game.Domains.Get<PersonalDom>();
            Health = Game.Domains.Get<HealthDom>();
        }

        public void PreTurnEvent()
        {
            if (House.IsRuling())
            {
                Character houseHead = House.GetCurrentHead();
                Character consort = Personal.GetSpouse(houseHead);
                // If the head has no spouse, consort is null and the turn does nothing. The spouse
                // must also be counted as a member of this house.
                if (consort != null && consort.House == House && !Roles.IsCouncilMember(consort) && !consort.IsIll())
                {
                    ConsortCouncilMemberPendingRequest request = RetrieveOrCreatePendingCouncilMemberRequest(consort);
                    // With Y ticks per year, turns 1 to Y raise the count from 0 to Y. On turn Y+1
                    // the request is mature and is submitted instead of ticked.
                    if (!request.IsMature && !request.IsRefused)
                    {
                        request.Tick();
                    }
                    else if (request.IsMature && !Roles.ConsortCouncilMemberRequest.DoRequest(consort)) // it could have been turned down for other reasons)
                    {
                        // A false result refuses the request permanently. A true result leaves it
                        // mature, so it is submitted again on later turns while the consort still
                        // qualifies.
                        request.Refused();
                    }
                }
            }
        }

        public IEnumerable<DebugAction> GetDebugActions()
        {
            if (House.IsRuling())
            {
                Character houseHead = House.GetCurrentHead();
                Character consort = Personal.GetSpouse(houseHead);
                if (consort != null && consort.House == House && !Roles.IsCouncilMember(consort) && !consort.IsIll())
                {
                    // Skips the one-year wait and leaves the pending request untouched.
                    yield return new DebugAction("Roles: Trigger Consort Tradition", DebugVisibility.Internal, () => Roles.ConsortCouncilMemberRequest.DoRequest(consort));
                }
            }
        }

        private ConsortCouncilMemberPendingRequest RetrieveOrCreatePendingCouncilMemberRequest(Character consort)
        {
            // The requests live on the consort under a string key, and the list is created on
            // first use.
            PersistableList<ConsortCouncilMemberPendingRequest> pendingRequests = (PersistableList<ConsortCouncilMemberPendingRequest>)consort.GetAdditionalValue("CouncilMembershipPendingRequestsForThisConsort");
            if (pendingRequests == null)
            {
                pendingRequests = new PersistableList<ConsortCouncilMemberPendingRequest>();
                consort.SetAdditionalValue("CouncilMembershipPendingRequestsForThisConsort", pendingRequests);
            }

            // The head is found again as the consort's spouse rather than being passed in.
            Character houseHead = Game.Domains.Get<PersonalDom>().GetSpouse(consort);

            // Matches by head, so a newly married head starts a fresh request at zero while older
            // entries stay in the list.
            ConsortCouncilMemberPendingRequest pendingRequest = pendingRequests.Find(r => r.Head == houseHead);
            if (pendingRequest == null)
            {
                pendingRequest = new ConsortCouncilMemberPendingRequest(houseHead);
                pendingRequests.Add(pendingRequest);
            }
            return pendingRequest;
        }
    }
}
