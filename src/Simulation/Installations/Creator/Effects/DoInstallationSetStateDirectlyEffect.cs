namespace Telmetra.StarDynasties.Engine.Simulation.Installations.Creator.Effects
{
    using Telmetra.StarDynasties.Engine.Creator.Editor;
    using Telmetra.StarDynasties.Engine.Creator.Story;
    using Telmetra.StarDynasties.Engine.Creator.Story.Context;
    using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
    using Telmetra.StarDynasties.Engine.Memory.Collections;
    using System.Reflection;

    /// <summary>
    /// Sets an installation's state directly in every linked system, without the emotion handling
    /// the repair and abandon effects use.
    /// </summary>
    internal class DoInstallationSetStateDirectlyEffect : StoryNodeEffect
    {
        private readonly StoryStringNode InstallationBlueprintIDNode;
        private readonly ListLink<StarSystem> StarSystemListLink;
        /// <summary>
        /// The selector offers exactly the members of the private State enum below.
        /// </summary>
        private readonly StoryEnumSelectionNode<State> StateSelector;
        private InstallationsDom InstallationsDom;

        public DoInstallationSetStateDirectlyEffect() : base()
        {
            AddFixedChild(InstallationBlueprintIDNode = new StoryStringNode(StringPropertySize.Small, false, "Installation ID"));
            AddFixedChild(StarSystemListLink = new ListLink<StarSystem>(null));
            AddFixedChild(StateSelector = new StoryEnumSelectionNode<State>(null, null));
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();

            if (Game != null)
                InstallationsDom = Game.Domains.Get<InstallationsDom>();
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            using (PooledList<StarSystem> starSystems = PooledList<StarSystem>.Get(4))
            {
                StarSystemListLink.Get(starSystems);

                for (int i = 0; i < starSystems.Count; i++)
                {
                    StarInstallations installations = starSystems[i].Get<StarInstallations>();
                    if (installations != null)
                    {
                        Installation installation = installations.GetInstallation(InstallationBlueprintIDNode.GetValue());
                        if (installation != null)
                        {
                            // Any selection outside the two handled states falls through and
                            // changes nothing.
                            switch (StateSelector.GetSelectedItem())
                            {
                                case State.Functional:
                                    // Both flags are passed as true; their meaning is defined by
                                    // SetStateFunctional.
                                    installation.SetStateFunctional(true, true);
                                    break;
                                case State.InDisrepair:
                                    installation.SetStateInDisrepair(true);
                                    break;
                            }
                        }
                    }
                }
            }
        }

        public override string GetDescriptionScript()
        {
            InstallationBlueprintElement blueprint = InstallationsDom.Blueprints.GetBlueprint(InstallationBlueprintIDNode.GetValue());

            if (blueprint != null)
            {
                // Description reuses the repair and abandon text keys, so the editor reads the
                // same as those effects.
                switch (StateSelector.GetSelectedItem())
                {
                    case State.Functional:
                        return Parameters.Format("Prediction.Effect.DoInstallationRepair",
                            "Installation", blueprint.InstallationName,
                            "StarSystemList", StarSystemListLink.GetDescriptionScript());
                    case State.InDisrepair:
                        return Parameters.Format("Prediction.Effect.DoInstallationAbandon",
                            "Installation", blueprint.InstallationName,
                            "StarSystemList", StarSystemListLink.GetDescriptionScript());
                }
            }
            // Reached for an unknown blueprint or an unhandled state.
            return null;
        }

        /// <summary>
        /// Kept out of renaming so the enum member names stay stable where they are stored or shown
        /// by name.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private enum State
        {
            Functional,
            InDisrepair,
        }
    }
}
