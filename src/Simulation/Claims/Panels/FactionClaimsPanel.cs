/*
 * Lists a faction's own claims: owning claims on systems and claims to be master of other
 * factions. The list uses the default showClaimant false, so each row shows the claimed system or
 * faction. Owning rows carry Directly Owned, Indirectly Owned or Unowned tags, and master rows
 * carry Is Vassal or Not Vassal tags. Each Update clears and rebuilds the rows, adding each
 * section only when it has claims.
 */
using System.Linq;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions.SuggestedPanels;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Panels;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Panels
{
	[CanBeShownFor(typeof(Faction))]
	[CanBeShownFor(typeof(House))]
	[Before(typeof(RevisedHistoryPanel))]
	class FactionClaimsPanel : EntitySubPanelSubController
	{
		const float CellSpacing = 8;
		static LazyText TitleText = LazyText.Get( "Claims" );

		ClaimListControl ClaimListControl;

		public override void Initialize()
		{
			SetTitle( TitleText );

			var columnRect = new UIRect( 0, 0, DrawArea.Width + 26, DrawArea.Height - 1 );
			var cellSize = new UISize( DrawArea.Width + 6, ClaimListControl.CellHeight );

			AddImage( new UIRect( 0, columnRect.Top, columnRect.Width - 20, 1 ) ).SetColor( ColorLibrary.Seperator );

			AddList( ClaimListControl = new ClaimListControl( Game, cellSize ), columnRect, CellSpacing );
		}

		protected override void Update(object entity)
		{
			SetTitle( TitleText, Game.GetText( "Panel.FactionClaims.Title.Tooltip", entity ), "claims" );
			// Resolved through GetFaction because the panel is also registered for House.
			var faction = entity.GetFaction();

			ClaimListControl.Clear();
			var factionClaims = faction.Get< FactionClaims >();

			// Sections appear only when non-empty, with systems before vassals.
			if(factionClaims.OwningClaims.Any())
			{
				ClaimListControl.AddHeaderRow("SYSTEMS", "These are the claims this character has to lead factions." );

				foreach(var owningClaim in factionClaims.OwningClaims)
				{
					ClaimListControl.AddClaimRow( owningClaim );
				}
			}

			if(factionClaims.MasterAsMasterClaims.Any())
			{
				ClaimListControl.AddHeaderRow("VASSALS", "These are the claims this character has to lead factions.");

				foreach(var masterAsMasterClaim in factionClaims.MasterAsMasterClaims)
				{
					ClaimListControl.AddClaimRow( masterAsMasterClaim );
				}
			}

			// Nothing displayed changes until this pushes the rebuilt rows.
			ClaimListControl.UpdateVisual();
		}
	}
}
