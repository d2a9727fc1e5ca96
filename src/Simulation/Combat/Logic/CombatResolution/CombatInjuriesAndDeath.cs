/*
 * Settles the personal fate of fleet commanders after a battle. For each participating house it
 * takes that house's commander, rolls one random value, and kills them, marks them for injury, or
 * spares them. Each death and each injury is wrapped in its own event update, with the inheritance
 * or health change recorded under a Replace child edge. Characters passed to ProtectCharacter skip
 * both the death roll and the KilledInCombat flag check, but can still be injured. HealthDom and
 * InheritanceDom are fetched once, in the constructor.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.HealthSys;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Inheritance;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.Combat;
using Telmetra.StarDynasties.Engine.Simulation.Combat.AI;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Components;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Creator.Events;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Logic.CombatResolution
{
	internal class CombatInjuriesAndDeath
	{

//================================= // Constant Fields // =================================//

		///<summary>
		///The probability of death, multiplied by the opponent fleet's projected win chance, yields the final probability of death.
		///</summary>
		public const float OpponentPWCtoDeathChanceMultiplier = 0.1f;

//============================ // Core Fields [Auto Init] // ============================//

		private readonly Game Game;

//=========================== // External Refs [Filled] // ============================//

		private readonly HealthDom HealthDom;
		private readonly InheritanceDom InheritanceDom;
		
//========================= // Internal Refs [Protected] // ==========================//

		private readonly List<Character> ProtectedCharacterList = new List<Character>();

//==================================// Constructor //=================================//

		public CombatInjuriesAndDeath(Game game)
		{
//-----------------

			this.Game = game;

		//--External--
			HealthDom = this.Game.Domains.Get<HealthDom>();
			InheritanceDom = this.Game.Domains.Get<InheritanceDom>();
		}

//======================== // Internal Methods [Expose] // ========================//

		public void ProtectCharacter(Character character)
		{
			// Null and duplicate characters are ignored, so each protected character appears at
			// most once.
			if(character != null && !ProtectedCharacterList.Contains(character))
				ProtectedCharacterList.Add(character);
		}
		
//============================= // Internal Methods // =============================//

		private void Do(Fleet fleet, float injuryChance, float deathChance)
		{
			// The initial capacity allows eight entries per participant house, but each house adds
			// at most one commander before the list is shown and cleared.
			using(PooledList<Character> injuryList = PooledList<Character>.Get(fleet.ParticipantHouseList.Count * 8))
			{
			//For each participant
				foreach(House house in fleet.ParticipantHouseList)
				{
				//Determine the outcome for the commander
					DetermineOutcome(fleet.GetCommander(house), fleet.Location, injuryChance, deathChance, injuryList);

				//Now show injuries, if any
					ShowInjuriesOfHouse(fleet.Location, injuryList);
					// Clearing after each house keeps one house's injuries from being shown again
					// along with the next house.
					injuryList.Clear();
				} //Next participant
			}
		}

		private void DetermineOutcome(Character character, StarSystem location, float injuryChance, float deathChance, IList<Character> injuryList)
		{
			// Disabled characters get no roll at all, so they are neither killed nor injured.
			if(character.IsEnabled)
			{
				// One roll drives both checks. Example with deathChance 0.05 and injuryChance 0.2:
				// a roll of 0.03 kills an unprotected commander, 0.1 injures them, and 0.5 leaves
				// them unharmed; a protected commander rolling 0.03 is injured instead.
				float probValue = (float)Game.Random.NextDouble();
				
			//If this character is being protected from death this round, then spare
				if(!ProtectedCharacterList.Contains(character))
				{
					if(probValue < deathChance || character.Get<EntityFlags>().HasFlag("KilledInCombat"))
					{
					//Dead
						EventUpdate update = Game.Events.OpenUpdate ("Combat.KilledInCombatUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
						    update.SetLocation (location);
						    update.AddRelatedCharacter(character, MinimumImportance.Medium, "Character");

						Game.Events.SetNextChildEdge (StoryAbstraction.Replace);
						    InheritanceDom.DeathInheritance.CharacterDied(character);

						Game.Events.CloseUpdate (update);
						// Returning here keeps a dead character from also being added to the
						// injury list.
						return;
					}
				}

			//Otherwise check for an injury
				if(probValue < injuryChance)
					injuryList.Add(character);
			}
		}
		
		private void ShowInjuriesOfHouse(StarSystem location, IList<Character> injuryList)
		{
		//For each listed character
			for(int toDo = 0; toDo < injuryList.Count; toDo++)
			{
				Character character = injuryList[toDo];

			//Add an event
				EventUpdate update = Game.Events.OpenUpdate("Combat.InjuryUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
				    update.SetLocation(location);
				    update.AddRelatedCharacter(character, MinimumImportance.Medium, "Character");

				Game.Events.SetNextChildEdge(StoryAbstraction.Replace);
				    character.Get<CharacterHealth>().BecomeIll(null, injuryList);

				Game.Events.CloseUpdate(update);
			} //Next character
		}
	}
}
