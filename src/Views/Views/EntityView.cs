/*
 * Base for views that wrap an Entity model; it fixes the members that every entity view offers:
 * visibility, naming, states at a time, debug hooks, and the related character, house, star
 * system, faction and league. The *AtTime lookups are abstract, so each subclass decides how to
 * find the related entity at a WorldTime, while the current-time Get* methods are shared and ask
 * the model directly.
 */
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.States;
using Telmetra.StarDynasties.Engine.Text;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Military;

namespace Telmetra.StarDynasties.Engine.Views.Views
{
    public abstract class EntityView : ViewBase
    {
        public abstract bool IsVisible { get; }

        /// <summary>
        /// Uses as, so this is null when the model is not an Entity rather than throwing.
        /// </summary>
        internal Entity Entity { get { return Model as Entity; } }

        public virtual IEnumerable<DebugAction> DebugStoryEvents { get { ConfirmState(); return Game.Debug.GetStoryEvents(Model as Entity); } }

        public virtual IEnumerable<IEntityState> GetStates(WorldTime atTime) { ConfirmState(); return Game.Domains.Get<StateDom>().GetStates(Model as Entity, atTime); }

        public virtual IEnumerable<DebugAction> GetDebugActions(DebugVisibility maxVis = DebugVisibility.Public) { ConfirmState(); return Game.Debug.GetDebugActions(Model as Entity, maxVis); }
        /// <summary>
        /// Overload for actions aimed at another view: a target whose model is not an Entity yields
        /// an empty sequence instead of a call into Game.Debug, and this form skips ConfirmState.
        /// </summary>
        public virtual IEnumerable<DebugAction> GetDebugActions(ViewBase target, DebugVisibility maxVis = DebugVisibility.Public) { var entity = target.Model as Entity; return entity == null ? Enumerable.Empty<DebugAction>() : Game.Debug.GetDebugActions(Model as Entity, entity, maxVis); }
        
        public virtual IEnumerable<DebugGetData> GetDebugGetDatas(DebugVisibility maxVis = DebugVisibility.Public) { ConfirmState(); return Game.Debug.GetDebugGetDatas(Model as Entity, maxVis); }
        /// <summary>
        /// Same target rule as the GetDebugActions overload: a non-Entity target gives
        /// Enumerable.Empty, and maxVis defaults to Public.
        /// </summary>
        public virtual IEnumerable<DebugGetData> GetDebugGetDatas(ViewBase target, DebugVisibility maxVis = DebugVisibility.Public) { var entity = target.Model as Entity; return entity == null ? Enumerable.Empty<DebugGetData>() : Game.Debug.GetDebugGetDatas(Model as Entity, entity, maxVis); }

        public abstract string GetName(bool forceVisibility = false);

        public abstract CharacterView GetCharacterAtTime(WorldTime atTime);
        public abstract HouseView GetHouseAtTime(WorldTime atTime);
        public abstract StarSystemView GetStarSystemAtTime(WorldTime atTime);
        public abstract FactionView GetFactionAtTime(WorldTime atTime);
        public abstract LeagueView GetLeagueAtTime(WorldTime atTime);

        /// <summary>
        /// These current-time lookups share one implementation, each wrapping the model's own
        /// answer in the matching view type.
        /// </summary>
        public CharacterView GetCharacter() { ConfirmState(); return GetView<CharacterView>(Model.GetCharacter()); }
        public HouseView GetHouse() { ConfirmState(); return GetView<HouseView>(Model.GetHouse()); }
        public StarSystemView GetStarSystem() { ConfirmState(); return GetView<StarSystemView>(Model.GetStarSystem()); }
        public FactionView GetFaction() { ConfirmState(); return GetView<FactionView>(Model.GetFaction()); }
        public LeagueView GetLeague() { ConfirmState(); return GetView<LeagueView>(Model.GetLeague()); }
    }
}
