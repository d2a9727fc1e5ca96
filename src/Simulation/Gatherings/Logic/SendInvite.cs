/*
 * Invites a house to a gathering as a story decision made by the house's current head. Invite
 * makes the head aware of the host and the honored characters, opens an update, and adds the guest
 * list for player heads. A "was invited" emotion is added only when the invite was unexpected, and
 * the update is then closed as a decision with accept and refuse choices. The result is read from
 * a local flag set by the chosen callback. On refusal, RefuseInvite emits a second update whose
 * emotions and social status event depend on whether the refusing head was one of the honored
 * characters.
 */
using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using Telmetra.StarDynasties.Engine.Simulation.Visibility;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings.Logic {
    class SendInvite {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SendInvite));

        private readonly Game Game;
        private readonly EmotionDom EmotionDom;
        private readonly SocialStatusDom SocialStatusDom;
        private readonly VisibilityDom VisibilityDom;
        private readonly GatheringsDom GatheringsDom;

        /// <summary>
        /// Holds two weights, as many as the choices Invite adds. The first is a Heaviside over
        /// 0.25 plus mutual approval with the host, kinship, half of whether the host is the
        /// actor's master, and half of the average approval of the honored characters. The second
        /// is a constant 0.00001, which stays tiny but nonzero.
        /// </summary>
        private List<ICalculationNode> RulerResponseToInviteDecisionWeights;

        public SendInvite(Game game) {
            Game = game;
            EmotionDom = Game.Domains.Get<EmotionDom>();
            SocialStatusDom = Game.Domains.Get<SocialStatusDom>();
            VisibilityDom = Game.Domains.Get<VisibilityDom>();
            GatheringsDom = Game.Domains.Get<GatheringsDom>();

            RulerResponseToInviteDecisionWeights = new List<ICalculationNode> {
                new Heaviside(
                    new Sum(
                        .25f,
                        new AdjSumMutualApprovals(Game, "Actor", "Host"),
                        new AdjKinshipFactor(Game, "Actor", "Host", false),
                        new Multiply(
                            .5f,
                            new IsMasterOfCalc(Game, "Host", "Actor")
                        ),
                        new Multiply(
                            .5f,
                            new AdjAvgApprovalTo(Game, "Actor", "Honored")
                        )
                    )
                ),
                new ConstantValue(.00001f)
            };
        }

        public bool Invite(Gathering gathering, House house) {
            // The decision and the emotions go to the house's current head, not to the house
            // itself.
            var trueHead = house.GetCurrentHead();

            // The head is made aware of the host and every honored character before the update
            // that names them is built.
            VisibilityDom.EnsureAwarenessOf(trueHead, gathering.Host);
            VisibilityDom.EnsureAwarenessOf(trueHead, gathering.HonoredCharacterList);

            var update = Game.Events.OpenUpdate("Gatherings.InviteResponseDecisionUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            update.SetLocation(gathering.HostingHouse.HomeSystem);
            update.AddRelatedCharacter(gathering.Host, "Host");
            update.SetParameter("Occasion", gathering.Occasion);

            // Only player heads get a computed guest list and the "ShowGuests" description. For AI
            // heads this step is skipped.
            if(trueHead.IsPlayerCharacter()) {
                var guestCharacterList = new PersistableList<Character>();
                GatheringsDom.ChooseGuests.AppendGuests(house, guestCharacterList);
                Log.Debug("Guests of " + house + ": " + guestCharacterList.ToSeriesSentencePart());
                update.AddDescription("ShowGuests");
                update.SetParameter("GuestList", guestCharacterList);
            }

            // Don't be glad about being invited if the invite was expected
            if (!gathering.ExpectedHouseList.Contains(house)) {
                EmotionDom.AddEventEmotion(
                    update,
                    "Gatherings.WasInvitedEmotion",
                    trueHead,
                    ResponsibleParty.Solely(gathering.Host, 1.0f),
                    1.0f);
            }

            // The RefList binds "Host" and "Honored" to the names that the weight calculations
            // read.
            var decision = new Decision(trueHead, RulerResponseToInviteDecisionWeights,
                new RefList { { "Host", gathering.Host }, { "Honored", gathering.HonoredCharacterList } } ) ;
            bool accepted = false;
            // Both callbacks only set the local flag. If neither has run when CloseAsDecision
            // returns, accepted stays false and the invite is treated as refused.
            decision.AddChoice(new DecisionChoice(Game, "Gatherings.AcceptInviteChoice", () => accepted = true));
            decision.AddChoice(new DecisionChoice(Game, "Gatherings.RefuseInviteChoice", () => accepted = false));
            Game.Events.CloseAsDecision(update, decision);
            if (!accepted) {
                RefuseInvite(gathering, house);
            }
            return accepted;
        }

        /// <summary>
        /// Reports a refusal. If the refusing head is among the honored characters, the host gains
        /// a social status event and an emotion blaming the head. Otherwise the honored characters,
        /// and the host when not honored, get an emotion blaming the head.
        /// </summary>
        private void RefuseInvite(Gathering gathering, House house) {
            var head = house.GetCurrentHead();
            var update = Game.Events.OpenUpdate("Gatherings.RefusedInviteUpdate", defaultChildAbstraction: StoryAbstraction.TightDependent);
            update.SetLocation(gathering.HostingHouse.HomeSystem);
            update.AddRelatedCharacter(head, MinimumImportance.Highest, "Ruler");
            update.AddRelatedCharacter(gathering.Host, MinimumImportance.Highest, "Host");
            update.SetParameter("Occasion", gathering.Occasion);
            if(gathering.HonoredCharacterList.Contains(head)) {
                SocialStatusDom.AddEvent("Gatherings.HonoredRefusedInviteEvent", update, gathering.Host);
                EmotionDom.AddEventEmotion(
                    update,
                    "Gatherings.HonoredRefusedInviteEmotion",
                    gathering.Host,
                    ResponsibleParty.Solely(head, 1.0f));
            } else {
                if (!gathering.HonoredCharacterList.Contains(gathering.Host)) {
                    // Multiple emotions about the same event for each host/honored is distracting (and sadly not helpful) with respect to associating
                    // feelings, so don't have emotion with both the host and the honored      
                    EmotionDom.AddEventEmotion(
                        update,
                        "Gatherings.RulerRefusedInviteEmotion",
                        gathering.Host,
                        ResponsibleParty.Solely(head, 1.0f));
                }
                // This emotion goes to every honored character even when the host is one of them,
                // so a host who is also honored gets it only once, through this call.
                EmotionDom.AddEventEmotion(
                    update,
                    "Gatherings.RulerRefusedInviteEmotion",
                    gathering.HonoredCharacterList,
                    ResponsibleParty.Solely(head, 1.0f));
            }
            // The update is closed as a plain update, not as a decision, because the refusal
            // involves no further choice.
            Game.Events.CloseUpdate(update);
        }
    }
}
