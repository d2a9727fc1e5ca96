/*
 * Runs game creation and game loading on named background threads and reports progress and results
 * through events. It also defines the save summary that can be read without loading the whole
 * game. Creation hands the config and the current event delegates to a GameCreator. Loading
 * deserializes the full game, finishes it and starts its thread, then raises GameLoadingProgressed
 * at 100 and GameLoaded, or GameLoadFailed on any exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.Appearance;
using Telmetra.StarDynasties.Engine.Simulation.Initialisation;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Steam;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using log4net;

using Telmetra.StarDynasties.Engine.Diagnostics;


namespace Telmetra.StarDynasties.Engine {
	public class GameLoader {
		private static ILog Log;

		private Dictionary<Game, GameConfig> GameConfigDictionary;

		/// <summary>
		/// Main.Start configures log4net on its first run, so the logger is fetched only after it.
		/// </summary>
		static GameLoader() {
			Main.Start();
			Log = LogManager.GetLogger(typeof(GameLoader));
		}

		public GameLoader() {
			this.GameConfigDictionary = new Dictionary<Game,GameConfig>();
		}

		public event EventHandler<GameCreationProgressedEventArgs> GameCreationProgressed;
		public event EventHandler<GameCreatedEventArgs> GameCreated;
		public event EventHandler<GameLoadingProgressedEventArgs> GameLoadingProgressed;
		public event EventHandler<GameLoadedEventArgs> GameLoaded;
		public event EventHandler<GameLoadFailedEventArgs> GameLoadFailed;

		/// <summary>
		/// Returns at once; the creation events are raised on the worker thread, not the caller's.
		/// As a background thread it does not keep the process alive.
		/// </summary>
		public void CreateGame(GameConfig gameConfig) {
			Thread thread = new Thread(new ThreadStart(delegate { 
				Diagnostics.Error.RaiseUnhandledExceptionsAsErrorsIfNoDebuggerAttached(delegate {CreateGameThread(gameConfig);});
			}));
			
			thread.Name = "Create Game";
			thread.IsBackground = true;
			thread.Start();
		}


		/// <summary>
		/// Reads only the GameSummary persist group and takes the first retrieved object. Any
		/// failure yields null, including a missing or malformed file; an object of another type
		/// also yields null.
		/// </summary>
		public static SavedGameSummary GetSaveSummary(string filename) {

			try {
				//force check for malformed file etc
				return Deserializer.Retrieve(filename, (int)Game.PersistAttributeGroups.GameSummary)[0] as SavedGameSummary;
			} catch {
				return null;
			}
		}

		public void LoadGame(string filename) {
			Thread thread = new Thread(new ThreadStart(delegate {
				Diagnostics.Error.RaiseUnhandledExceptionsAsErrorsIfNoDebuggerAttached(delegate { LoadGameThread(filename); });
			}));

			thread.Name = "Load Game";
			thread.IsBackground = true;
			thread.Start();
		}

		private void CreateGameThread(GameConfig gameConfig) {
			Main.EnsureCreatorPackLibraryLoaded();
			// The event delegates are copied here, so handlers added later are not called. With no
			// GameCreated handler, the GameCreator constructor throws ArgumentNullException on
			// this thread.
			var gameCreator = new GameCreator(gameConfig, GameCreated, GameCreationProgressed);
			gameCreator.CreateAndInitializeSimulationThread();
		}

		private void Game_GameTickStarting(object sender, GameTickStartingEventArgs e) {
			Game game = (Game)sender;
			GameConfig config;
			lock (this.GameConfigDictionary) {
				config = this.GameConfigDictionary[game];
			}
			bool housePlayerSet = false;
			if (TimeDom.YearsToTicks(config.AgeOfGalaxyInYears) <= game.Galaxy.CurrentTime.Tick) {
				housePlayerSet = game.Domains.Get<InitialisationDom>().TrySetPlayerHouseAndReportSuccessRevised(config);
			}
			if (housePlayerSet) {
				game.GameTickStarting -= Game_GameTickStarting;
				if (config.StartInStoryMode) {
					game.SwitchToStoryMode();
				}

				game.AwaitStart();
				if (GameCreationProgressed != null) {
					GameCreationProgressed(this, new GameCreationProgressedEventArgs(config, 100));
				}
				if (GameCreated != null) {
					GameCreated(this, new GameCreatedEventArgs(game));
				}
			} else {
				float progress = Math.Min(99, (game.Galaxy.CurrentTime.Tick * 100f) / TimeDom.YearsToTicks(config.AgeOfGalaxyInYears));
				if (GameCreationProgressed != null) {
					GameCreationProgressed(this, new GameCreationProgressedEventArgs(config, progress));
				}
			}
		}

		private void LoadGameThread(string filename) {
			try {
				Main.EnsureCreatorPackLibraryLoaded();

				List<object> objects;
				// With the Full group, the Game sits at index 1, and objects receives every
				// deserialized object for FinishGameLoading. If index 1 is not a Game, the null
				// makes the next call throw and the load is reported as failed.
				Game game = Deserializer.Retrieve(filename, out objects, (int)Game.PersistAttributeGroups.Full)[1] as Game;
				game.FinishGameLoading(objects);
				
				Game.StartThread(game, null);

				if (GameLoadingProgressed != null) {
					GameLoadingProgressed(this, new GameLoadingProgressedEventArgs(filename, 100));
				}

				if (GameLoaded != null) {
					GameLoaded(this, new GameLoadedEventArgs(game));
				}
			} catch (Exception e) {
				if (GameLoadFailed != null) {
					GameLoadFailed(this, new GameLoadFailedEventArgs(filename, "Error while trying to load game", e));
				}
			}
		}

		#region SavedGameSummary
		
		/// <summary>
		/// Summary of a save, read by GetSaveSummary without loading the full game; only members
		/// marked PersistableProperty are written.
		/// </summary>
		public class SavedGameSummary : IPersistable {
			[PersistableProperty]
			public string Version { get; private set;}
			[PersistableProperty]
			public string ID { get; private set;}
			
			[PersistableProperty]
			public string CharacterName { get; private set;}
			[PersistableProperty]
			public bool IsStoryMode { get; private set;}

			/// <summary>
			/// Neither time is persisted directly; the private long properties below carry them as
			/// DateTime binary values.
			/// </summary>
			public DateTime WorldTime { get; private set;}
			public DateTime SaveTime { get; private set;}
			[PersistableProperty]
			private long WorldTimeForNewPersistanceFramework {
				get {
					return this.WorldTime.ToBinary();
				} set {
					this.WorldTime = DateTime.FromBinary(value);
				}
			}
			[PersistableProperty]
			private long SaveTimeForNewPersistanceFramework {
				get {
					return DateTime.Now.ToBinary();
				} set {
					this.SaveTime = DateTime.FromBinary(value);
				}
			}
			[PersistableProperty]
			public string FactionName { get; private set;}
			[PersistableProperty]
			[ModifyInNextMajorRelease]
			public string FactionShortName { get; private set; }
			[PersistableProperty]
			public HouseFlag FactionFlag { get; private set;}
			[PersistableProperty]
			public string CapitalSystemName { get; private set;}
			[PersistableProperty]
			public SavedGameSummaryPortrait CharacterPortrait { get; private set;}
			

			#region constructor
			/// <summary>
			/// Version, ID and WorldTime are always filled; the player-dependent fields stay null
			/// or default when the game has no player character.
			/// </summary>
			internal SavedGameSummary(Game game) {
				this.Version = Main.Version.ToString();
				this.ID = game.ID;
				this.WorldTime = game.Domains.Get<TimeDom>().GetCurrentDateTime();

				if (game.PlayerCharacter != null) {
					this.CharacterName = game.PlayerCharacter.GetName(true);
					this.IsStoryMode = game.IsInStoryMode;
					this.FactionName = game.PlayerHouse.GetFaction().GetName(true);
					this.FactionFlag = game.Domains.Get<PoliticsDom>().GetFlag(game.PlayerHouse.GetFaction());
					this.CapitalSystemName = game.PlayerHouse.GetFaction().CapitalSystem.GetName(false);
					this.CharacterPortrait = new SavedGameSummaryPortrait(game);
				}
			}
			#endregion

			/// <summary>
			/// Copy of the player's look taken at save time. Each AtTime method ignores its
			/// argument and returns the stored value, and RankInHouse is fixed at Head.
			/// </summary>
			public class SavedGameSummaryPortrait : Appearance.IPortrait, IPersistable, IRetrievedHandler {
				[PersistableProperty]
				public int ID { get; private set; }
				[PersistableProperty]
				public int AgeInYears { get; private set; }
				[PersistableProperty]
				public bool IsDead { get; private set; }
				[PersistableProperty]
				public bool IsVisible { get; private set; }
				[PersistableProperty]
				public int AccessoryID { get; private set; }
				[PersistableProperty]
				public int CostumeID { get; private set; }
				[PersistableProperty]
				public int HairID { get; private set; }
				[PersistableProperty]
				public int FaceID { get; private set; }
				[PersistableProperty]
				public int EyesID { get; private set; }
				[PersistableProperty]
				public int EyebrowsID { get; private set; }
				[PersistableProperty]
				public int NoseID { get; private set; }
				[PersistableProperty]
				public int MouthID { get; private set; }
				[PersistableProperty]
				public BiologicalSex Sex { get; private set; }
				[PersistableProperty]
				public RGBColor CostumeBaseColor { get; private set; }
				[PersistableProperty]
				public RGBColor CostumeHighlightColor { get; private set; }
				[PersistableProperty]
				public RGBColor IrisColor { get; private set; }
				[PersistableProperty]
				public RGBColor HairColor { get; private set; }
				[PersistableProperty]
				public float SkinColor_HueShift { get; private set; }
				[PersistableProperty]
				public float SkinColor_ValueShift { get; private set; }
				[PersistableProperty]
				public float SkinColor_DarkContrast { get; private set; }
				[PersistableProperty]
				public HouseType RankOfHouse { get; private set; }

				public SocialRank.RankInHouse RankInHouse {
					get {
						return SocialRank.RankInHouse.Head;
					}
				}

				#region constructor
				/// <summary>
				/// Dereferences the player and its AppearanceComponent, so both must exist; the
				/// summary constructor calls this only after checking PlayerCharacter.
				/// </summary>
				internal SavedGameSummaryPortrait(Game game) {
					game.Domains.Get<AppearanceDomain>();
					var player = game.PlayerCharacter;
					var appearanceCmpt = player.Get<Appearance.Components.AppearanceComponent>();

					ID = player.PortraitAdjustedID;
					AgeInYears = game.Domains.Get<PersonalDom>().GetAgeInYears(player);
					IsDead = !player.IsAlive();
					IsVisible = true;

					AccessoryID = appearanceCmpt.AccessoryID;

					var hairData = appearanceCmpt.HairData;
					HairID = hairData.HairID;
					HairColor = hairData.Color;

					CostumeID = appearanceCmpt.CostumeID;
					CostumeBaseColor = appearanceCmpt.CostumeBaseColor;
					CostumeHighlightColor = appearanceCmpt.CostumeHighlightColor;

					var facialData = appearanceCmpt.FacialFeatureData;
					FaceID = facialData.FaceID;
					EyesID = facialData.EyesID;
					EyebrowsID = facialData.EyebrowsID;
					NoseID = facialData.NoseID;
					MouthID = facialData.MouthID;
					IrisColor = facialData.IrisColor;
					Sex = player.Sex;

					var skinData = appearanceCmpt.SkinData;
					SkinColor_ValueShift = skinData.ValueShift;
					SkinColor_HueShift = skinData.HueShift;
					SkinColor_DarkContrast = skinData.DarkContrast;
					RankOfHouse = game.PlayerCharacter.House.GetHouseType();
				}
				#endregion

				public int GetAgeInYearsAtTime(WorldTime atTime) {
					return this.AgeInYears;
				}

				public RGBColor GetCostumeBaseColorAtTime(WorldTime atTime) {
					return this.CostumeBaseColor;
				}

				public RGBColor GetCostumeHighlightColor(WorldTime atTime) {
					return this.CostumeHighlightColor;
				}

				public void OnRetrieved() {
					//all saves post test participation and which ignore the 1000 yr save requirement will have this value set to unknown upon retrieval
					//just assume they were leading houses
					if (this.RankOfHouse == HouseType.Unknown) {
						this.RankOfHouse = HouseType.Leading;
					}
				}

				public HouseType GetRankOfHouseAtTime(WorldTime atTime) {
					return this.RankOfHouse;
				}

				public SocialRank.RankInHouse GetRankInHouseAtTime(WorldTime atTime) {
					return this.RankInHouse;
				}

				public bool WasDeadAtTime(WorldTime atTime) {
					return this.IsDead;
				}
			}
		}
		#endregion
	}
}
