/*
 * Wires the arrest feature into the rest of the game when the domain wakes. It registers two
 * story-event lists with StoryEventsDom and creates the arrest moral-act factory. It adds arrest
 * and free player actions, two negotiable factories and a state checker. It also hangs an
 * EscalateChargeAgainstJailor node under five AI trees. Awake looks the other domains up through
 * Game.Domains.Get, so they must already be obtainable when this domain wakes.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.Common;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Actions;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.States;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents;

namespace Telmetra.StarDynasties.Engine.Simulation.ArrestDom
{
	class ArrestDom : Domain
	{
		/// <summary>
		/// Exposed so callers can ask for the moral acts an arrest would carry; it is set once in
		/// Awake and is null before then.
		/// </summary>
		public ArrestMoralActFactory ArrestCrime
		{ get; private set; }

		public StoryEventsList<StoryEventWhenCharacterIsArrested, Character> StoryEventsOnArrested
		{ get; private set; }

		public StoryEventsList<StoryEventWhenCharacterIsReleased, Character, House, Character> StoryEventsOnReleased
		{ get; private set; }

		public override void Awake()
		{
			base.Awake();

			// The list is assigned inside the Add call, so the property and the registered list
			// are the same instance.
			Game.Domains.Get<StoryEventsDom>().Add(StoryEventsOnArrested = new StoryEventsList<StoryEventWhenCharacterIsArrested, Character>(Game));
			Game.Domains.Get<StoryEventsDom>().Add(StoryEventsOnReleased = new StoryEventsList<StoryEventWhenCharacterIsReleased, Character, House, Character>(Game));

			ArrestCrime = new ArrestMoralActFactory(Game);

			AddPlayerActionFactory(new ArrestPlayerActionFactory(Game));
			AddPlayerActionFactory(new FreePlayerActionFactory(Game));
			Game.Domains.Get<NegotiationDom>().AddFactory(new FreeNegotiableFactory(Game));
			Game.Domains.Get<StateDom>().AddChecker(new ArrestStateChecker(Game));

			// Each AI tree receives its own node instance rather than sharing one.
			Game.AI.LeaderAI.Get<LeaderSurvival>().AddChildNode(new EscalateChargeAgainstJailor(Game));
			Game.AI.RulerAI.Get<RulerSurvival>().AddChildNode(new EscalateChargeAgainstJailor(Game));
			Game.AI.NobleAI.AddChildNode(new EscalateChargeAgainstJailor(Game));
			Game.AI.MemberAI.AddChildNode(new EscalateChargeAgainstJailor(Game));
			Game.AI.RulingMemberAI.AddChildNode(new EscalateChargeAgainstJailor(Game));
			Game.Domains.Get<NegotiationDom>().AddFactory(new ExecuteArrestedNegotiableFactory(Game));
		}
	}
}
