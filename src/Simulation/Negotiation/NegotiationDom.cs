/*
 * Runs negotiation as a game domain: it builds the helper objects, keeps the list of negotiable
 * factories, and routes requests, offers and demands either to the player's handlers or to the AI.
 * Awake looks up sibling domains and creates the helpers. Start then fills the factory list by
 * reflection, so the list is empty until Start has run. AppendAllPossibleRequests asks every
 * unlocked factory for negotiables between a character and each living character it knows, and
 * wraps each one as an AI action. NegotiationOpenerAction is the player-facing action that shows a
 * prediction and, when done, passes its negotiable to MakeRequestOrDemand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Visibility;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Negotiation
{
    class NegotiationDom : Telmetra.StarDynasties.Engine.DomainComponentModel.Domain
    {
        private const bool IsTraceDebugEnabled = false;
        private const bool IsPrototypicalUtilityDebugEnabled = true;
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(NegotiationDom));

        private RelationshipsDom RelationshipsDom;
        private KinshipDom KinshipDom;
        private MoralityDom MoralityDom;
        private VisibilityDom VisibilityDom;

        public bool IsPrototypingEnabled { get; private set; }
        public PrototypicalUtility PrototypicalUtility { get; private set; }
        public MaskResetter MaskResetter { get; private set; }
        /// <summary>
        /// This is a read-only view over _NegotiableFactoryList, so AddFactory and RemoveFactory
        /// changes show through it.
        /// </summary>
        public IList<NegotiableFactory> NegotiableFactoryList { get; private set; }
        public PlayerRequestOrDemand PlayerRequestOrDemand { get; private set; }
        public NegotiationAI AI { get; private set; }
        public NegotiationVisualizer Visualizer { get; private set; }
        public NegotiationAnalyzer Analyzer { get; private set; }
        public NegotiationBakedStorylets BakedStorylets { get; private set; }
        public OutrightAcceptFavour OutrightAcceptFavour { get; private set; }
        public RefuseFavourRequestCrime RefuseFavourRequestCrime { get; private set; }


        readonly List<NegotiableFactory> _NegotiableFactoryList = new List<NegotiableFactory>();

        /// <summary>
        /// Compresses a value on a base-2 log scale, with losses weighted double. With matchValue
        /// 1, x = 3 gives log2(4) = 2, while x = -3 gives -2 * log2(4) = -4. Zero maps to 0. With
        /// matchValue 2, x = 2 gives 2 * log2(2) = 2. The result grows more slowly than x for gains
        /// and is mirrored and doubled for losses.
        /// </summary>
        public static double DiminishingValueWithLossAversion(double x, double matchValue = 1)
        {
            const double LossMultiplier = 2;

            if (x == 0)
                return 0;
            if (x > 0)
                return matchValue * Math.Log((x / matchValue) + 1, 2);
            else
                return matchValue * -LossMultiplier * Math.Log(1 - (x / matchValue), 2);
        }

        #region Domain
        /// <summary>
        /// Sibling domains are cached here. The helpers are built with the Game, and
        /// NegotiationBakedStorylets reads NegotiationDom, MoralityDom and EmotionDom from the
        /// registry in its constructor.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            RelationshipsDom = Game.Domains.Get<RelationshipsDom>();
            KinshipDom = Game.Domains.Get<KinshipDom>();
            MoralityDom = Game.Domains.Get<MoralityDom>();
            VisibilityDom = Game.Domains.Get<VisibilityDom>();
            MaskResetter = new MaskResetter();

            PlayerRequestOrDemand = new PlayerRequestOrDemand(Game);
            AI = new NegotiationAI(Game);
            Visualizer = new NegotiationVisualizer(Game);
            Analyzer = new NegotiationAnalyzer(Game);
            BakedStorylets = new NegotiationBakedStorylets(Game);
            OutrightAcceptFavour = new OutrightAcceptFavour(Game);
            RefuseFavourRequestCrime = new RefuseFavourRequestCrime(Game);

            NegotiableFactoryList = _NegotiableFactoryList.AsReadOnly();

            AddPlayerActionFactory(new NegotiationPlayerActionFactory(Game));
        }

        public override void Start()
        {
            base.Start();

            // Only a public constructor taking exactly one Game argument is matched. Such a
            // constructor is called with this Game.
            Type[] typeArgs = new Type[1] { typeof(Game) };
            object[] objArgs = new object[1] { Game };

            // Every non-abstract NegotiableFactory type in this assembly with an AutoEnable
            // attribute declared directly on it is created. List order follows the order GetTypes
            // returns.
            var types = typeof(NegotiationDom).Assembly.GetTypes();


            for (int i = 0, length = types.Length; i < length; ++i)
            {
                var type = types[i];
                if (type.IsAbstract)
                    continue;
                if (!typeof(NegotiableFactory).IsAssignableFrom(type))
                    continue;
                var attributes = type.GetCustomAttributes(typeof(AutoEnable), false);
                if ((attributes?.Length ?? 0) == 0)
                    continue;

                var constructor = type.GetConstructor(typeArgs);
                // A matching type without a Game constructor is skipped silently.
                if (constructor != null)
                    _NegotiableFactoryList.Add(constructor.Invoke(objArgs) as NegotiableFactory);
            }

            // Created last, after the factory list has been filled.
            PrototypicalUtility = new PrototypicalUtility(Game);
        }

        public void AddFactory(NegotiableFactory factory)
        {
            // A factory already in the list is ignored, so adding twice has no effect.
            if (!_NegotiableFactoryList.Contains(factory))
            {
                Log.Debug($"Adding negotiable factory {factory.GetType().Name}");
                _NegotiableFactoryList.Add(factory);
            }
        }

        /// <summary>
        /// Removes only the first factory whose exact runtime type is T. Subclasses of T are not
        /// matched, and nothing happens if none is found.
        /// </summary>
        public void RemoveFactory<T>() where T : NegotiableFactory
        {
            for (int i = 0, length = _NegotiableFactoryList.Count; i < length; ++i)
            {
                if (_NegotiableFactoryList[i].GetType() == typeof(T))
                {
                    _NegotiableFactoryList.RemoveAt(i);
                    return;
                }
            }
        }

        public void MakeRequestOrDemand(Character requester, Character responder, Negotiable request, bool allowPCBacktrack = false)
        {
            if (Game.Debug.IsDebugMode)
                Log.Debug($"{requester} will make request or demand to {responder} (request = '{request}', {request.NegotiableType})");

            // Offers skip the request or demand step and go straight to the target's response.
            if (request.NegotiableType == NegotiableType.Offer)
            {
                RespondToRequest(requester, responder, request);
                return;
            }

            // The player gets the interactive request or demand flow. An AI requester goes to the
            // AI with false as its final argument.
            if (requester.IsPlayerCharacter())
                PlayerRequestOrDemand.Do(responder, request, allowPCBacktrack);
            else
                AI.RequestOrDemand(requester, responder, request, false);
        }

        /// <summary>
        /// Responds to a request. If the responder isn't the player, simulated either "AI" state:
        ///     - If the responder's utility function is positive for the request, accepts.
        ///     - If the responder's utility function is negative for the request, generates a hypothetical counter-acceptance and compares
        ///         the hypothetical response to the utility value of the request.
        ///         - If the player's opinion of the counter-acceptance is better than the request, accepts
        ///         - Otherwise, refuses.
        /// This function should only be called on private negotiations, otherwise it contains simulated decisions.
        /// </summary>
        public void RespondToRequest(Character requester, Character responder, Negotiable request, bool allowPCToRespond = true)
        {
            // The responder is made aware of the requester, and the request is marked proposed,
            // before any response is chosen.
            VisibilityDom.EnsureAwarenessOf(responder, requester);
            request.Proposed();

            if (responder.IsPlayerCharacter())
            {
                // A player responder gets a separate flow for favour requests. Every other
                // negotiable type goes through the trade response.
                if (request.NegotiableType == NegotiableType.FavourRequest)
                    BakedStorylets.PlayerResponse.FavourRequestResponse(requester, request);
                else
                    BakedStorylets.PlayerResponse.TradeResponse(requester, request, allowPCToRespond);
            }
            else
                AI.Respond(requester, responder, request, null);
        }

        /// <summary>
        /// Responds to a demand. If the responder isn't the player, simulated either "AI" state:
        ///     - If the responder's utility function is positive for the request, accepts.
        ///     - If the responder's utility function is negative for the request, generates a hypothetical counter-acceptance and compares
        ///         the hypothetical response to the utility value of the request.
        ///         - If the player's opinion of the counter-acceptance is better than the request, accepts
        ///         - Otherwise, refuses.
        /// This function should only be called on private negotiations, otherwise it contains simulated decisions.
        /// </summary>
        public void RespondToDemand(Character requester, Character responder, Negotiable request, Negotiable threat)
        {
            // Both the demand and its threat are marked proposed before the response.
            VisibilityDom.EnsureAwarenessOf(responder, requester);
            request.Proposed();
            threat.Proposed();

            if (responder.IsPlayerCharacter())
                BakedStorylets.PlayerResponse.DemandResponse(requester, request, threat);
            else
                AI.Respond(requester, responder, request, threat);
        }


        public void AppendAllPossibleRequests(Character actor, IList<ICharacterAction> actionList)
        {
            if (!actor.IsAlive())
                return;

            // One pooled list with room for 1000 items is reused for every target and cleared at
            // the start of each target's pass.
            using (var resultsList = PooledList<Negotiable>.Get(1000))
            {
                for (int i = 0, length = actor.KnownCharacterList.Count; i < length; ++i)
                {
                    var target = actor.KnownCharacterList[i];
                    if (!target.IsAlive())
                        continue;

                    resultsList.Clear();

                    for (int factoryIndex = 0, factoryCount = NegotiableFactoryList.Count; factoryIndex < factoryCount; ++factoryIndex)
                    {
                        // Factories whose tutorial lock is not yet unlocked are skipped entirely.
                        if (Game.TutorialStateManager.IsUnlocked(NegotiableFactoryList[factoryIndex].TutorialLock))
                        {
                            // For asks and favour requests, the target is the acting party and the
                            // actor is its target. Offers have the actor act toward the target.
                            if (NegotiableFactoryList[factoryIndex].GeneratesAsks)
                                NegotiableFactoryList[factoryIndex].AppendNegotiables(target, actor, NegotiableType.Request, resultsList);
                            if (NegotiableFactoryList[factoryIndex].GeneratesOffers)
                                NegotiableFactoryList[factoryIndex].AppendNegotiables(actor, target, NegotiableType.Offer, resultsList);
                            if (NegotiableFactoryList[factoryIndex].GeneratesFavourRequests)
                                NegotiableFactoryList[factoryIndex].AppendNegotiables(target, actor, NegotiableType.FavourRequest, resultsList);
                        }
                    }

                    // Each negotiable becomes its own NegotiationAIAction, in factory order.
                    for (int negIndex = 0, negCount = resultsList.Count; negIndex < negCount; ++negIndex)
                        actionList.Add(new NegotiationAIAction(Game, actor, target, resultsList[negIndex]));
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// A door that opens up a negotiation. This implents the needed call to get our prognosis function to evaluate the offer.
    /// </summary>
    class NegotiationOpenerAction : CharacterActionOnTargetCharacter
    {
        readonly Negotiable Negotiable;

        /// <summary>
        /// The action counts as a request when the other character, not the player, would carry out
        /// the negotiable.
        /// </summary>
        bool IsRequest => !Negotiable.Actor.IsPlayerCharacter();

        public override Cost Cost => Negotiable.PlayerActionCost;
        public override string Name
        {
            get
            {
                if (IsRequest)
                {
                    // If, for any of our factories, we have any compatible player demands, we label this as a demand
                    if (Game.Domains.Get<NegotiationDom>().PlayerRequestOrDemand.AtLeastOneCompatibleThreat(TargetCharacter, Negotiable))
                        return "Negotiation.RequestOrDemandAction";
                    else
                        return "Negotiation.RequestAction";
                }
                else
                    return "Negotiation.OfferAction";
            }
        }
        public override string HelpTopic => Negotiable.HelpTopic;

        /// <summary>
        /// The target is always the other party: the negotiable's target when the player acts,
        /// otherwise its actor.
        /// </summary>
        public NegotiationOpenerAction(Game game, Negotiable negotiable) : base(game, game.PlayerCharacter, negotiable.Actor.IsPlayerCharacter() ? negotiable.TargetCharacter : negotiable.Actor)
        {
            Negotiable = negotiable;
            TutorialLock = Telmetra.StarDynasties.Engine.RevisedTutorial.TutorialLock.Negotiation;
        }

        public override string[] GetHierarchy() => Negotiable.GetActionHierarchy();
        public override string GetCategory(Entity context)
        {
            return "Negotiate";
        }

        protected override string GetTitleScriptKey(Entity context)
        {
            // If we have a relationship in mind, use that
            if (context is Character character && (character == Actor || character == TargetCharacter))
            {
                return base.GetTitleScriptKey(context);
            }
            // Otherwise, use a generic title
            else
                return base.GetTitleScriptKey(null);
        }

        public override IEnumerable<MoralAct> GetMoralActs()
        {
            var results = new List<MoralAct>();
            // Collects the moral acts of the negotiable being carried out. Offers also add the
            // acts tied to accepting a favour.
            Negotiable.AppendAcceptMoralActs(Actor, results);

            if (Negotiable.NegotiableType == NegotiableType.Offer)
                Negotiable.AppendAcceptFavourMoralActs(results);

            return results;
        }

        protected override Dictionary<string, object> GetTextParameterDictionary()
        {
            var dict = base.GetTextParameterDictionary();
            // Requests and offers expose their negotiable and consequence under different
            // parameter names, so text keys must use the matching names.
            if (IsRequest)
            {
                dict["Request"] = Negotiable;
                dict["RequestConsequence"] = NegotiableConsequence.Get(Negotiable);
            }
            else
            {
                dict["Offer"] = Negotiable;
                dict["OfferConsequence"] = NegotiableConsequence.Get(Negotiable);
            }
            return dict;
        }

        public override Telmetra.StarDynasties.Engine.Text.LazyText GetDescription(bool forceVisibility)
        {
            var text = base.GetDescription(forceVisibility);

            // Two line breaks set the prediction apart from the base description that comes before
            // it.
            text.Append(Environment.NewLine + Environment.NewLine);

            Game.Domains.Get<NegotiationDom>().PlayerRequestOrDemand.Predict(TargetCharacter, Negotiable, text, false);

            return text;
        }

        public override void Do()
        {
            // The player is always the requester, and backtracking is turned off.
            Game.Domains.Get<NegotiationDom>().MakeRequestOrDemand(Game.PlayerCharacter, TargetCharacter, Negotiable, false);
        }
    }
}
