/*
 * Chooses what one character should ask of another in a negotiation, and predicts or decides how
 * the other side answers a given request, demand or threat. Each decision scores the candidate
 * requests, responses and threats that the negotiable factories produce. Each character's utility
 * is its own value plus the other side's value times a relationship multiplier. The public entry
 * points build the candidate lists and precompute per-candidate value lists that run parallel to
 * them by index. They pass both into a private chain: GetBestRequest, GetBestRequestOrDemand, then
 * GetBestResponse or GetBestThreat, down to GetBestOutcome or GetBestThreatResponse. Afterwards
 * every candidate is handed to DisposeContentsAndClear except the chosen ones, which are removed
 * from their lists first so the caller still holds them.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using log4net;

namespace Telmetra.StarDynasties.Engine.Simulation.Negotiation
{
    /// <summary>
    /// Throughout, a Q suffix marks a value computed for the requester and an S suffix a value
    /// computed for the responder. relQMul and relSMul are the requester's and the responder's
    /// relationship multipliers towards each other.
    /// </summary>
    internal class NegotiationAnalyzer
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(NegotiationAnalyzer));

        /// <summary>
        /// Scales the whole approval-plus-kinship sum in GetRelationshipMultiplier. Kinship is
        /// scaled by KinshipValueMultiplier first, so it counts 0.4 × 0.4 = 0.16 per unit against
        /// 0.4 per unit of approval.
        /// </summary>
        private const float RelationshipValueMultiplier = 0.4f;
        private const float KinshipValueMultiplier = 0.4f;

        /// <summary>
        /// Used only as the default for the isTraceDebugEnabled parameters, so trace logging and
        /// visualizer output happen only when a caller passes true explicitly.
        /// </summary>
        private const bool IsTraceDebugEnabled = false;

        /// <summary>
        /// Domains are looked up once here and reused for every evaluation; Game itself is kept for
        /// the tutorial lock checks in the list builders.
        /// </summary>
        private readonly Game Game;
        private readonly NegotiationDom NegotiationDom;
        private readonly RelationshipsDom RelationshipsDom;
        private readonly KinshipDom KinshipDom;
        private readonly MoralityDom MoralityDom;

        /// <summary>
        /// Game must be assigned before the domain lookups that read Game.Domains.
        /// </summary>
        public NegotiationAnalyzer(Game game)
        {
            Game = game;
            NegotiationDom = Game.Domains.Get<NegotiationDom>();
            RelationshipsDom = Game.Domains.Get<RelationshipsDom>();
            KinshipDom = Game.Domains.Get<KinshipDom>();
            MoralityDom = game.Domains.Get<MoralityDom>();
        }

        /// <summary>
        /// Picks the request with the highest expected requester utility, along with the response
        /// or threat expected with it. The outputs keep their defaults (null, Refuse, Uncertain)
        /// when no candidate request scores above zero. Returned negotiables are taken out of the
        /// pooled lists before the others are disposed, so the caller owns request and
        /// responseOrThreat afterwards.
        /// </summary>
        public void FindTradeOrDemand(Character requester,
            Character responder,
            out Negotiable request,
            out Negotiable responseOrThreat,
            out ResponseType responseType,
            out ExpectedResponseOutcome outcome,
            bool isTraceDebugEnabled = IsTraceDebugEnabled)
        {
            // These defaults are what the caller gets when the request list is empty or when
            // GetBestRequest never finds a positive score, because it only overwrites the ref
            // parameters on a strictly better candidate.
            request = null;
            responseOrThreat = null;
            responseType = ResponseType.Refuse;
            outcome = ExpectedResponseOutcome.Uncertain;

            if (isTraceDebugEnabled && Log.IsDebugEnabled)
            {
                Log.Debug("Searching for a request that " + requester + " can make to " + responder);
            }

            // Offers are only generated when the responder is the player character, and favour
            // requests are never generated here; GetBestRequestOrDemand can still turn a plain
            // request into a favour request.
            using (PooledList<Negotiable> requestList = GetRequests(requester, responder, responder.IsPlayerCharacter(), false))
            {
                // With no candidate requests, the response and threat lists are never built and
                // the method falls through with its defaults.
                if (requestList.Count > 0)
                {
                    using (PooledList<Negotiable> responseList = GetResponses(requester, responder))
                    {
                        using (PooledList<Negotiable> threatList = GetThreats(requester, responder))
                        {
                            // The eight value lists are computed once and shared by every request
                            // in the loop, which avoids re-evaluating each response and threat per
                            // request. Entry i of each list belongs to responseList[i] or
                            // threatList[i], so the negotiable lists must not change order until
                            // the search is done.
                            using (PooledList<float> reqQ = GetAcceptValue(requester, responseList))
                            {
                                using (PooledList<float> reqS = GetAcceptValue(responder, responseList))
                                {
                                    using (PooledList<float> refuseReqQ = GetRefuseValue(requester, responseList))
                                    {
                                        using (PooledList<float> refuseReqS = GetRefuseValue(responder, responseList))
                                        {
                                            using (PooledList<float> makeThreatQ = GetMakeThreatValue(requester, threatList))
                                            {
                                                using (PooledList<float> makeThreatS = GetMakeThreatValue(responder, threatList))
                                                {
                                                    using (PooledList<float> doThreatQ = GetDoThreatValue(requester, threatList))
                                                    {
                                                        using (PooledList<float> doThreatS = GetDoThreatValue(responder, threatList))
                                                        {
                                                            if (isTraceDebugEnabled && Log.IsDebugEnabled)
                                                            {
                                                                Log.Debug("Found " + requestList.Count + " possible requests, " + responseList.Count + " possible responses, and " + threatList.Count + " possible threats (before checking compatibility)");
                                                            }

                                                            // The two multipliers are not symmetric: each one
                                                            // reads approval and kinship from the first
                                                            // character towards the second.
                                                            float relQMul = GetRelationshipMultiplier(requester, responder);
                                                            float relSMul = GetRelationshipMultiplier(responder, requester);

                                                            // The response-side lists are passed as the
                                                            // resQ/resS/refuseResQ/refuseResS parameters; the
                                                            // local names reqQ and reqS here hold response
                                                            // values, not request values.
                                                            GetBestRequest(requester, responder, requestList, responseList, threatList, reqQ, reqS, refuseReqQ, refuseReqS, makeThreatQ, makeThreatS, doThreatQ, doThreatS, relQMul, relSMul,
                                                                ref request, ref responseOrThreat, ref responseType, ref outcome, isTraceDebugEnabled);

                                                            // Must run after GetBestRequest so the chosen
                                                            // request and response or threat can be spared;
                                                            // everything else in the three lists goes to
                                                            // DisposeContentsAndClear before the using blocks
                                                            // release the lists.
                                                            DisposeContentsExcept(requestList, responseList, threatList, request, responseOrThreat);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Only the explicit flag gates the visualizer, unlike the Log.Debug calls, which also
            // need log4net debug level enabled.
            if (isTraceDebugEnabled)
            {
                NegotiationDom.Visualizer.DebugLogResult(requester, responder, request, responseOrThreat, responseType, outcome);
            }
        }

        /// <summary>
        /// Decides for a request the caller already holds whether asking, with the responder's best
        /// response, or demanding, backed by the best threat, gives the requester more. The request
        /// is not disposed here and may come back converted between Request and FavourRequest by
        /// GetBestRequestOrDemand.
        /// </summary>
        public void GetRequestOrDemand(Character requester,
            Character responder,
            Negotiable request,
            out Negotiable responseOrThreat,
            out ResponseType responseType,
            out ExpectedResponseOutcome outcome,
            bool isTraceDebugEnabled = IsTraceDebugEnabled)
        {
            if (isTraceDebugEnabled && Log.IsDebugEnabled)
            {
                Log.Debug("Identifying whether request '" + request + "' is best requested or demanded");
            }

            // The same candidate and value-list setup as FindTradeOrDemand, minus the request
            // list, since the request is supplied.
            using (PooledList<Negotiable> responseList = GetResponses(requester, responder))
            {
                using (PooledList<Negotiable> threatList = GetThreats(requester, responder))
                {
                    using (PooledList<float> reqQ = GetAcceptValue(requester, responseList))
                    {
                        using (PooledList<float> reqS = GetAcceptValue(responder, responseList))
                        {
                            using (PooledList<float> refuseReqQ = GetRefuseValue(requester, responseList))
                            {
                                using (PooledList<float> refuseReqS = GetRefuseValue(responder, responseList))
                                {
                                    using (PooledList<float> makeThreatQ = GetMakeThreatValue(requester, threatList))
                                    {
                                        using (PooledList<float> makeThreatS = GetMakeThreatValue(responder, threatList))
                                        {
                                            using (PooledList<float> doThreatQ = GetDoThreatValue(requester, threatList))
                                            {
                                                using (PooledList<float> doThreatS = GetDoThreatValue(responder, threatList))
                                                {
                                                    if (isTraceDebugEnabled && Log.IsDebugEnabled)
                                                    {
                                                        Log.Debug("Found " + responseList.Count + " possible responses, and " + threatList.Count + " possible threats (before checking compatibility)");
                                                    }

                                                    float relQMul = GetRelationshipMultiplier(requester, responder);
                                                    float relSMul = GetRelationshipMultiplier(responder, requester);

                                                    // The requester's score is discarded; only the
                                                    // chosen response or threat, response type and
                                                    // outcome are returned.
                                                    GetBestRequestOrDemand(requester, responder, request, responseList, threatList, reqQ, reqS, refuseReqQ, refuseReqS, makeThreatQ, makeThreatS, doThreatQ, doThreatS, relQMul, relSMul,
                                                        out _, out responseOrThreat, out responseType, out outcome, isTraceDebugEnabled);

                                                    // Only the response and threat lists are cleaned up,
                                                    // because the request came from the caller and is
                                                    // not in any pooled list here.
                                                    DisposeContentsExcept(responseList, threatList, responseOrThreat);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (isTraceDebugEnabled)
            {
                NegotiationDom.Visualizer.DebugLogResult(requester, responder, request, responseOrThreat, responseType, outcome);
            }
        }

        /// <summary>
        /// Chooses the responder's reply to a single request: refuse, accept outright, or counter
        /// with one response. The chosen response is handed to the caller and the other candidates
        /// are disposed.
        /// </summary>
        public void GetResponse(Character requester,
            Character responder,
            Negotiable request,
            out Negotiable response,
            out ResponseType responseType,
            out ExpectedResponseOutcome outcome,
            bool isTraceDebugEnabled = IsTraceDebugEnabled)
        {
            if (isTraceDebugEnabled && Log.IsDebugEnabled)
            {
                Log.Debug("Identifying a response to request '" + request + "'");
            }

            // The request's values are computed once here and reused against every candidate
            // response.
            float reqQ = request.GetAcceptValue(requester);
            float reqS = request.GetAcceptValue(responder);
            float refuseReqQ = request.GetRefuseValue(requester);
            float refuseReqS = request.GetRefuseValue(responder);

            float relQMul = GetRelationshipMultiplier(requester, responder);
            float relSMul = GetRelationshipMultiplier(responder, requester);

            if (isTraceDebugEnabled && Log.IsDebugEnabled)
            {
                Log.Debug("Analyzed request");
            }

            // Only response lists are needed; threats play no part in answering a plain request.
            using (PooledList<Negotiable> responseList = GetResponses(requester, responder))
            {
                using (PooledList<float> resQ = GetAcceptValue(requester, responseList))
                {
                    using (PooledList<float> resS = GetAcceptValue(responder, responseList))
                    {
                        using (PooledList<float> refuseResQ = GetRefuseValue(requester, responseList))
                        {
                            using (PooledList<float> refuseResS = GetRefuseValue(responder, responseList))
                            {
                                if (isTraceDebugEnabled && Log.IsDebugEnabled)
                                {
                                    Log.Debug("Found " + responseList.Count + " possible responses (before checking compatibility)");
                                }

                                // The requester's expected utility from GetBestResponse is
                                // discarded here.
                                GetBestResponse(requester, responder, request, responseList, reqQ, reqS, refuseReqQ, refuseReqS, resQ, resS, refuseResQ, refuseResS, relQMul, relSMul,
                                    out response, out responseType, out outcome, out _, isTraceDebugEnabled);

                                // The chosen response is removed before disposal so it survives
                                // for the caller; when response is null, every candidate is
                                // disposed.
                                if (response != null)
                                {
                                    responseList.Remove(response);
                                }

                                responseList.DisposeContentsAndClear();
                            }
                        }
                    }
                }
            }

            if (isTraceDebugEnabled)
            {
                NegotiationDom.Visualizer.DebugLogResult(requester, responder, request, response, responseType, outcome);
            }
        }

        /// <summary>
        /// Forecasts whether the responder would accept or refuse a request without running the
        /// full response search unless needed. Scores within threshold of each other, or a counter
        /// offer that would beat both plain choices for the responder, give Uncertain.
        /// </summary>
        public ExpectedResponseOutcome PredictResponse(Character requester,
            Character responder,
            Negotiable request,
            float threshold,
            bool isTraceDebugEnabled = IsTraceDebugEnabled)
        {
            if (isTraceDebugEnabled && Log.IsDebugEnabled)
            {
                Log.Debug("Predicting response to request '" + request + "'");
            }

            // Passing null asks whether the request can be accepted with no accompanying response;
            // if not, no prediction is made.
            if (!request.IsCompatible(null))
            {
                if (isTraceDebugEnabled && Log.IsDebugEnabled)
                {
                    Log.Debug("'" + request + "' cannot be accepted outright");
                }

                return ExpectedResponseOutcome.Uncertain;
            }

            float reqQ = request.GetAcceptValue(requester);
            float reqS = request.GetAcceptValue(responder);
            float refuseReqQ = request.GetRefuseValue(requester);
            float refuseReqS = request.GetRefuseValue(responder);

            float relQMul = GetRelationshipMultiplier(requester, responder);
            float relSMul = GetRelationshipMultiplier(responder, requester);

            if (isTraceDebugEnabled)
            {
                NegotiationDom.Visualizer.DebugLogAccept(requester, responder, request, "Considering request / response pair...");
            }

            // q and s mirror the outright-accept path of GetBestResponse, favour increments
            // included, so both paths reach the same accept utility for the responder.
            float q = reqQ + request.GetFavourIncrementValue(requester);
            float s = reqS + request.GetFavourIncrementValue(responder) + q * relSMul;

            if (isTraceDebugEnabled)
            {
                NegotiationDom.Visualizer.DebugLogRefuse(requester, responder, request, "Considering request / response pair...");
            }

            // For example, refuseReqS = 1, refuseReqQ = -2 and relSMul = 0.5 give refuseS = 1 +
            // (-2 × 0.5) = 0.
            float refuseS = refuseReqS + refuseReqQ * relSMul;

            // A small gap counts as a toss-up. With threshold 0.1, s = 0.35 and refuseS = 0.3, the
            // gap is 0.05, so the result is Uncertain before any other check.
            if (Math.Abs(s - refuseS) < threshold)
            {
                return ExpectedResponseOutcome.Uncertain;
            }

            // GetBestResponse considers no counter responses for favour requests, so the plain
            // comparison settles them. A tie falls to Refuse.
            if (request.NegotiableType == NegotiableType.FavourRequest)
            {
                if (!(s > refuseS))
                {
                    return ExpectedResponseOutcome.Refuse;
                }

                return ExpectedResponseOutcome.Accept;
            }

            // An outright accept that beats refusing and is positive ends the search, matching the
            // early return in GetBestResponse. A winning but non-positive accept still goes on to
            // the response scan.
            if (s > refuseS && s > 0f)
            {
                return ExpectedResponseOutcome.Accept;
            }

            // From here on, the responder either prefers refusing or its accept utility is not
            // above zero, so a counter response could change its choice.
            using (PooledList<Negotiable> responseList = GetResponses(requester, responder))
            {
                using (PooledList<float> resQ = GetAcceptValue(requester, responseList))
                {
                    using (PooledList<float> resS = GetAcceptValue(responder, responseList))
                    {
                        using (PooledList<float> refuseResQ = GetRefuseValue(requester, responseList))
                        {
                            using (PooledList<float> refuseResS = GetRefuseValue(responder, responseList))
                            {
                                if (isTraceDebugEnabled && Log.IsDebugEnabled)
                                {
                                    Log.Debug("Found " + responseList.Count + " possible responses (before checking compatibility)");
                                }

                                // A single compatible response that the responder values above the
                                // better of s and refuseS makes the outcome Uncertain. Otherwise
                                // the plain comparison decides, with ties going to Refuse.
                                ExpectedResponseOutcome result = HasAnyResponseHigherUtilityS(requester, responder, request, Math.Max(s, refuseS), responseList, reqQ, reqS, refuseReqQ, refuseReqS,
                                    resQ, resS, refuseResQ, refuseResS, relQMul, relSMul, isTraceDebugEnabled)
                                    ? ExpectedResponseOutcome.Uncertain
                                    : s > refuseS ? ExpectedResponseOutcome.Accept : ExpectedResponseOutcome.Refuse;

                                // The responses are only used for scoring here, so all of them are
                                // disposed.
                                responseList.DisposeContentsAndClear();

                                return result;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether the responder gives in to a demand backed by one given threat. No
        /// negotiable is created or disposed here.
        /// </summary>
        public void GetResponse(
            Character requester,
            Character responder,
            Negotiable demand,
            Negotiable threat,
            out ResponseType responseType,
            bool isTraceDebugEnabled = IsTraceDebugEnabled)
        {
            if (isTraceDebugEnabled && Log.IsDebugEnabled)
            {
                Log.Debug("Identifying a response to demand '" + demand + "', using threat '" + threat + "'");
            }

            // Unlike the request overload, this path also needs the threat's make and do values
            // for both sides.
            float reqQ = demand.GetAcceptValue(requester);
            float reqS = demand.GetAcceptValue(responder);
            float refuseDemQ = demand.GetRefuseValue(requester);
            float refuseDemS = demand.GetRefuseValue(responder);
            float makeThreatQ = threat.GetMakeThreatValue(requester);
            float makeThreatS = threat.GetMakeThreatValue(responder);
            float doThreatQ = threat.GetDoThreatValue(requester);
            float doThreatS = threat.GetDoThreatValue(responder);

            float relQMul = GetRelationshipMultiplier(requester, responder);
            float relSMul = GetRelationshipMultiplier(responder, requester);

            // The requester's expected utility is discarded; only the accept or refuse decision is
            // returned.
            GetBestThreatResponse(requester, responder, demand, threat, reqQ, reqS, refuseDemQ, refuseDemS, makeThreatQ, makeThreatS, doThreatQ, doThreatS, relQMul, relSMul,
                out responseType, out _, isTraceDebugEnabled);

            if (isTraceDebugEnabled)
            {
                // A demand against a threat has no predicted outcome of its own, so the log
                // records Uncertain.
                NegotiationDom.Visualizer.DebugLogResult(requester, responder, demand, threat, responseType, ExpectedResponseOutcome.Uncertain);
            }
        }

        /// <summary>
        /// Returns 0.4 × (approval + 0.4 × kinship). For example, approval 0.5 and kinship 1 give
        /// 0.4 × (0.5 + 0.4) = 0.36. Utility formulas multiply the other side's value by this, so a
        /// larger result makes a character weigh the other side's gain or loss more.
        /// </summary>
        public float GetRelationshipMultiplier(Character character, Character targetCharacter)
        {
            return RelationshipValueMultiplier * (RelationshipsDom.GetAdjApprovalTowards(character, targetCharacter) +
                                                  KinshipDom.CalculateAdjKinshipFactor(character, targetCharacter, false) * KinshipValueMultiplier);
        }

        /// <summary>
        /// Collects candidate requests from every factory whose tutorial lock is unlocked. The
        /// returned list is pooled and belongs to the caller, who must dispose its contents and
        /// release it.
        /// </summary>
        public PooledList<Negotiable> GetRequests(Character requester, Character responder, bool getOffers, bool getFavourRequests)
        {
            // A fixed initial capacity requested from the pool; the number of negotiables appended
            // is not limited by it.
            const int pooledListCapacity = 10000;
            PooledList<Negotiable> requestList = PooledList<Negotiable>.Get(pooledListCapacity);

            for (int i = 0; i < NegotiationDom.NegotiableFactoryList.Count; i++)
            {
                // A locked factory contributes nothing of any type, even when its Generates flags
                // are set.
                if (!Game.TutorialStateManager.IsUnlocked(NegotiationDom.NegotiableFactoryList[i].TutorialLock))
                {
                    continue;
                }

                // For asks the responder is passed first and the requester second, the reverse of
                // the order used for offers and favour requests.
                if (NegotiationDom.NegotiableFactoryList[i].GeneratesAsks)
                {
                    NegotiationDom.NegotiableFactoryList[i].AppendNegotiables(responder, requester, NegotiableType.Request, requestList);
                }

                // Offers and favour requests are added only when the factory supports them and the
                // caller asked for that type.
                if (NegotiationDom.NegotiableFactoryList[i].GeneratesOffers && getOffers)
                {
                    NegotiationDom.NegotiableFactoryList[i].AppendNegotiables(requester, responder, NegotiableType.Offer, requestList);
                }

                if (NegotiationDom.NegotiableFactoryList[i].GeneratesFavourRequests && getFavourRequests)
                {
                    NegotiationDom.NegotiableFactoryList[i].AppendNegotiables(requester, responder, NegotiableType.FavourRequest, requestList);
                }
            }

            return requestList;
        }

        /// <summary>
        /// Collects counter-response candidates from unlocked factories that generate responses;
        /// the caller owns the returned pooled list.
        /// </summary>
        public PooledList<Negotiable> GetResponses(Character requester, Character responder)
        {
            const int pooledListCapacity = 10000;
            PooledList<Negotiable> responseList = PooledList<Negotiable>.Get(pooledListCapacity);

            for (int i = 0; i < NegotiationDom.NegotiableFactoryList.Count; i++)
            {
                if (!NegotiationDom.NegotiableFactoryList[i].GeneratesResponses || !Game.TutorialStateManager.IsUnlocked(NegotiationDom.NegotiableFactoryList[i].TutorialLock))
                {
                    continue;
                }

                NegotiationDom.NegotiableFactoryList[i].AppendNegotiables(requester, responder, NegotiableType.Response, responseList);
            }

            return responseList;
        }

        /// <summary>
        /// Collects threat candidates from unlocked factories that generate threats, in the same
        /// way as GetResponses; the caller owns the returned pooled list.
        /// </summary>
        public PooledList<Negotiable> GetThreats(Character requester, Character responder)
        {
            const int pooledListCapacity = 10000;
            PooledList<Negotiable> threatList = PooledList<Negotiable>.Get(pooledListCapacity);

            for (int i = 0; i < NegotiationDom.NegotiableFactoryList.Count; i++)
            {
                if (!NegotiationDom.NegotiableFactoryList[i].GeneratesThreats || !Game.TutorialStateManager.IsUnlocked(NegotiationDom.NegotiableFactoryList[i].TutorialLock))
                {
                    continue;
                }

                NegotiationDom.NegotiableFactoryList[i].AppendNegotiables(requester, responder, NegotiableType.Threat, threatList);
            }

            return threatList;
        }

        /// <summary>
        /// Builds a pooled list where entry j is negotiableList[j] valued for one character. The
        /// three helpers below do the same for refuse, make-threat and do-threat values. The caller
        /// owns each result, which the using blocks release.
        /// </summary>
        private PooledList<float> GetAcceptValue(Character character, IList<Negotiable> negotiableList)
        {
            PooledList<float> results = PooledList<float>.Get(negotiableList.Count);

            for (int j = 0; j < negotiableList.Count; j++)
            {
                results.Add(negotiableList[j].GetAcceptValue(character));
            }

            return results;
        }

        private PooledList<float> GetRefuseValue(Character character, IList<Negotiable> negotiableList)
        {
            PooledList<float> results = PooledList<float>.Get(negotiableList.Count);

            for (int j = 0; j < negotiableList.Count; j++)
            {
                results.Add(negotiableList[j].GetRefuseValue(character));
            }

            return results;
        }

        private PooledList<float> GetMakeThreatValue(Character character, IList<Negotiable> negotiableList)
        {
            PooledList<float> results = PooledList<float>.Get(negotiableList.Count);

            for (int j = 0; j < negotiableList.Count; j++)
            {
                results.Add(negotiableList[j].GetMakeThreatValue(character));
            }

            return results;
        }

        private PooledList<float> GetDoThreatValue(Character character, IList<Negotiable> negotiableList)
        {
            PooledList<float> results = PooledList<float>.Get(negotiableList.Count);

            for (int j = 0; j < negotiableList.Count; j++)
            {
                results.Add(negotiableList[j].GetDoThreatValue(character));
            }

            return results;
        }

        /// <summary>
        /// Tries every request and keeps the one whose best ask or demand gives the requester the
        /// highest score. The ref outputs are only written when a request beats the running best,
        /// so the caller's initial values remain if none does.
        /// </summary>
        private void GetBestRequest(Character requester,
            Character responder,
            IList<Negotiable> requestList,
            IList<Negotiable> responseList,
            IList<Negotiable> threatList,
            IList<float> resQ,
            IList<float> resS,
            IList<float> refuseResQ,
            IList<float> refuseResS,
            IList<float> makeThreatQ,
            IList<float> makeThreatS,
            IList<float> doThreatQ,
            IList<float> doThreatS,
            float relQMul,
            float relSMul,
            ref Negotiable bestRequest,
            ref Negotiable expectedResponseOrBestThreat,
            ref ResponseType expectedResponseType,
            ref ExpectedResponseOutcome expectedOutcome,
            bool isTraceDebugEnabled)
        {
            // Starting at zero means only requests with a strictly positive score can win, and a
            // later request must beat the earlier one strictly, so ties keep the first.
            float bestS = 0f;

            for (int i = 0; i < requestList.Count; i++)
            {
                // GetBestRequestOrDemand checks to see if the response / threat is compatible before accepting it
                GetBestRequestOrDemand(requester, responder, requestList[i], responseList, threatList, resQ, resS, refuseResQ, refuseResS, makeThreatQ, makeThreatS, doThreatQ, doThreatS, relQMul, relSMul,
                    out float score, out Negotiable responseOrThreat, out ResponseType type, out ExpectedResponseOutcome outcome, isTraceDebugEnabled);

                // The score compared here is the requester's expected utility, returned from
                // GetBestRequestOrDemand as bestQ.
                if (score > bestS)
                {
                    bestS = score;
                    bestRequest = requestList[i];
                    expectedResponseOrBestThreat = responseOrThreat;
                    expectedResponseType = type;
                    expectedOutcome = outcome;
                }
            }
        }

        // This will call GetBestResponse / GetBestThreat
        private void GetBestRequestOrDemand(Character requester,
            Character responder,
            Negotiable request,
            IList<Negotiable> responseList,
            IList<Negotiable> threatList,
            IList<float> resQ,
            IList<float> resS,
            IList<float> refuseResQ,
            IList<float> refuseResS,
            IList<float> makeThreatQ,
            IList<float> makeThreatS,
            IList<float> doThreatQ,
            IList<float> doThreatS,
            float relQMul,
            float relSMul,
            out float bestQ,
            out Negotiable expectedResponseOrBestThreat,
            out ResponseType expectedResponseType,
            out ExpectedResponseOutcome expectedOutcome,
            bool isTraceDebugEnabled)
        {
            // A favour request is first scored as a plain request. This call changes the request
            // object itself, which stays a Request unless the favour branch below converts it
            // back.
            if (request.NegotiableType == NegotiableType.FavourRequest)
            {
                request.FavourRequestToRequest();
            }

            // These are overwritten straight after by GetBestResponse; they only satisfy the
            // out-parameter rules.
            bestQ = 0f;
            expectedResponseOrBestThreat = null;
            expectedResponseType = ResponseType.Refuse;
            expectedOutcome = ExpectedResponseOutcome.Uncertain;

            // Accept values are computed once and reused for the favour branch, where only the
            // refuse values are recomputed after the conversion.
            float reqQ = request.GetAcceptValue(requester);
            float reqS = request.GetAcceptValue(responder);
            float refuseReqQ = request.GetRefuseValue(requester);
            float refuseReqS = request.GetRefuseValue(responder);

            // Asking is always evaluated; bestQ becomes the requester's utility from the
            // responder's best reply, which may be a refusal.
            GetBestResponse(requester, responder, request, responseList, reqQ, reqS, refuseReqQ, refuseReqS, resQ, resS, refuseResQ, refuseResS, relQMul, relSMul,
                out Negotiable response, out ResponseType type, out ExpectedResponseOutcome outcome, out float score, isTraceDebugEnabled);

            bestQ = score;
            expectedResponseOrBestThreat = response;
            expectedResponseType = type;
            expectedOutcome = outcome;

            // Threats are only considered when the responder is the request's actor. A threat
            // replaces the ask only if it is non-null and gives the requester strictly more.
            if (request.Actor == responder)
            {
                GetBestThreat(requester, responder, request, threatList, reqQ, reqS, refuseReqQ, refuseReqS, makeThreatQ, makeThreatS, doThreatQ, doThreatS, relQMul, relSMul,
                    out float threatScore, out Negotiable bestThreat, out ResponseType responseTypeToThreat, isTraceDebugEnabled);

                // Only the negotiable and the response type are swapped in; expectedOutcome keeps
                // the value from the response search.
                if (bestThreat != null && threatScore > bestQ)
                {
                    bestQ = threatScore;
                    expectedResponseOrBestThreat = bestThreat;
                    expectedResponseType = responseTypeToThreat;
                }
            }

            // If the request can be an outright-acceptance/favour-gain then also check whether the request as a favour call can be made.
            // If it gives more favour value then switch to making the favour-request instead.
            if (request.NegotiableType == NegotiableType.Request && request.IsFavourIfOutrightAccept)
            {
                // The favour conversion is only tried when the favour strength the requester may
                // call in is at least the request's own. For example, 3 against a strength of 2
                // passes, while 1 against 2 skips the branch.
                int minFavourRequired = MoralityDom.GetStrengthOfFavoursThatCanBeCalledInBy(requester, responder);
                if (minFavourRequired >= request.FavourStrength)
                {
                    // After conversion only the refuse values change; reqQ and reqS still hold the
                    // values from before the conversion.
                    request.RequestToFavourRequest();
                    refuseReqQ = request.GetRefuseValue(requester);
                    refuseReqS = request.GetRefuseValue(responder);

                    GetBestResponse(requester, responder, request, responseList, reqQ, reqS, refuseReqQ, refuseReqS, resQ, resS, refuseResQ, refuseResS, relQMul, relSMul,
                        out response, out type, out outcome, out score, isTraceDebugEnabled);

                    // Strictly greater is needed to keep the favour form; on a tie the request
                    // goes back to a plain Request.
                    if (score > bestQ)
                    {
                        bestQ = score;
                        expectedResponseOrBestThreat = response;
                        expectedResponseType = type;
                        expectedOutcome = outcome;
                    }
                    else
                    {
                        // Undoes the conversion so the request leaves in the same form the first
                        // evaluation scored.
                        request.FavourRequestToRequest();
                    }
                }
            }
        }

        /// <summary>
        /// Finds the responder's choice among refusing, accepting outright and countering with one
        /// response, by picking the highest responder utility. expectedQ returns the requester's
        /// utility for that choice so callers can rank requests.
        /// </summary>
        private void GetBestResponse(Character requester,
            Character responder,
            Negotiable request,
            IList<Negotiable> responseList,
            float reqQ,
            float reqS,
            float refuseReqQ,
            float refuseReqS,
            IList<float> resQ,
            IList<float> resS,
            IList<float> refuseResQ,
            IList<float> refuseResS,
            float relQMul,
            float relSMul,
            out Negotiable bestResponse,
            out ResponseType bestResponseType,
            out ExpectedResponseOutcome expectedOutcome,
            out float expectedQ,
            bool isTraceDebugEnabled)
        {
            if (isTraceDebugEnabled)
            {
                NegotiationDom.Visualizer.DebugLogRefuse(requester, responder, request, "Considering request / response pair...");
            }

            // Refuse is the baseline. bestResponse stays null unless a counter wins, and
            // expectedOutcome stays Uncertain for refuse and outright accept.
            bestResponse = null;
            bestResponseType = ResponseType.Refuse;
            expectedOutcome = ExpectedResponseOutcome.Uncertain;

            // Each side's utility adds its own value to the other side's value times its own
            // multiplier. Here that gives the requester's and the responder's refuse utilities.
            expectedQ = refuseReqQ + refuseReqS * relQMul;
            float bestS = refuseReqS + refuseReqQ * relSMul;

            if (isTraceDebugEnabled)
            {
                NegotiationDom.Visualizer.DebugLogAccept(requester, responder, request, "Considering request / response pair...");
            }

            // Outright accepting the request must come with no responses
            if (request.IsCompatible(null))
            {
                // Favour increments are added to the accept values only for outright acceptance,
                // not for counters.
                float q = reqQ + request.GetFavourIncrementValue(requester);
                float s = reqS + request.GetFavourIncrementValue(responder);
                // For example, reqQ = 3, reqS = -1, no favour increments and relSMul = 0.5 give
                // acceptS = -1 + 3 × 0.5 = 0.5. That beats a refuse baseline of 0, and since 0.5 >
                // 0 the method returns Accept without checking counters.
                float acceptS = s + q * relSMul;
                if (acceptS > bestS)
                {
                    bestS = acceptS;
                    bestResponseType = ResponseType.Accept;
                    expectedQ = q + s * relQMul;
                    // Returning here skips every counter response, even one the responder would
                    // value more than the outright accept.
                    if (acceptS > 0f) // Shortcut out, because it is almost always true that if you would accept you would seek out responses
                    {
                        return;
                    }
                }
            }
            else if (isTraceDebugEnabled && Log.IsDebugEnabled)
            {
                Log.Debug("'" + request + "' cannot be accepted outright");
            }

            // Favour requests can only be accepted outright or refused; counters are not
            // considered.
            if (request.NegotiableType != NegotiableType.FavourRequest)
            {
                for (int i = 0; i < responseList.Count; i++)
                {
                    // Both directions must agree on compatibility; a response that rejects the
                    // request, or is rejected by it, is never scored.
                    if (request.IsCompatible(responseList[i]) && responseList[i].IsCompatible(request))
                    {
                        GetBestOutcome(requester, responder, request, responseList[i], reqQ, reqS, resQ[i], resS[i], relQMul, relSMul, refuseReqQ, refuseReqS, refuseResQ[i], refuseResS[i],
                            out ExpectedResponseOutcome outcome, out float resultQ, out float resultS, isTraceDebugEnabled);

                        // Counters are ranked by the responder's utility; the first response with
                        // the highest strict improvement is kept.
                        if (resultS > bestS)
                        {
                            bestS = resultS;
                            bestResponse = responseList[i];
                            bestResponseType = ResponseType.Counter;
                            expectedQ = resultQ;
                            expectedOutcome = outcome;
                        }
                    }
                    else if (isTraceDebugEnabled)
                    {
                        NegotiationDom.Visualizer.DebugLogIncompatibility(requester, responder, request, responseList[i]);
                    }
                }
            }

            if (isTraceDebugEnabled && Log.IsDebugEnabled)
            {
                Log.Debug("Expected response to '" + request + "' would be " + bestResponseType + " '" + bestResponse + "' (" + expectedQ + ", " + bestS + ")");
            }
        }

        /// <summary>
        /// Returns true as soon as any compatible response would give the responder more than
        /// bestS. Scanning stops at the first hit because only existence matters, not which
        /// response is best.
        /// </summary>
        private bool HasAnyResponseHigherUtilityS(Character requester,
            Character responder,
            Negotiable request,
            float bestS,
            IList<Negotiable> responseList,
            float reqQ,
            float reqS,
            float refuseReqQ,
            float refuseReqS,
            IList<float> resQ,
            IList<float> resS,
            IList<float> refuseResQ,
            IList<float> refuseResS,
            float relQMul,
            float relSMul,
            bool isTraceDebugEnabled)
        {
            // resQ, resS, refuseResQ and refuseResS are indexed in step with responseList.
            for (int i = 0; i < responseList.Count; i++)
            {
                if (request.IsCompatible(responseList[i]) && responseList[i].IsCompatible(request))
                {
                    GetBestOutcome(requester, responder, request, responseList[i], reqQ, reqS, resQ[i], resS[i], relQMul, relSMul, refuseReqQ, refuseReqS, refuseResQ[i], refuseResS[i],
                        out _, out _, out float resultS, isTraceDebugEnabled);

                    // Strictly greater is required, so a response that only ties the threshold
                    // does not make the prediction uncertain.
                    if (resultS > bestS)
                    {
                        return true;
                    }
                }
                else if (isTraceDebugEnabled)
                {
                    NegotiationDom.Visualizer.DebugLogIncompatibility(requester, responder, request, responseList[i]);
                }
            }

            return false;
        }

        /// <summary>
        /// Scores a request paired with a counter response. The request and response values of each
        /// side are summed, then each side's utility is blended with the other's through the
        /// multipliers. The trade counts as accepted when the requester's accept utility beats its
        /// refuse utility.
        /// </summary>
        private void GetBestOutcome(Character requester,
            Character responder,
            Negotiable request,
            Negotiable response,
            float reqQ,
            float reqS,
            float resQ,
            float resS,
            float relQMul,
            float relSMul,
            float refuseReqQ,
            float refuseReqS,
            float refuseResQ,
            float refuseResS,
            out ExpectedResponseOutcome bestOutcome,
            out float bestQ,
            out float expectedS,
            bool isTraceDebugEnabled)
        {
            if (isTraceDebugEnabled)
            {
                NegotiationDom.Visualizer.DebugLogTradeAccepted(requester, responder, request, response, "Considering request / response pair...");
            }

            // For example, reqQ = 2, resQ = -1, reqS = -1, resS = 2 give combinedQ = 1 and
            // combinedS = 1. With both multipliers at 0.5, acceptQ = acceptS = 1.5.
            float combinedQ = reqQ + resQ;
            float combinedS = reqS + resS;
            float acceptQ = combinedQ + combinedS * relQMul;
            float acceptS = combinedS + combinedQ * relSMul;

            if (isTraceDebugEnabled)
            {
                NegotiationDom.Visualizer.DebugLogTradeRefused(requester, responder, request, response, "Considering request / response pair...");
            }

            // The combined variables are reused for the refuse case; the accept results are
            // already stored in acceptQ and acceptS.
            combinedQ = refuseReqQ + refuseResQ;
            combinedS = refuseReqS + refuseResS;
            float refuseQ = combinedQ + combinedS * relQMul;
            float refuseS = combinedS + combinedQ * relSMul;

            // The requester's side decides here, and ties count as Refuse. expectedS is the
            // responder's utility for whichever case won, which GetBestResponse then uses to rank
            // counters.
            if (acceptQ > refuseQ)
            {
                bestQ = acceptQ;
                expectedS = acceptS;
                bestOutcome = ExpectedResponseOutcome.Accept;
            }
            else
            {
                bestQ = refuseQ;
                expectedS = refuseS;
                bestOutcome = ExpectedResponseOutcome.Refuse;
            }
        }

        /// <summary>
        /// Tries every threat that is compatible both ways with the demand and keeps the one giving
        /// the requester the highest expected utility from the responder's reaction.
        /// </summary>
        private void GetBestThreat(Character requester,
            Character responder,
            Negotiable demand,
            IList<Negotiable> threatList,
            float reqQ,
            float reqS,
            float refuseDemQ,
            float refuseDemS,
            IList<float> makeThreatQ,
            IList<float> makeThreatS,
            IList<float> doThreatQ,
            IList<float> doThreatS,
            float relQMul,
            float relSMul,
            out float bestQ,
            out Negotiable bestThreat,
            out ResponseType expectedResponseType,
            bool isTraceDebugEnabled)
        {
            // Starting at zero means only threats with positive requester utility can win. When
            // none does, bestThreat stays null and the type stays Counter, and
            // GetBestRequestOrDemand then ignores the threat.
            bestQ = 0f;
            bestThreat = null;
            expectedResponseType = ResponseType.Counter;

            for (int i = 0; i < threatList.Count; i++)
            {
                // Threat value lists are indexed in step with threatList, so makeThreatQ[i] and
                // the other entries belong to threatList[i].
                if (demand.IsCompatible(threatList[i]) && threatList[i].IsCompatible(demand))
                {
                    GetBestThreatResponse(requester, responder, demand, threatList[i], reqQ, reqS, refuseDemQ, refuseDemS, makeThreatQ[i], makeThreatS[i], doThreatQ[i], doThreatS[i], relQMul, relSMul,
                        out ResponseType responseType, out float score, isTraceDebugEnabled);

                    // Strictly greater keeps the first of tied threats.
                    if (score > bestQ)
                    {
                        bestQ = score;
                        bestThreat = threatList[i];
                        expectedResponseType = responseType;
                    }
                }
                else if (isTraceDebugEnabled)
                {
                    NegotiationDom.Visualizer.DebugLogIncompatibility(requester, responder, demand, threatList[i]);
                }
            }
        }

        /// <summary>
        /// Decides whether the responder yields to a demand under a given threat by comparing the
        /// responder's utility for giving in against resisting. expectedQ is the requester's
        /// utility for the chosen branch.
        /// </summary>
        private void GetBestThreatResponse(Character requester,
            Character responder,
            Negotiable demand,
            Negotiable threat,
            float reqQ,
            float reqS,
            float refuseDemQ,
            float refuseDemS,
            float makeThreatQ,
            float makeThreatS,
            float doThreatQ,
            float doThreatS,
            float relQMul,
            float relSMul,
            out ResponseType bestResponse,
            out float expectedQ,
            bool isTraceDebugEnabled)
        {
            if (isTraceDebugEnabled)
            {
                NegotiationDom.Visualizer.DebugLogDemandRefused(requester, responder, demand, threat, "Considering demand / threat pair...");
            }

            // Resisting means refusing the demand while the threat is both made and carried out,
            // so both threat values are added to the refuse values.
            float combinedQ = refuseDemQ + makeThreatQ + doThreatQ;
            float combinedS = refuseDemS + makeThreatS + doThreatS;
            float refuseQ = combinedQ + combinedS * relQMul;
            float refuseS = combinedS + combinedQ * relSMul;

            if (isTraceDebugEnabled)
            {
                NegotiationDom.Visualizer.DebugLogDemandAccepted(requester, responder, demand, threat, "Considering demand / threat pair...");
            }

            // Giving in means accepting the demand while the threat has still been made, so only
            // the make-threat values are added. For example, reqS = -2 and makeThreatS = -1 give
            // combinedS = -3.
            combinedQ = reqQ + makeThreatQ;
            combinedS = reqS + makeThreatS;
            float acceptQ = combinedQ + combinedS * relQMul;
            float acceptS = combinedS + combinedQ * relSMul;

            // The responder decides, and a tie counts as Refuse.
            if (acceptS > refuseS)
            {
                expectedQ = acceptQ;
                bestResponse = ResponseType.Accept;
            }
            else
            {
                expectedQ = refuseQ;
                bestResponse = ResponseType.Refuse;
            }
        }

        /// <summary>
        /// Spares the chosen request by removing it from requestList before the rest of the list is
        /// disposed. Matching is by reference and stops at the first hit, then the response and
        /// threat lists are handled by the overload below.
        /// </summary>
        private void DisposeContentsExcept(PooledList<Negotiable> requestList, PooledList<Negotiable> responseList, PooledList<Negotiable> threatList, Negotiable request, Negotiable responseOrThreat)
        {
            // A null request means nothing was chosen, so the whole request list is disposed.
            if (request != null)
            {
                for (int i = 0; i < requestList.Count; i++)
                {
                    if (requestList[i] != request)
                    {
                        continue;
                    }

                    requestList.RemoveAt(i);
                    break;
                }
            }

            // Runs whether or not a request was removed, so every unchosen candidate request is
            // disposed.
            requestList.DisposeContentsAndClear();

            DisposeContentsExcept(responseList, threatList, responseOrThreat);
        }

        /// <summary>
        /// Removes the chosen response or threat from its own list so it survives, then disposes
        /// every remaining response and threat.
        /// </summary>
        private void DisposeContentsExcept(PooledList<Negotiable> responseList, PooledList<Negotiable> threatList, Negotiable responseOrThreat)
        {
            if (responseOrThreat != null)
            {
                // The negotiable's type decides which list to search: a Response is looked for in
                // responseList, and any other type in threatList.
                if (responseOrThreat.NegotiableType == NegotiableType.Response)
                {
                    for (int i = 0; i < responseList.Count; i++)
                    {
                        if (responseList[i] != responseOrThreat)
                        {
                            continue;
                        }

                        responseList.RemoveAt(i);
                        break;
                    }
                }
                else
                {
                    for (int i = 0; i < threatList.Count; i++)
                    {
                        if (threatList[i] != responseOrThreat)
                        {
                            continue;
                        }

                        threatList.RemoveAt(i);
                        break;
                    }
                }
            }

            // Both lists are cleared even when responseOrThreat is null or was not found, leaving
            // them empty for the using blocks that release them.
            responseList.DisposeContentsAndClear();
            threatList.DisposeContentsAndClear();
        }
    }
}
