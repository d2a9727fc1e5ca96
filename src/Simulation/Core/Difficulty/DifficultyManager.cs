/*
 * Keeps a difficulty flag on whichever house the player controls, built from the game's current
 * difficulty. On attach it subscribes to player house changes, and on start it adds the flag if
 * the player house lacks one. Each change disposes the previous house's flag and adds a new one to
 * the new house. Debug actions switch the difficulty and then rebuild the flag.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Core.Difficulty {
	using System;
	using System.Collections.Generic;
	using Configuration;
	using Core;
	using DomainComponentModel;
	using Diagnostics;
	using Events;
	using Flags;
	using log4net;
	using StarDynasties.Engine;
	using Text;

	[AttachOnCreate(typeof(Galaxy), false)]
	internal class DifficultyManager : GalaxyComponent, IEntityEventSubscriber<PlayerHouseChangedEventArgs>, IDebugActionFactory {
		#region static fields

		private static readonly ILog Log = LogManager.GetLogger(typeof(DifficultyManager));

		/// <summary>
		/// Calling MilitaryDifficultyFlagEfect.Initialize makes that class's static constructor
		/// run, which registers its difficulty configs in Parameters.
		/// </summary>
		public static void Initialize() {
			Log.Debug("Initializing Static Fields");
			
			MilitaryDifficultyFlagEfect.Initialize();
		}
		#endregion

		public override void OnAttach() {
			base.OnAttach();

			Game.Domains.Get<CoreDom>().PlayerManagement.PlayerHouseChangedEvent.Subscribe(this);
		}

		public override void OnStart() {
			base.OnStart();
			if (Game.PlayerHouse != null) {
				var flags = Game.PlayerHouse.Get<EntityFlags>();
				// The flag is looked up by name first, so starting again does not add a second
				// difficulty flag to the same house.
				if (flags.GetFlag("DifficultyFlag") == null) {
					flags.AddFlag("DifficultyFlag", DifficultyFlag.Get(Game));
				}
			}
		}

		public void HandleEvent(Entity entity, PlayerHouseChangedEventArgs eventArgs) {
			if (eventArgs.PrevPlayerHouse != null) {
				var flag = eventArgs.PrevPlayerHouse.Get<EntityFlags>().GetFlag("DifficultyFlag") as DifficultyFlag;
				if (flag != null)
					flag.Dispose();
			}

			if (eventArgs.NewPlayerHouse != null) {
				eventArgs.NewPlayerHouse.Get<EntityFlags>().AddFlag("DifficultyFlag", DifficultyFlag.Get(Game));
			}
		}


		#region debug

		/// <summary>
		/// Offers only the difficulties that differ from the current one, so with Medium set the
		/// list holds Easy and Hard.
		/// </summary>
		public IEnumerable<DebugAction> GetDebugActions() {
			if (Game.Difficulty != StarDynasties.Engine.Difficulty.Easy) {
				yield return new DebugAction("Set Difficulty: Easy", () => {
					Game.Difficulty = StarDynasties.Engine.Difficulty.Easy;
					ResetFlag();
				});
			}

			if (Game.Difficulty != StarDynasties.Engine.Difficulty.Medium) {
				yield return new DebugAction("Set Difficulty: Medium", () => {
					Game.Difficulty = StarDynasties.Engine.Difficulty.Medium;
					ResetFlag();
				});
			}

			if (Game.Difficulty != StarDynasties.Engine.Difficulty.Hard) {
				yield return new DebugAction("Set Difficulty: Hard", () => {
					Game.Difficulty = StarDynasties.Engine.Difficulty.Hard;
					ResetFlag();
				});
			}
		}

		/// <summary>
		/// The old flag is removed before a new one is added, so the player house holds a single
		/// flag built after Difficulty changed.
		/// </summary>
		private void ResetFlag() {
			if (Game.PlayerHouse != null) {
				Game.PlayerHouse.Get<EntityFlags>().RemoveFlag("DifficultyFlag");
				Game.PlayerHouse.Get<EntityFlags>().AddFlag("DifficultyFlag", DifficultyFlag.Get(Game));
			}
		}

		#endregion
	}
}
