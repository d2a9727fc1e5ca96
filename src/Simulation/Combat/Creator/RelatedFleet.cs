/*
 * A story context element that exposes one fleet, stored in the public Fleet field by outside
 * code, and gates it behind a filter collection. Filtering is lazy and done once: Get runs Match
 * on first use, caches whether the fleet passed, and returns either the fleet or null. HasValue
 * and NumItems both go through Get, so they reflect the filters too. ResetValidMatches clears the
 * cache so the filters run again, and Reset also drops the fleet.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Simulation.Military;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Creator
{
	[HideFromEditor]
	internal class RelatedFleet : StoryNodeContextElement<Simulation.Military.Fleet>
	{
	//A primed combat
		public Simulation.Military.Fleet Fleet;

	//Filters
		bool IsFiltered;
		bool PassedFilters;
		
		FilterCollection<Simulation.Military.Fleet> FilterCollection;
		
//=============================== // Story Node Context // ============================//

		public override bool HasValue
		{ get { return this.Get () != null; } }
		
		public override bool IsList
		{ get { return false; } }
		
		public override int NumItems
		{ get { return this.Get () != null ? 1 : 0; } }
		
//================================= // Constructor // ================================//

		public RelatedFleet() : this(null, null, null)
		{}

		public RelatedFleet(string name = null, string helpInfo = null, 
			string variableName = null) : base(name, helpInfo)
		{
		//Initialise non-saved properties
			IsMandatory = true;
			// Mandatory is forced on and the editor toggle is disabled, so the element cannot be
			// made optional.
			DisableMandatoryToggle();
			SetVariableName(variableName);

        //Filters
			AddFixedChild(FilterCollection = new FilterCollection<Simulation.Military.Fleet>());
		}

//============================== // Matching Methods // ===============================//
		
		public override bool Match()
		{
			if(!IsFiltered)
			{
				// The flag is set before filtering, so a second Match call returns false even when
				// the fleet passed; later readers get the cached outcome through Get instead.
				IsFiltered = true;
				PassedFilters = FilterCollection.PassesFilters (Fleet);
				return PassedFilters;
			}
			else
				return false;
		}
		
		public override void ResetValidMatches()
		{
			IsFiltered = false;
			PassedFilters = false;
		}
		
		public override void Reset ()
		{
			ResetValidMatches();
			Fleet = null;
		}
		
		public override Simulation.Military.Fleet Get()
		{
			Story.Context.EnsureCanGet();

			if(!IsFiltered)
				Match();

			// Example: a fleet that fails one filter makes Get return null, HasValue false and
			// NumItems 0 until ResetValidMatches runs and the filters pass.
			if(PassedFilters == false)
				return null;

			return Fleet;
		}

//================================ // Population // =================================//

		public override void Populate (EventUpdate update)
		{
			//Nothing to do - the variable should have been set as part of the
			//combat context.
		}

//============================= // Description Methods // ===========================//
		
		public override string GetDescriptionScript()
		{
			return null;
		}
		
		public override string GetExplanationScript()
		{
			return null;
		}

//================================= // Story Methods // ==============================//

		public override IVariable GetAsSavedResult()
		{
			return SavedMatcherResult<Simulation.Military.Fleet>.Get(this);
		}
	}
}
