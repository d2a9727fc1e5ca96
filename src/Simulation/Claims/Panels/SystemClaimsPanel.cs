/*
 * Lists the claims held on a star system: factions' claims to own it and characters' claims to
 * rule it. The list is built with showClaimant true, so each row goes through ClaimItem's claimant
 * branch and shows the claim holder and strength instead of the system itself. Each Update clears
 * the rows, adds a header and rows per non-empty section, then calls UpdateVisual.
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
	[CanBeShownFor(typeof(StarSystem))]
	[Before(typeof(RevisedHistoryPanel))]
	class SystemClaimsPanel : EntitySubPanelSubController
	{
		const float CellSpacing = 8;
		static LazyText TitleText = LazyText.Get( "Claimants" );

		ClaimListControl ClaimListControl;

		public override void Initialize()
		{
			SetTitle( TitleText );

			var columnRect = new UIRect( 0, 0, DrawArea.Width + 26, DrawArea.Height - 1 );
			var cellSize = new UISize( DrawArea.Width + 6, ClaimListControl.CellHeight );

			AddImage( new UIRect( 0, columnRect.Top, columnRect.Width - 20, 1 ) ).SetColor( ColorLibrary.Seperator );

			// true makes every row show the claimant, since the claimed system is the panel's own
			// subject.
			AddList( ClaimListControl = new ClaimListControl( Game, cellSize, true ), columnRect, CellSpacing );
		}

		protected override void Update(object entity)
		{
			SetTitle( TitleText, Game.GetText( "Panel.SystemClaims.Title.Tooltip", entity ), "claims" );
			// Cast directly, as the panel is only registered for StarSystem.
			var starSystem = entity as StarSystem;

			ClaimListControl.Clear();
			var starSystemClaims = starSystem.Get< StarSystemClaims >();

			// Owning claims come first, then ruling claims; an empty section adds no header.
			if(starSystemClaims.OwningClaims.Any())
			{
				ClaimListControl.AddHeaderRow( "TO OWN", "These are the factions that have a claim to own this system" );

				foreach(var owningClaim in starSystemClaims.OwningClaims)
				{
					ClaimListControl.AddClaimRow( owningClaim );
				}
			}

			if(starSystemClaims.RulingClaims.Any())
			{
				ClaimListControl.AddHeaderRow( "TO RULE", "These are the characters that have a claim to be the ruler of this system" );

				foreach(var rulingClaim in starSystemClaims.RulingClaims)
				{
					ClaimListControl.AddClaimRow( rulingClaim );
				}
			}

			ClaimListControl.UpdateVisual();
		}
	}
}
