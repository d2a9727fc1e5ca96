/*
 * Caches one view per model object, creating and initializing it on first request, and maps known
 * entity types to their view classes.
 */
using log4net;

namespace Telmetra.StarDynasties.Engine.Views
{
	using System.Collections.Generic;
	using Telmetra.StarDynasties.Engine.Data.Entities;
	using Telmetra.StarDynasties.Engine.Views.Views;
	using System;
	using SimulationEntity = Telmetra.StarDynasties.Engine.DomainComponentModel.Entity;

	class ViewManager
	{
		readonly Game Game;
		readonly Dictionary<object, ViewBase> ViewDictionary = new Dictionary<object, ViewBase>();



		public ViewManager(Game game)
		{
			Game = game;
		}



		public V GetView<V>(object model) where V : ViewBase, new()
		{
			if (model == null)
				return null;

			ViewBase view;
			// The first type requested for a model wins: a later request for a different view type
			// finds the cached entry, and the as-cast returns null.
			if (ViewDictionary.TryGetValue(model, out view))
				return view as V;

			V v = new V();
			v.Initialize(Game, model);
			ViewDictionary[model] = v;
			return v;
		}



		public EntityView GetEntityView(Object model)
		{
			if (model == null)
				return null;

			// Chooses the view class by the model's runtime type, testing in this order; any other
			// type returns null.
			if (model is Character)
				return GetView<CharacterView>(model);
			else if (model is House)
				return GetView<HouseView>(model);
			else if (model is StarSystem)
				return GetView<StarSystemView>(model);
			else if (model is Faction)
				return GetView<FactionView>(model);
			else if (model is League)
				return GetView<LeagueView>(model);
			else
				return null;
		}

		private static readonly ILog Log = LogManager.GetLogger(typeof(ViewManager));
	}
}
