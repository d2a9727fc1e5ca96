/*
 * Shows a character's leading and ruling claims, and defines ClaimListControl, the list that the
 * claims panels use. Each Update rebuilds a flat row list through Clear, header rows and claim
 * rows, then pushes it with UpdateVisual. A row is either a header or a claim. GetCellType picks
 * HeaderItem or ClaimItem by whether the row has header text. ClaimItem shows either the claimant
 * or the claimed entity, depending on the row's ShowClaimant flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions.SuggestedPanels;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core.Panels;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Panels
{
	[CanBeShownFor(typeof(Character))]
	[Before(typeof(RevisedHistoryPanel))]
	class CharacterClaimsPanel : EntitySubPanelSubController
	{
		const float CellSpacing = 8;
		static LazyText TitleText = LazyText.Get( "Claims" );

		ClaimListControl ClaimListControl;

		public override void Initialize()
		{
			SetTitle( TitleText );

			var columnRect = new UIRect( 0, 0, DrawArea.Width + 26, DrawArea.Height - 1 );
			var cellSize = new UISize( DrawArea.Width + 6, ClaimListControl.CellHeight );

			// Draws a one-pixel separator along the top of the column, 20 narrower than the column
			// rectangle.
			AddImage( new UIRect( 0, columnRect.Top, columnRect.Width - 20, 1 ) ).SetColor( ColorLibrary.Seperator );

			AddList( ClaimListControl = new ClaimListControl( Game, cellSize ), columnRect, CellSpacing );
		}

		protected override void Update(object entity)
		{
			SetTitle( TitleText, Game.GetText( "Panel.CharacterClaims.Title.Tooltip", entity ), "claims" );

			var character = entity as Character;

			ClaimListControl.Clear();
			var characterClaims = character.Get< CharacterClaims >();

			// Each section, with its header, appears only when it has claims: factions first, then
			// colonies.
			if(characterClaims.LeadingClaims.Any())
			{
				ClaimListControl.AddHeaderRow( "FACTIONS", "These are the claims this character has to rule factions" );

				foreach(var leadingClaim in characterClaims.LeadingClaims)
				{
					ClaimListControl.AddClaimRow( leadingClaim );
				}
			}

			if(characterClaims.RulingClaims.Any())
			{
				ClaimListControl.AddHeaderRow( "COLONIES", "These are the claims this character has to rule colonies" );

				foreach(var rulingClaim in characterClaims.RulingClaims)
				{
					ClaimListControl.AddClaimRow( rulingClaim );
				}
			}

			// Rows added above take effect only when this hands the accumulated list to the list
			// controller.
			ClaimListControl.UpdateVisual();
		}
	}

	class ClaimListControl : ListSubController< ClaimListControl.ListRow >
	{
		public const float CellHeight = 44;

		/// <summary>
		/// Accumulates rows between Clear and UpdateVisual.
		/// </summary>
		List< ListRow > CellDataList = new List< ListRow >();
		/// <summary>
		/// Default used by AddClaimRow(Claim); the overload with a flag overrides it per row.
		/// </summary>
		bool ShowClaimant;
		
		/// <summary>
		/// A header row has Header and HeaderTooltip set and Claim null; a claim row has Claim set
		/// and Header null.
		/// </summary>
		public class ListRow
		{
			public string Header { get; private set; }
			public string HeaderTooltip { get; private set; }
			public Claim Claim { get; private set; }
			public bool ShowClaimant { get; private set; }

			public ListRow(string header, string tooltip)
			{
				Header = header;
				HeaderTooltip = tooltip;
			}

			public ListRow(Claim claim, bool showClaimant)
			{
				Claim = claim;
				ShowClaimant = showClaimant;
			}
		}

		public ClaimListControl(Game game, UISize cellSize, bool showClaimant = false)
			:base(game, cellSize)
		{
			ShowClaimant = showClaimant;
		}

		public override Type GetCellType(int index)
		{
			// Claim rows leave Header null, so they get ClaimItem; any non-empty header gets
			// HeaderItem.
			if(GetCellData( index ).Header.IsNullOrEmpty())
				return typeof(ClaimItem);
			else
				return typeof(HeaderItem);
		}

		public void Clear()
		{
			CellDataList.Clear();
		}

		public void AddHeaderRow( string text, string tooltip )
		{
			CellDataList.Add( new ListRow( text, tooltip ) );
		}

		public void AddClaimRow(Claim claim)
		{
			CellDataList.Add( new ListRow( claim, ShowClaimant ) );
		}

		public void AddClaimRow(Claim claim, bool showClaimantOverride)
		{
			CellDataList.Add( new ListRow( claim, showClaimantOverride ) );
		}

		public void UpdateVisual()
		{
			SetData( CellDataList, this );
		}

		class HeaderItem : ListItemSubController< ListRow >
		{
			LabelSubController HeaderLabel;

			public override void Initialize()
			{
				HeaderLabel = AddLabel( new UIRect( Size ), TextType.SmallTitle, TextAdjustment.Left );
				HeaderLabel.SetColor( ColorLibrary.Header );
				HeaderLabel.SetMargin( 4 );
			}

			public override void Update(object context, ListRow cellData)
			{
				// The leading newline puts a blank line above the header text inside the cell.
				HeaderLabel.SetText( LazyText.Get( Environment.NewLine, cellData.Header ) );
				SetTooltip( HeaderLabel, LazyText.Get( cellData.HeaderTooltip ) );
			}
		}

		class ClaimItem : ListItemSubController< ListRow >
		{
			const float Spacing = 4;

			
			/// <summary>
			/// The card is as tall as a cell, and its width follows the default entity card ratio.
			/// </summary>
			static readonly UISize CardSize = new UISize( CellHeight * EntityCardSubController.DefaultSize.Ratio, CellHeight );
			static readonly UIRect CardRect = new UIRect( 0, 0, CardSize );

			static readonly UISize IconSize = new UISize( 24, 24 );

			static readonly SimpleImageRef IconImage = new SimpleImageRef( "icon_investigator" );

			EntityCardSubController ClaimedEntityCard;
			LabelSubController Label;
			ImageSubController InfoIcon;

			public override void Initialize()
			{
				ClaimedEntityCard = AddEntityCard( CardRect );

				// The label fills the gap between the card and the icon. For example, with a
				// 300-wide cell and a 33-wide card: 300 − 33 − 8 − 24 = 235.
				var labelWidth = Size.Width - CardRect.Width - Spacing*2 - IconSize.Width;
				var labelRect = new UIRect( CardRect.Right + Spacing, 0, labelWidth, CellHeight );
				AddImage( labelRect ).SetColor( ColorLibrary.TextBox );

				Label = AddLabel( labelRect, TextType.RevisedDefault, TextAdjustment.Left );
				Label.SetMargin( Spacing );

				// Right-aligned and vertically centred; with a 44-high cell the icon sits at y =
				// (44 − 24) / 2 = 10.
				var iconRect = new UIRect( Size.Width - IconSize.Width, ( Size.Height - IconSize.Height ) / 2, IconSize.Width, IconSize.Height );
				InfoIcon = AddImage( iconRect );
				InfoIcon.SetImage( IconImage );
			}

			public override void Update(object context, ListRow cellData)
			{
				if(cellData.ShowClaimant)
				{
					Entity claimant;
					// A claim that is not a CharacterClaim is cast to IFactionClaim; a claim of
					// neither type throws InvalidCastException here.
					if(cellData.Claim is CharacterClaim)
						claimant = ( (CharacterClaim)cellData.Claim ).Claimant;
					else
						claimant = ( (IFactionClaim)cellData.Claim ).ClaimingFaction;

					ClaimedEntityCard.Set( claimant );
					Label.SetText( LazyText.Get(claimant, Environment.NewLine, cellData.Claim.Strength.ToString(), " claim") );
				}
				else
				{
					Entity claimed;
					LazyText aux = null;
					// Dispatch by claim type, with MasterClaim as the final cast. Only owning and
					// master claims get a status tag.
					if(cellData.Claim is RulingClaim)
					{
						claimed = ( (RulingClaim)cellData.Claim ).ClaimedSystem;
					}
					else if(cellData.Claim is LeadingClaim)
					{
						claimed = ( (LeadingClaim)cellData.Claim ).ClaimedFaction;
					}
					else if(cellData.Claim is OwningClaim)
					{
						var system = ( (OwningClaim)cellData.Claim ).ClaimedSystem;
						var claimingFaction = ( (OwningClaim)cellData.Claim ).ClaimingFaction;
						claimed = system;

						// Directly owned when the system's faction is the claimant. Indirectly
						// owned when the claimant's leading house belongs to the domain of the
						// system. Otherwise unowned.
						if(system.Faction == claimingFaction)
						{
							aux = LazyText.Get().AppendPositive( "(Directly Owned)" );
						}
						else if(Game.Domains.Get< Simulation.Core.CoreDom >().Traversal.IsMemberOfDomainOf( claimingFaction.GetLeadingHouse(), system ))
						{
							aux = LazyText.Get().AppendNeutral( "(Indirectly Owned)" );
						}
						else
						{
							aux = LazyText.Get().AppendNegative( "(Unowned)" );
						}
					}
					else
					{
						var claimedFaction = ( (MasterClaim)cellData.Claim ).ClaimedFaction;
						var claimingFaction = ( (MasterClaim)cellData.Claim ).ClaimingFaction;
						claimed = claimedFaction;

						if(claimedFaction.GetMasterFaction() == claimingFaction)
						{
							aux = LazyText.Get().AppendPositive( "(Is Vassal)" );
						}
						else
						{
							aux = LazyText.Get().AppendNegative( "(Not Vassal)" );
						}
					}

					ClaimedEntityCard.Set( claimed );
					var labelText = LazyText.Get( claimed, Environment.NewLine, cellData.Claim.Strength.ToString(), " claim" );
					if(aux != null)
						labelText.Append(" ",aux);
					Label.SetText( labelText );
				}

				// Both branches end with the claim's own tooltip on the info icon.
				SetTooltip( InfoIcon, cellData.Claim.GetTooltipText() );
			}
		}
	}
}
