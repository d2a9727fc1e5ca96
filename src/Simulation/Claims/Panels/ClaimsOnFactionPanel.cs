/*
 * Lists, for a faction or house, claims involving the faction: characters' claims to rule it, its
 * claims on systems, its claims to be master of others, and others' claims to be its master. The
 * list is built with showClaimant true, so rows show who holds each claim by default. Owning and
 * master-as-master rows pass false, so they show the claimed system or faction with its status
 * tag.
 */
using System.Linq;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions.SuggestedPanels;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Panels;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Panels
{
	[CanBeShownFor(typeof(Faction))]
	[CanBeShownFor(typeof(House))]
	[Before(typeof(RevisedHistoryPanel))]
	class ClaimsOnFactionPanel : EntitySubPanelSubController
	{
		const float CellSpacing = 8;
		static LazyText TitleText = LazyText.Get( "Claims on Faction" );

		ClaimListControl ClaimListControl;

		public override void Initialize()
		{
			SetTitle( TitleText );

			var columnRect = new UIRect( 0, 0, DrawArea.Width + 26, DrawArea.Height - 1 );
			var cellSize = new UISize( DrawArea.Width + 6, ClaimListControl.CellHeight );

			AddImage( new UIRect( 0, columnRect.Top, columnRect.Width - 20, 1 ) ).SetColor( ColorLibrary.Seperator );

			// true makes AddClaimRow(Claim) show the claimant rather than the claimed entity.
			AddList( ClaimListControl = new ClaimListControl( Game, cellSize, true ), columnRect, CellSpacing );
		}

		protected override void Update(object entity)
		{
			SetTitle( TitleText, Game.GetText( "Panel.FactionAggregateClaims.Title.Tooltip", entity ), "claims" );
			// The panel can be shown for a House as well as a Faction, so the faction is reached
			// through GetFaction rather than a cast.
			var faction = entity.GetFaction();

			ClaimListControl.Clear();
			var factionClaims = faction.Get< FactionClaims >();

			// Sections with no claims are skipped entirely, header included.
			if(factionClaims.LeadingClaims.Any())
			{
				ClaimListControl.AddHeaderRow( "RULE", "These are the characters that have a claim to rule this faction" );

				foreach(var leadingClaim in factionClaims.LeadingClaims)
				{
					ClaimListControl.AddClaimRow( leadingClaim );
				}
			}

			if(factionClaims.OwningClaims.Any())
			{
				ClaimListControl.AddHeaderRow( "SYSTEMS", "These are the systems that this faction has a claim to own" );

				foreach(var owningClaim in factionClaims.OwningClaims)
				{
					// Here this faction is the claimant, so the row shows the system and its
					// ownership status instead.
					ClaimListControl.AddClaimRow( owningClaim, false );
				}
			}

			if(factionClaims.MasterAsMasterClaims.Any())
			{
				ClaimListControl.AddHeaderRow( "VASSALS", "These are the factions that this faction or league has a claim to be the master of" );

				foreach(var masterAsMasterClaim in factionClaims.MasterAsMasterClaims)
				{
					ClaimListControl.AddClaimRow( masterAsMasterClaim, false );
				}
			}

			if(factionClaims.MasterAsVassalClaims.Any())
			{
				ClaimListControl.AddHeaderRow( "MASTERS", "These are the factions or leagues that have a claim to be the master of this faction" );

				foreach(var masterAsVassalClaim in factionClaims.MasterAsVassalClaims)
				{
					// Default flag: the row shows the faction claiming to be master.
					ClaimListControl.AddClaimRow( masterAsVassalClaim );
				}
			}

			ClaimListControl.UpdateVisual();
		}
	}
}
