/*
 * Represents one installation in a star system, with a persisted blueprint ID, owning system,
 * state and repair assignment; every display and cost property is read through the linked
 * blueprint. State moves between InDisrepair, UnderRepair and Functional. Entering Functional
 * creates the blueprint's flag effects and calls Added on each, while entering InDisrepair calls
 * Removed, disposes them and clears the list. A repair assignment is held while repairing and is
 * stopped or dropped when the state settles. After loading, RelinkAfterLoad must succeed before
 * any blueprint-backed member is used, because the blueprint reference itself is not persisted.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Installations.Creator;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;
using System;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Installations
{
	class Installation : IInitializable, IPersistable, ITextAppendable
	{
		#region Fields
		[PersistableProperty]
		public RepairInstallationAssignment CurrentRepairInstallation { get; set; }

		[PersistableProperty]
		public string					BlueprintID { get; private set; }
		[PersistableProperty]
		public StarSystem				StarSystem { get; private set; }
		[PersistableProperty]
		public InstallationState		State { get; private set; }

		/// <summary>
		/// Game and EmotionDom are not persisted and are set only through Initialize, which the
		/// constructor also calls.
		/// </summary>
		private Game					Game;
		private EmotionDom				EmotionDom;
		/// <summary>
		/// Only BlueprintID is saved; RelinkAfterLoad rebuilds this reference from it.
		/// </summary>
		private InstallationBlueprintElement	Blueprint;
		/// <summary>
		/// Flag effects applied on behalf of this installation, filled on entering Functional and
		/// emptied on entering InDisrepair.
		/// </summary>
		private List<IFlagEffect>		ActiveFlagEffectList;
		#endregion
		#region Accessors
		public string					NameAsString
		{
			get { return this.Blueprint.InstallationName; }
		}
		public LazyText					Name
		{
			get { return LazyText.Get(this.Blueprint.InstallationName); }
		}
		public IImage					Image
		{
			get { return this.Blueprint.Image; }
		}
		public IImage					ImageTint
		{
			get { return this.Blueprint.TintImage; }
		}
		public RGBColor					BorderColor
		{
			// Special rarity wins first; otherwise only a ranged installation with at least Medium
			// cost and at least Uncommon rarity is yellow, so a ranged, Low-cost, Rare one still
			// returns Transparent. The >= checks rely on the enum order of cost and rarity.
			get
			{
				if (this.Rarity == InstallationRarity.Special)
					return ColorLibrary.Purple;
				if (this.IsRanged == true && this.Cost >= InstallationCost.Medium && this.Rarity >= InstallationRarity.Uncommon)
					return ColorLibrary.Yellow;
				return RGBColors.Transparent;
			}
		}
		public IImage					Icon
		{
			get { return this.Blueprint.Icon; }
		}
		public InstallationCost			Cost
		{
			get { return this.Blueprint.Cost; }
		}
		public Cost						RepairMoneyCost
		{
			get { return this.Blueprint.MoneyCost; }
		}
		public InstallationRarity		Rarity
		{
			get { return this.Blueprint.Rarity; }
		}
		public bool						IsLocal
		{
			get { return this.Blueprint.IsLocal; }
		}
		public bool						IsRanged
		{
			get { return this.Blueprint.IsRanged; }
		}
		public bool						IsBaseWealthGenerating
		{
			get { return this.Blueprint.IsBaseWealthGenerating; }
		}
		public LazyText					EffectsDescriptionShort
		{
			get { return this.Blueprint.GetEffectsDescriptionShort(this.StarSystem, true); }
		}
		public LazyText					EffectsDescriptionShortWithoutNewlines
		{
			get { return this.Blueprint.GetEffectsDescriptionShort(this.StarSystem, true); }
		}
		public LazyText					EffectsDescriptionLong
		{
			get { return this.Blueprint.GetEffectsDescriptionLong(this.StarSystem); }
		}
		public LazyText					Summary
		{
			get
			{
				LazyText summaryText = LazyText.Get(this.Blueprint.InstallationName);
				summaryText.Append(Environment.NewLine);
				summaryText.Append(this.EffectsDescriptionShort);
				return summaryText;
			}
		}
		public LazyText					Tooltip
		{
			get
			{
				LazyText summaryText = LazyText.Get(this.Blueprint.InstallationName);
				summaryText.Append(Environment.NewLine);
				// The state line is wrapped in a tag pair by state: pv for Functional, v for
				// UnderRepair, and nv for any other state.
				if (this.State == InstallationState.Functional)
					summaryText.Append("<pv>", Parameters.GetString("Installations.State.Functional", true), "</pv>");
				else if (this.State == InstallationState.UnderRepair)
					summaryText.Append("<v>", Parameters.GetString("Installations.State.UnderRepair", true), "</v>");
				else
					summaryText.Append("<nv>", Parameters.GetString("Installations.State.InDisrepair", true), "</nv>");

				summaryText.Append(Environment.NewLine + Environment.NewLine);

				// An empty blueprint description is skipped so the effects text is not preceded by
				// two extra blank lines.
				if (this.Blueprint.Description.IsEmpty == false)
				{
					summaryText.Append(this.Blueprint.Description, Environment.NewLine, Environment.NewLine);
				}
				summaryText.Append(Blueprint.GetEffectsDescriptionLong(this.StarSystem));
				return summaryText;
			}
		}
		#endregion

		#region Constructors
		/// <summary>
		/// A new installation always starts InDisrepair with an empty effect list, so none of its
		/// flag effects apply until SetStateFunctional runs.
		/// </summary>
		public				Installation(Game game, InstallationBlueprintElement blueprint, StarSystem starSystem)
		{
			((IInitializable)this).Initialize(game);

			this.Blueprint = blueprint;
			this.StarSystem = starSystem;
			this.State = InstallationState.InDisrepair;

			this.BlueprintID = this.Blueprint.ID;
			this.ActiveFlagEffectList = new List<IFlagEffect>();
		}
		void				IInitializable.Initialize(Game game)
		{
			this.Game = game;

			this.EmotionDom = this.Game.Domains.Get<EmotionDom>();
		}
		#endregion

		void				ITextAppendable.AppendTo(LazyText text, TextContext context)
		{
			text.Append(new SimpleTextElement(this.Blueprint.InstallationName, this.Tooltip));
		}

		#region Persistence
		[PersistableProperty]
		private IEnumerable<IFlagEffect>	ActiveFlagEffectList_Persistence
		{
			get { return this.ActiveFlagEffectList; }
			// Loading copies the saved sequence into a new list, so later appends and clears work
			// on a list this object owns.
			set { this.ActiveFlagEffectList = new List<IFlagEffect>(value); }
		}
		#endregion

		public void			AppendEffectIcons(IList<IImage> list)
		{
			this.Blueprint.AppendEffectIcons(list);
		}

		#region Actions
		/// <summary>
		/// Returns false when the saved ID matches no blueprint; Blueprint is then null and the
		/// blueprint-backed members cannot be used.
		/// </summary>
		public bool			RelinkAfterLoad(InstallationBlueprints blueprints)
		{
			this.Blueprint = blueprints.GetBlueprint(this.BlueprintID);
			return this.Blueprint != null;
		}
		/// <summary>
		/// A null assignment is ignored; otherwise the assignment is stored even when the state is
		/// already UnderRepair, replacing any earlier reference.
		/// </summary>
		public void			SetStateUnderRepair(RepairInstallationAssignment ment)
		{
			if (ment != null)
			{
				this.CurrentRepairInstallation = ment;
				if (this.State != InstallationState.UnderRepair)
				{
					this.State = InstallationState.UnderRepair;
				}
			}
		}
		/// <summary>
		/// The blueprint's effects are appended to the list before Added is called on every entry,
		/// so the list should be empty on entry. With cascadeToStopAssignment the current repair
		/// assignment is stopped; otherwise the reference is only cleared and Stop is not called.
		/// </summary>
		public void			SetStateFunctional(bool showEventChangeRecord = true, bool cascadeToStopAssignment = true)
		{
			if (this.State != InstallationState.Functional)
			{
				Blueprint.CreateAndAppendFlagEffects(this.StarSystem, this.ActiveFlagEffectList);
				for (int i = 0; i < this.ActiveFlagEffectList.Count; i++)
				{
					this.ActiveFlagEffectList[i].Added();
				}
				if (showEventChangeRecord == true)
				{
					this.Game.Events.AddChangeRecord("Installations.SetState.Functional", this, this.StarSystem);
				}
				this.State = InstallationState.Functional;
				if (cascadeToStopAssignment)
				{
					this.RemoveStopCurrentAssignment();
				}
				else
				{
					CurrentRepairInstallation = null;
				}
			}
		}
		public void			SetStateInDisrepair(bool showEventChangeRecord = true)
		{
			// Removed is called on each effect before the list is disposed and cleared, so each
			// effect can undo its changes while still intact.
			if (this.State != InstallationState.InDisrepair)
			{
				for (int i = 0; i < this.ActiveFlagEffectList.Count; i++)
				{
					this.ActiveFlagEffectList[i].Removed();
				}
				MemoryHelper.DisposeContentsAndClear(this.ActiveFlagEffectList);
				if (showEventChangeRecord == true)
				{
					this.Game.Events.AddChangeRecord("Installations.SetState.InDisrepair", this, this.StarSystem);
				}
				this.State = InstallationState.InDisrepair;
				this.RemoveStopCurrentAssignment();
			}
		}
		public void			AppendSystemsInRangeIfRanged(IList<StarSystem> inRangeList)
		{
			this.Blueprint.AppendSystemsInRangeIfRanged(this.StarSystem, inRangeList);
		}
		/// <summary>
		/// The field is cleared before Stop runs, so if Stop leads back into this installation's
		/// state setters, the nested call finds no assignment and does not stop it again.
		/// </summary>
		private void		RemoveStopCurrentAssignment()
		{
			if (this.CurrentRepairInstallation != null)
			{
				RepairInstallationAssignment tmpAssignment = this.CurrentRepairInstallation;
				this.CurrentRepairInstallation = null;
				tmpAssignment.Stop(false);
			}
		}
		#endregion
	}
}
