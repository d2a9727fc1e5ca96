/*
 * Tutorial that turns on rebellion and deposition gameplay, ordered after WarTutorial by its After
 * attribute. InitializeExt caches the politics, negotiation and suggestion domains and registers
 * an advisor update. EnableFeatures then plugs AI nodes, player action factories and negotiable
 * factories into those domains and the game's AI trees, and DisableFeatures takes the same items
 * out again by type. Both feature methods rely on the cached domain fields, so InitializeExt has
 * to run before either of them.
 */
using System.Reflection;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation.Negotiables;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Suggestions;
using Telmetra.StarDynasties.Engine.Politics.AI;
using Telmetra.StarDynasties.Engine.AI.Common;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI.Nodes;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI;

#pragma warning disable 649

namespace Telmetra.StarDynasties.Engine.Simulation.Politics
{
    [After(typeof(WarTutorial))]
    [Obfuscation(ApplyToMembers=false, Exclude=true)]
    class RebellionTutorial : Tutorial
    {
        /// <summary>
        /// These domain fields are set in InitializeExt and stay null until then, while both
        /// feature methods dereference them.
        /// </summary>
        PoliticsDom PoliticsDom;
        NegotiationDom NegotiationDom;
        SuggestionGenerator SuggestionGenerator;

        protected override void InitializeExt()
        {
            base.InitializeExt();

            PoliticsDom = Game.Domains.Get<PoliticsDom>();
            NegotiationDom = Game.Domains.Get<NegotiationDom>();
            SuggestionGenerator = Game.Domains.Get<SuggestionGenerator>();
            AddUpdate("Politics.RebellionTutorial", AdvisorType.Standard, HouseRole.Administration);
        }

        protected override void EnableFeatures()
        {
            base.EnableFeatures();

            // Ruler aggression gains raiding and leader-betrayal considerations. The AI prefix
            // resolves to this namespace's own AI sub-namespace, not Engine.Politics.AI.
            Game.AI.RulerAI.Get<RulerAggression>().AddChildNode(new ConsiderRaidingSystems(Game));
            Game.AI.RulerAI.Get<RulerAggression>().AddChildNode(new AI.ConsiderBetrayingLeader(Game));

            // Leader aggression gains deposing checks over each ruler and each leader from
            // Engine.Politics.AI, plus archon betrayal from the local AI namespace.
            Game.AI.LeaderAI.Get<LeaderAggression>().AddChildNode(new Engine.Politics.AI.ConsiderDeposingEachRuler(Game));
            Game.AI.LeaderAI.Get<LeaderAggression>().AddChildNode(new Engine.Politics.AI.ConsiderDeposingEachLeader(Game));
            Game.AI.LeaderAI.Get<LeaderAggression>().AddChildNode(new AI.ConsiderBetrayingArchon(Game));

            // These factories give the player deposing and leader-rebellion actions through
            // PoliticsDom.
            PoliticsDom.AddPlayerActionFactory(new DeposeRulerPlayerActionFactory(Game));
            PoliticsDom.AddPlayerActionFactory(new DeposeLeaderPlayerActionFactory(Game));
            PoliticsDom.AddPlayerActionFactory(new LeaderRebellionPlayerActionFactory(Game));

            // These factories let negotiations offer allegiance changes, rebellions and
            // depositions as negotiable terms.
            NegotiationDom.AddFactory(new ChangeAllegianceNegotiableFactory(Game));
            NegotiationDom.AddFactory(new ChangeFactionAllegianceNegotiableFactory(Game));
            NegotiationDom.AddFactory(new RulerOrLeaderRebellionNegotiableFactory(Game));
            NegotiationDom.AddFactory(new DeposeRulerOrLeaderNegotiableFactory(Game));

            // PoliticsDom becomes a suggestion source only while these features are enabled.
            SuggestionGenerator.Add(PoliticsDom);
        }

        protected override void DisableFeatures()
        {
            base.DisableFeatures();

            // Each removal names a type that EnableFeatures added. When a feature is added there,
            // a matching removal belongs here, or the item stays registered after disabling.
            Game.AI.RulerAI.Get<RulerAggression>().Remove<ConsiderRaidingSystems>();
            Game.AI.RulerAI.Get<RulerAggression>().Remove<AI.ConsiderBetrayingLeader>();

            Game.AI.LeaderAI.Get<LeaderAggression>().Remove<Engine.Politics.AI.ConsiderDeposingEachRuler>();
            Game.AI.LeaderAI.Get<LeaderAggression>().Remove<Engine.Politics.AI.ConsiderDeposingEachLeader>();
            Game.AI.LeaderAI.Get<LeaderAggression>().Remove<AI.ConsiderBetrayingArchon>();
            
            PoliticsDom.RemovePlayerActionFactory<DeposeRulerPlayerActionFactory>();
            PoliticsDom.RemovePlayerActionFactory<DeposeLeaderPlayerActionFactory>();
            PoliticsDom.RemovePlayerActionFactory<LeaderRebellionPlayerActionFactory>();

            NegotiationDom.RemoveFactory<ChangeAllegianceNegotiableFactory>();
            NegotiationDom.RemoveFactory<ChangeFactionAllegianceNegotiableFactory>();
            NegotiationDom.RemoveFactory<RulerOrLeaderRebellionNegotiableFactory>();
            NegotiationDom.RemoveFactory<DeposeRulerOrLeaderNegotiableFactory>();

            // Finishes mirroring EnableFeatures by dropping PoliticsDom as a suggestion source.
            SuggestionGenerator.Remove(PoliticsDom);
        }
    }
}
