/*
 * Builds and lays out a house's members panel. From the top it shows role icons with area scores
 * and a council row, then the player house's active assignments, then a grid of idle (or active)
 * members and a grid of members who cannot be tasked. Initialize creates the fixed per-role
 * controls once at a placeholder rectangle. Each Update refills the member and assignment lists
 * from the house, computes the total height, and positions every section top-down, hiding sections
 * that have nothing to show. Card, slot and assignment-row controls are pooled and grown on
 * demand, so fewer entries only deactivate the spares.
 */
using log4net;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.Roles.Actions;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;
using System;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Panels
{
	/// <summary>
	/// Sub-panel controller for one entity's house. All controls are added to this sub-panel, and
	/// their positions are recomputed on every Update.
	/// </summary>
	[Before(typeof(RevisedHistoryPanel))]
	class RevisedMembersPanel : EntitySubPanelSubController
	{
		/// <summary>
		/// Gap between council cards. Its width also feeds CouncilSlotSpacing, so empty slots and
		/// filled cards share one column pitch.
		/// </summary>
		private static readonly UISize CouncilCardSpacing = new UISize( 20, 6 );
		private static readonly UISize MemberCardSpacing = new UISize( 5, 5 );
		/// <summary>
		/// Placeholder rectangle that every control is created with; the real rectangles are
		/// assigned during layout.
		/// </summary>
		private static readonly UIRect TempRect = new UIRect( 0, 0, 1, 1 );
		/// <summary>
		/// Half-transparent black used for empty slots in the council row and the member grids.
		/// </summary>
		private static readonly RGBColor SlotColor = new RGBColor( 0, 0, 0, 0.5f );
		private static readonly RGBColor BackColor = new RGBColor( ColorLibrary.TextBox, 0.5f );
		private static readonly LazyText TitleText = LazyText.Get( "House Members" );
		private static readonly SimpleImageRef TravelIcon = new SimpleImageRef( "assignment_travel" );
		private static readonly SimpleTextElement TravelElement = new SimpleTextElement( "Travel", TravelIcon );
		private static readonly SimpleImageRef RecallIcon = new SimpleImageRef( "assignment_recall" );
		private static readonly SimpleTextElement RecallElement = new SimpleTextElement( "Recall", RecallIcon );
		private static readonly SimpleImageRef CancelIcon = new SimpleImageRef( "assignment_stop" );
		private static readonly SimpleTextElement CancelElement = new SimpleTextElement( "Stop", CancelIcon );
		/// <summary>
		/// Declared with new, so it hides an inherited Log member for this type.
		/// </summary>
		private new static ILog Log = LogManager.GetLogger( typeof( RevisedMembersPanel ) );

		//Sizes
		private UISize CouncilSlotSize;
		private UISize CouncilSlotSpacing;
		/// <summary>
		/// Horizontal shift of an empty square slot inside its card column, equal to card width
		/// minus slot width.
		/// </summary>
		private UISize CouncilSlotOffset;
		private UISize CouncilCardSize;
		private UISize MemberSlotSize;
		private UISize MemberSlotSpacing;
		/// <summary>
		/// Same shift for member grids, computed from card width minus card height, which is the
		/// member slot width.
		/// </summary>
		private UISize MemberSlotOffset;
		private UISize MemberCardSize;

		//Constants and calculated
		private const float TitleSpacing = 12;
		private const float IconDimSize = 32;
		private const float TitleHeight = 48;
		private const float TitleTopMargin = 8;
		/// <summary>
		/// Number of role columns that Update, SetTopSection and CategorizeMembers index. The
		/// per-role lists are sized in Initialize from RolesDom.GetRoles(), so that list must
		/// provide at least this many roles.
		/// </summary>
		private const int NumRole = 5;
		/// <summary>
		/// Grid width for the idle and inactive sections; the row counts are rounded up from this.
		/// </summary>
		private const int MemberCardsPerRow = 6;
		private const float ScoreTextHeight = 24;

		//Utilities
		private RolesDom RolesDom;

		//Controls - top
		private List<ImageSubController> ColBackList = new List<ImageSubController>();
		private List<ImageSubController> IconList = new List<ImageSubController>();
		private List<LabelSubController> ScoreTextList = new List<LabelSubController>();
		private List<ImageSubController> AreaTooltipRegionList = new List<ImageSubController>();
		private List<CharacterCardSubController> CouncilCardList = new List<CharacterCardSubController>();
		private List<ImageSubController> CouncilSlotList = new List<ImageSubController>();
		private List<ButtonSubController> AppointCouncilMemberButtonList = new List<ButtonSubController>();

		//Controls
		private LabelSubController CouncilTitle;
		private LabelSubController AssignmentsTitle;
		private LabelSubController IdleTitle;
		private LabelSubController InactiveTitle;
		/// <summary>
		/// Rebuilt on every Update. It stays empty for non-player houses, which hides the
		/// assignments section.
		/// </summary>
		private List<Assignment> AssignmentList = new List<Assignment>();
		/// <summary>
		/// Pool of assignment rows that only grows; rows beyond the current assignment count are
		/// set inactive.
		/// </summary>
		private List<AssignmentPanel> AssignmentPanelList = new List<AssignmentPanel>();
		/// <summary>
		/// Built in pairs with IdleSlotList by BuildEnoughIdleCardSlots, so both lists always have
		/// the same length and share indexes.
		/// </summary>
		private List<CharacterCardSubController> IdleCardList = new List<CharacterCardSubController>();
		private List<ImageSubController> IdleSlotList = new List<ImageSubController>();
		private List<CharacterCardSubController> InactiveCardList = new List<CharacterCardSubController>();
		private List<ImageSubController> InactiveSlotList = new List<ImageSubController>();

		//Dynamic
		private List<Character> CouncilList = new List<Character>();
		private List<Character> IdleList = new List<Character>();
		private List<Character> InactiveList = new List<Character>();

		/// <summary>
		/// Must run before Update, because Update and its helpers index the per-role lists created
		/// here.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();

			RolesDom = Game.Domains.Get<RolesDom>();

			SetTitle( TitleText, null );

			CalculateCardSlotDimensions();

			CouncilTitle = AddLabel( TempRect, TextType.SmallTitle, TextAdjustment.Left );
			CouncilTitle.SetText( LazyText.Get( "COUNCIL" ) );
			CouncilTitle.SetColor( ColorLibrary.Header );
			CouncilTitle.SetMargin( 0, TitleTopMargin, 0, 0 );

			IList<HouseRole> roleList = RolesDom.GetRoles();

			// Creates one set of column controls per role. Each list index matches the role's
			// position in roleList.
			for( int i = 0; i < roleList.Count; ++i )
			{
				//Column backs
				if( i % 2 == 1 )
				{
					// Only odd indexes get a back. With five roles that is columns 1 and 3, stored
					// at list positions 0 and 1.
					ColBackList.Add( AddImage( TempRect ) );
					ColBackList[ColBackList.Count - 1].SetColor( BackColor );
				}

				//Common stuff
				IconList.Add( AddImage( TempRect ) );
				// Military uses a fixed image name. Every other role uses its enum name in lower
				// case as the image name.
				IconList[i].SetImage( new SimpleImageRef( roleList[i] == HouseRole.Military ? "icon_military" : roleList[i].ToString().ToLower() ) );
				IconList[i].SetColor( ColorLibrary.TextNormal );

				//Top
				ScoreTextList.Add( AddLabel( TempRect, TextType.RevisedMedium, TextAdjustment.BottomCenter ) );

				AreaTooltipRegionList.Add( AddImage( TempRect ) );
				AreaTooltipRegionList[i].SetColor( RGBColors.Transparent );

				// Reserves this role's council seat as vacant, so CategorizeMembers can assign to
				// it by index without growing the list.
				CouncilList.Add( null );
				CouncilSlotList.Add( AddImage( TempRect ) );
				CouncilSlotList[i].SetColor( SlotColor );

				CouncilCardList.Add( AddCharacterCard( TempRect ) );

				AppointCouncilMemberButtonList.Add( AddButton( TempRect ) );

				AppointCouncilMemberButtonList[i].Set( "+" );
				// The tooltip shows the cost icon with the value 2 followed by the role name, for
				// example ": Appoint a Head of Military".
				SetTooltip( AppointCouncilMemberButtonList[i], LazyText.Get( 2, Cost.APIconElement, ": Appoint a Head of " + roleList[i].ToString() ) );
				// Copies the role into a per-iteration local. A lambda capturing i would see the
				// loop's final value, so every button would name the same role.
				HouseRole role = roleList[i];
				AppointCouncilMemberButtonList[i].Clicked += ( o, e ) => AppointToCouncilMemberButton_Clicked( role );
			}

			//Assignments
			AssignmentsTitle = AddLabel( TempRect, TextType.SmallTitle, TextAdjustment.Left );
			AssignmentsTitle.SetColor( ColorLibrary.Header );
			AssignmentsTitle.SetText( LazyText.Get( "ASSIGNMENTS" ) );
			AssignmentsTitle.SetMargin( 0, TitleTopMargin, 0, 0 );

			//Idle
			IdleTitle = AddLabel( TempRect, TextType.SmallTitle, TextAdjustment.Left );
			IdleTitle.SetColor( ColorLibrary.Header );
			IdleTitle.SetMargin( 0, TitleTopMargin, 0, 0 );

			InactiveTitle = AddLabel( TempRect, TextType.SmallTitle, TextAdjustment.Left );
			InactiveTitle.SetColor( ColorLibrary.Header );
			InactiveTitle.SetMargin( 0, TitleTopMargin, 0, 0 );
		}

		/// <summary>
		/// Recomputes everything for the given entity in this order: lists, then sizes, then
		/// positions. Each section's position depends on the heights of the sections above it.
		/// </summary>
		protected override void Update( object entity )
		{
			SetTitle( TitleText, Game.GetText( "Panel.Members.Title.Tooltip", entity ), "house" );

			House house = entity.GetHouse();

			// The list is cleared before refilling so assignments from a previous entity or turn
			// do not remain.
			AssignmentList.Clear();

			if( house.IsPlayerHouse() )
			{
				HouseAssignment assignmentsComponent = house.Get<HouseAssignment>();
				AssignmentList.AddFromList( assignmentsComponent.ActiveAssignmentList );
			}

			//Sort assignments by skill
			AssignmentList.QuickSort( ( a1, a2 ) =>
			{
				// Orders by RelatedSkill enum value and then by name. For example, two assignments
				// with the same skill sort alphabetically, and a lower skill value always comes
				// first.
				int res = (int) a1.RelatedSkill - (int) a2.RelatedSkill;

				if( res == 0 )
					return Comparer<string>.Default.Compare( a1.Name, a2.Name );
				else
					return res;
			} );

			// For the player's own house the grids split members into untasked and untaskable; for
			// other houses they are labelled active and inactive.
			if( house.IsPlayerHouse() )
			{
				IdleTitle.SetText( LazyText.Get( "IDLE" ) );
				InactiveTitle.SetText( LazyText.Get( "CANNOT BE TASKED" ) );
			}
			else
			{
				IdleTitle.SetText( LazyText.Get( "ACTIVE" ) );
				InactiveTitle.SetText( LazyText.Get( "INACTIVE" ) );
			}

			//Categories members into lists handled by assignment panels, union panel, idle panel, etc
			CategorizeMembers( house );

			float height, topHeight, assignmentsHeight, idleHeight;
			int numIdleRows, numInactiveRows;

			// Must follow CategorizeMembers, since the row counts and heights come from the
			// freshly filled lists.
			CalculateDimensions( out height, out topHeight, out assignmentsHeight, out idleHeight, out numIdleRows, out numInactiveRows );

			//Spacing background (alternate columns only)

			for( int role = 0; role < NumRole; role++ )
			{
				if( role % 2 == 1 )
				{
					// Each back starts 10 units left of the slot column and is 20 wider, so it
					// overhangs both sides by 10. It spans the whole top section vertically.
					UIRect backRect = new UIRect( CouncilSlotOffset.Width + role * ( CouncilSlotSize.Width + CouncilSlotSpacing.Width ) - 10,
						height - TitleSpacing - topHeight, CouncilSlotSize.Width + 20, topHeight );
					ColBackList[role / 2].Rect = backRect;
				}
			}

			// Y values count down from the total height. Each section receives what remains after
			// subtracting the sections above it, for example idle starts at height − topHeight −
			// assignmentsHeight.
			SetTopSection( house, height );

			SetAssignmentsSection( height - topHeight );

			SetIdleSection( height - topHeight - assignmentsHeight, numIdleRows );

			SetInactiveSection( height - topHeight - assignmentsHeight - idleHeight, numInactiveRows );

			// Only the height changes. The containing panel uses it as the new content size.
			DrawArea = new UISize( DrawArea.Width, height );
		}

		private void AppointToCouncilMemberButton_Clicked( HouseRole role )
		{
			// A click is ignored unless the game is static, no event is running and it is the
			// player's turn; otherwise the appointment action for this role is queued.
			if( Game.IsStatic && !Game.Events.IsEventInProgress && Game.IsInPlayerTurn )
				Game.SetNextPlayerAction( new ChangeOrAppointCouncilMemberPlayerAction( Game, role ) );
		}

		private void CalculateCardSlotDimensions()
		{
			//Council

			const float CouncilCardHeight = 56;

			// The constant is passed as the width; the height is derived through the default card
			// aspect ratio.
			CouncilCardSize = new UISize( CouncilCardHeight, CouncilCardHeight / CharacterCardSubController.DefaultSize.Ratio );
			CouncilSlotSize = new UISize( CouncilCardSize.Height, CouncilCardSize.Height );
			// The slot is a square of the card's height, moved right by the width difference. With
			// spacing = 20 + offset, the slot pitch is slotW + 20 + cardW − slotW = cardW + 20,
			// matching the council card pitch.
			CouncilSlotOffset = new UISize( CouncilCardSize.Width - CouncilSlotSize.Width, 0 );
			CouncilSlotSpacing = new UISize( CouncilCardSpacing.Width + CouncilSlotOffset.Width, CouncilCardSpacing.Height );

			//Members

			const float MemberCardHeight = 56;

			MemberCardSize = new UISize( MemberCardHeight, MemberCardHeight / CharacterCardSubController.DefaultSize.Ratio );
			MemberSlotSize = new UISize( MemberCardSize.Height, MemberCardSize.Height );
			// Member slots use the same derivation. The grid code positions slots with the card
			// pitch directly and adds this offset.
			MemberSlotOffset = new UISize( MemberCardSize.Width - MemberCardSize.Height, 0 );
			MemberSlotSpacing = new UISize( MemberCardSpacing.Width + MemberSlotOffset.Width, MemberCardSpacing.Height );
		}

		private void CategorizeMembers( House house )
		{
			IdleList.Clear();
			InactiveList.Clear();

			for( int i = 0; i < NumRole; ++i )
			{
				// Clears every seat so a member who left the council does not keep their card.
				CouncilList[i] = null;
			}

			// Each living member lands in at most one list. Council members come first, then
			// non-adults. Adults who are not the head go to the idle list. The head, if not on the
			// council, appears in none of the lists.
			for( int i = 0; i < house.LivingMemberList.Count; ++i )
			{
				Character c = house.LivingMemberList[i];
				if( RolesDom.IsCouncilMember( c ) )
				{
					// The role's enum value is used as the seat index. If two members report the
					// same role, the later one in LivingMemberList overwrites the earlier.
					CouncilList[(int) RolesDom.GetRole( c ).Value] = c;
				}
				else if( !c.IsAdult() )
				{
					// Non-adults are checked before the head test, so any non-adult who is not on
					// the council is listed as inactive.
					InactiveList.Add( c );
				}
				else if( !c.IsHead() )
				{
					// In the player house, adults with a current assignment are left out here
					// because they appear in the assignment rows. Other houses list all such
					// adults.
					if( !house.IsPlayerHouse() || c.Get<CharacterAssignment>().CurrentAssignment == null )
						IdleList.Add( c );
				}
			}

			// Orders idle members by their best skillset score, highest first. The role returned
			// alongside the score is not used for ordering.
			IdleList.QuickSort( ( m1, m2 ) =>
			{
				HouseRole role1;
				float best1;
				RolesDom.GetBestSkillset( m1, out role1, out best1 );
				HouseRole role2;
				float best2;
				RolesDom.GetBestSkillset( m2, out role2, out best2 );
				if( best2 > best1 )
					return 1;
				if( best1 > best2 )
					return -1;
				return 0;
			} );
			// Earlier birth dates sort first, so the oldest inactive member leads the grid.
			InactiveList.QuickSort( ( m1, m2 ) =>
			{
				if( m1.BirthDate.IsLaterThan( m2.BirthDate ) )
					return 1;
				if( m2.BirthDate.IsLaterThan( m1.BirthDate ) )
					return -1;
				return 0;
			} );
		}

		private void CalculateDimensions(
			out float height,
			out float topHeight,
			out float assignmentsHeight,
			out float idleHeight,
			out int numIdleRows,
			out int numInactiveRows )
		{
			// Ceiling division by the row width. For example, 7 members give 7/6 = 1 plus 1 = 2
			// rows, 6 give 1 row, and 0 give 0 rows.
			numIdleRows = IdleList.Count / MemberCardsPerRow + ( IdleList.Count % MemberCardsPerRow == 0 ? 0 : 1 );
			numInactiveRows = InactiveList.Count / MemberCardsPerRow + ( InactiveList.Count % MemberCardsPerRow == 0 ? 0 : 1 );
			// Sum of title spacing 12, icon 32, score 24 and title 48 (116 in all) plus the
			// council card height.
			topHeight = TitleSpacing + IconDimSize + ScoreTextHeight + TitleHeight + CouncilCardSize.Height;
			// An empty list adds no height and no title. Otherwise the section is 48 + n × (48 +
			// 4); for example, 3 assignments give 48 + 156 = 204.
			assignmentsHeight = ( AssignmentList.Count == 0 ? 0 : TitleHeight + AssignmentList.Count * ( AssignmentPanel.Height + AssignmentPanel.InterPanelSpacing ) );
			idleHeight = ( numIdleRows == 0 ? 0 : TitleHeight + numIdleRows * ( MemberCardSize.Height + MemberCardSpacing.Height ) );
			float inactiveHeight = ( numInactiveRows == 0 ? 0 : TitleHeight + numInactiveRows * ( MemberCardSize.Height + MemberCardSpacing.Height ) );
			height = topHeight + assignmentsHeight + idleHeight + inactiveHeight;
		}

		private void SetTopSection( House house, float height )
		{
			HouseAreaScores scores = house.Get<HouseAreaScores>();

			//Role icons and scores

			for( int index = 0; index < NumRole; ++index )
			{
				HouseRole role = (HouseRole) index;

				// Places the 32-unit icon in the centre of the slot column by adding half the
				// width left over.
				UIRect iconRect = new UIRect( CouncilSlotOffset.Width + index * ( CouncilSlotSize.Width + CouncilSlotSpacing.Width ) + ( CouncilSlotSize.Width - IconDimSize ) / 2,
					height - TitleSpacing - IconDimSize, IconDimSize, IconDimSize );
				IconList[index].Rect = iconRect;

				UIRect scoreRect = new UIRect( CouncilSlotOffset.Width + index * ( CouncilSlotSize.Width + CouncilSlotSpacing.Width ),
					iconRect.Bottom - ScoreTextHeight, CouncilSlotSize.Width, ScoreTextHeight );
				ScoreTextList[index].Rect = scoreRect;
				// Formats the role score with the n0 format, which adds group separators and no
				// decimals, wrapped in tt tags.
				ScoreTextList[index].SetText( LazyText.Get( "<tt>" + scores.GetRoleScore( role, null ).ToString( "n0" ) + "</tt>" ) );

				// A transparent image spanning from the score rectangle to the icon's far corner
				// carries the score breakdown tooltip for the role.
				UIRect tooltipRect = new UIRect( scoreRect.X, scoreRect.Y, iconRect.Right - scoreRect.X, iconRect.Top - scoreRect.Y );
				AreaTooltipRegionList[index].Rect = tooltipRect;
				SetTooltip( AreaTooltipRegionList[index], scores.GetScoreWorkingAsTooltip( role ) );
			}

			//Council

			UIRect titleRect = new UIRect( 0, height - TitleSpacing - IconDimSize - TitleHeight - ScoreTextHeight, DrawArea.Width, TitleHeight );
			// The council title sits below the icon and score rows, and the council row hangs
			// below the title's bottom edge.
			CouncilTitle.Rect = titleRect;

			for( int index = 0; index < NumRole; ++index )
			{
				// A vacant seat shows an empty slot and hides the card, and shows an appoint
				// button only for the player house.
				if( CouncilList[index] == null )
				{
					UIRect slotRect = new UIRect( CouncilSlotOffset.Width + index * ( CouncilSlotSize.Width + CouncilSlotSpacing.Width ),
						titleRect.Bottom - CouncilSlotSize.Height, CouncilSlotSize.Width, CouncilSlotSize.Height );
					CouncilSlotList[index].Rect = slotRect;
					CouncilSlotList[index].SetActive( true );
					CouncilCardList[index].SetActive( false );

					if( house.IsPlayerHouse() )
					{
						// Centres a button covering the middle 40% of the slot in each direction,
						// from 30% to 70%.
						UIRect buttonRect = new UIRect( slotRect.X + slotRect.Width * 0.3f, slotRect.Y + slotRect.Height * 0.3f, slotRect.Width * 0.4f, slotRect.Height * 0.4f );
						AppointCouncilMemberButtonList[index].Rect = buttonRect;
						AppointCouncilMemberButtonList[index].SetActive( true );
						// Shown disabled unless the game is static, no event is running, the
						// player can pay the fixed cost and the council tutorial lock is open. The
						// click handler checks the turn separately.
						AppointCouncilMemberButtonList[index].ShowEnabled( Game.IsStatic && !Game.Events.IsEventInProgress
							&& ChangeOrAppointCouncilMemberPlayerAction.FixedCost.CanPay( Game.PlayerCharacter )
							&& Game.TutorialStateManager.IsUnlocked( TutorialLock.CouncilManagement ) );
					}
					else
					{
						AppointCouncilMemberButtonList[index].SetActive( false );
					}
				}
				else
				{
					// Filled cards use the card pitch with no slot offset, so they start at the
					// column's left edge.
					UIRect cardRect = new UIRect( index * ( CouncilCardSize.Width + CouncilCardSpacing.Width ),
						titleRect.Bottom - CouncilCardSize.Height, CouncilCardSize.Width, CouncilCardSize.Height );
					CouncilCardList[index].Rect = cardRect;
					CouncilCardList[index].SetCharacter( CouncilList[index] );
					CouncilCardList[index].SetActive( true );
					CouncilSlotList[index].SetActive( false );
					AppointCouncilMemberButtonList[index].SetActive( false );
				}
			}
		}

		private void SetAssignmentsSection( float relativeHeight )
		{
			// Every pooled row is hidden first, so rows left over from an earlier, longer list
			// disappear.
			for( int index = 0; index < AssignmentPanelList.Count; ++index )
			{
				AssignmentPanelList[index].SetInactive();
			}

			// With no assignments the title is hidden and the section takes no space, matching the
			// zero height from CalculateDimensions.
			if( AssignmentList.Count == 0 )
			{
				AssignmentsTitle.SetActive( false );
				return;
			}

			UIRect sectionRect = new UIRect( 0, relativeHeight - TitleHeight, DrawArea.Width, TitleHeight );
			AssignmentsTitle.Rect = sectionRect;
			AssignmentsTitle.SetActive( true );

			for( int index = 0; index < AssignmentList.Count; ++index )
			{
				// Adds one new row at a time. Since index grows by one per pass, the pool is
				// always exactly long enough for the current index.
				if( AssignmentPanelList.Count <= index )
				{
					AssignmentPanelList.Add( new AssignmentPanel( Game, this ) );
				}

				// Steps down 48 per row plus 4 between rows, below the section title. For example,
				// row 0 is at relativeHeight − 96 and row 1 at relativeHeight − 148.
				AssignmentPanelList[index].Set( relativeHeight - TitleHeight - ( index + 1 ) * TitleHeight - index * AssignmentPanel.InterPanelSpacing, AssignmentList[index] );
			}
		}

		private void SetIdleSection( float relativeHeight, int numIdleRows )
		{
			// Hides every pooled card and slot, relying on both lists having equal length, before
			// the grid is refilled.
			for( int index = 0; index < IdleSlotList.Count; ++index )
			{
				IdleSlotList[index].SetActive( false );
				IdleCardList[index].SetActive( false );
			}

			if( IdleList.Count == 0 )
			{
				IdleTitle.SetActive( false );
				return;
			}

			UIRect sectionRect = new UIRect( 0, relativeHeight - TitleHeight, DrawArea.Width, TitleHeight );
			IdleTitle.Rect = sectionRect;
			IdleTitle.SetActive( true );

			// Visits every cell of the rounded-up grid, so a partial last row is completed with
			// empty slots.
			for( int row = 0; row < numIdleRows; ++row )
			{
				for( int col = 0; col < MemberCardsPerRow; ++col )
				{
					int index = row * MemberCardsPerRow + col;
					// Ensures cell index exists in both pools before it is read. For a 2-row grid
					// the pools reach 12 entries.
					BuildEnoughIdleCardSlots( index + 1 );

					// Cells past the member count show empty slots. For example, 7 idle members in
					// 2 rows leave cells 7 to 11 as slots.
					if( IdleList.Count <= index )
					{
						UIRect slotRect = new UIRect( MemberSlotOffset.Width + col * ( MemberCardSize.Width + MemberCardSpacing.Width ),
							sectionRect.Bottom - ( row + 1 ) * MemberSlotSize.Height - row * MemberSlotSpacing.Height, MemberSlotSize.Width, MemberSlotSize.Height );
						IdleSlotList[index].Rect = slotRect;
						IdleSlotList[index].SetActive( true );
					}
					else
					{
						UIRect cardRect = new UIRect( col * ( MemberCardSize.Width + MemberCardSpacing.Width ),
							sectionRect.Bottom - ( row + 1 ) * MemberSlotSize.Height - row * MemberCardSpacing.Height, MemberCardSize.Width, MemberCardSize.Height );
						IdleCardList[index].Rect = cardRect;
						IdleCardList[index].SetActive( true );
						IdleCardList[index].SetCharacter( IdleList[index] );
					}
				}
			}
		}

		private void SetInactiveSection( float relativeHeight, int numInactiveRows )
		{
			// Mirrors the idle section for the inactive list, including the reset loop that relies
			// on equal-length pools.
			for( int index = 0; index < InactiveSlotList.Count; ++index )
			{
				InactiveSlotList[index].SetActive( false );
				InactiveCardList[index].SetActive( false );
			}

			if( InactiveList.Count == 0 )
			{
				InactiveTitle.SetActive( false );
				return;
			}

			UIRect sectionRect = new UIRect( 0, relativeHeight - TitleHeight, DrawArea.Width, TitleHeight );
			InactiveTitle.Rect = sectionRect;
			InactiveTitle.SetActive( true );

			for( int row = 0; row < numInactiveRows; ++row )
			{
				for( int col = 0; col < MemberCardsPerRow; ++col )
				{
					int index = row * MemberCardsPerRow + col;
					BuildEnoughInactiveCardSlots( index + 1 );

					// Pads the last inactive row with empty slots in the same way, for positions
					// at or beyond the list count.
					if( InactiveList.Count <= index )
					{
						UIRect slotRect = new UIRect( MemberSlotOffset.Width + col * ( MemberCardSize.Width + MemberCardSpacing.Width ),
							sectionRect.Bottom - ( row + 1 ) * MemberSlotSize.Height - row * MemberSlotSpacing.Height, MemberSlotSize.Width, MemberSlotSize.Height );
						InactiveSlotList[index].Rect = slotRect;
						InactiveSlotList[index].SetActive( true );
					}
					else
					{
						UIRect cardRect = new UIRect( col * ( MemberCardSize.Width + MemberCardSpacing.Width ),
							sectionRect.Bottom - ( row + 1 ) * MemberSlotSize.Height - row * MemberCardSpacing.Height, MemberCardSize.Width, MemberCardSize.Height );
						InactiveCardList[index].Rect = cardRect;
						InactiveCardList[index].SetActive( true );
						InactiveCardList[index].SetCharacter( InactiveList[index] );
					}
				}
			}
		}

		/// <summary>
		/// Grows the paired slot and card pools until both hold count entries. New controls start
		/// hidden, so only the layout code makes them visible.
		/// </summary>
		private void BuildEnoughIdleCardSlots( int count )
		{
			while( IdleSlotList.Count < count )
			{
				IdleSlotList.Add( AddImage( TempRect ) );
				IdleSlotList[IdleSlotList.Count - 1].SetColor( SlotColor );
				IdleSlotList[IdleSlotList.Count - 1].SetActive( false );

				IdleCardList.Add( AddCharacterCard( TempRect ) );
				IdleCardList[IdleCardList.Count - 1].SetActive( false );
			}
		}

		private void BuildEnoughInactiveCardSlots( int count )
		{
			while( InactiveSlotList.Count < count )
			{
				InactiveSlotList.Add( AddImage( TempRect ) );
				InactiveSlotList[InactiveSlotList.Count - 1].SetColor( SlotColor );
				InactiveSlotList[InactiveSlotList.Count - 1].SetActive( false );

				InactiveCardList.Add( AddCharacterCard( TempRect ) );
				InactiveCardList[InactiveCardList.Count - 1].SetActive( false );
			}
		}

		/// <summary>
		/// One reusable assignment row made of an assignee card, an icon with effectiveness, a
		/// label, and Stop and Move buttons. Its controls live in the owning sub-panel and are only
		/// repositioned and toggled.
		/// </summary>
		private class AssignmentPanel
		{
			private static readonly UISize IconSize = new UISize( 24, 24 );
			private static readonly SimpleImageRef IconImage = new SimpleImageRef( "icon_investigator" );
			private static LazyText StopTooltipText = LazyText.Get( "Stop this assignment" );

			/// <summary>
			/// Public so the outer layout can reserve 48 per row plus 4 between rows.
			/// </summary>
			public const float Height = 48;
			public const float InterPanelSpacing = 4;
			private const float Spacing = 2;
			private const float ButtonWidth = 48;
			private const float InfoColWidth = 32;

			//Controls
			private EntitySubPanelSubController SubPanel;
			private CharacterCardSubController AssigneeCard;
			private PanelSubController IconEffectivenessPanel;
			private ImageSubController AssignmentIcon;
			private LabelSubController EffectivenessLabel;
			private ImageSubController LabelBack;
			private ImageSubController SecondBack;
			private LabelSubController Label;
			private ButtonSubController MoveButton;
			private ButtonSubController StopButton;

			//Utilities
			private Game Game;
			private RolesDom RolesDom;

			//State
			private Assignment Assignment;
			/// <summary>
			/// True only between Set and SetInactive; it gates the non-static handler so hidden
			/// rows are left alone.
			/// </summary>
			private bool Active;

			/// <summary>
			/// Creates all controls hidden in the owning sub-panel, wires the button clicks, and
			/// listens for the game leaving its static state.
			/// </summary>
			public AssignmentPanel( Game game, EntitySubPanelSubController subPanel )
			{
				Game = game;
				RolesDom = Game.Domains.Get<RolesDom>();
				SubPanel = subPanel;

				AssigneeCard = subPanel.AddCharacterCard( TempRect );
				AssigneeCard.SetActive( false );

				IconEffectivenessPanel = subPanel.AddPanel( TempRect );
				AssignmentIcon = IconEffectivenessPanel.AddImage( TempRect );
				EffectivenessLabel = IconEffectivenessPanel.AddLabel( TempRect, TextType.RevisedDefault, TextAdjustment.Center );
				IconEffectivenessPanel.SetActive( false );

				LabelBack = subPanel.AddImage( TempRect );
				LabelBack.SetColor( ColorLibrary.TextBox );
				LabelBack.SetActive( false );

				SecondBack = subPanel.AddImage( TempRect );
				SecondBack.SetActive( false );

				Label = subPanel.AddLabel( TempRect, TextType.RevisedDefault, TextAdjustment.Left );
				Label.SetMargin( 4 );
				Label.SetActive( false );

				MoveButton = subPanel.AddButton( TempRect );
				MoveButton.SetActive( false );
				MoveButton.Clicked += MoveButton_Clicked;

				StopButton = subPanel.AddButton( TempRect );
				StopButton.Set( LazyText.Get( CancelElement ) );
				StopButton.SetActive( false );
				StopButton.Clicked += StopButton_Clicked;

				Active = false;

				// The subscription is made once per pooled row, for the whole life of the panel.
				game.MarkedNonStatic += game_MarkedNonStatic;
			}

			private void MoveButton_Clicked( object sender, PointerData e )
			{
				if( Game.IsStatic && !Game.Events.IsEventInProgress && Game.IsInPlayerTurn )
					Game.SetNextPlayerAction( new MoveAssignmentPlayerAction( Game, Assignment ) );
			}

			private void StopButton_Clicked( object sender, PointerData e )
			{
				if( Game.IsStatic && !Game.Events.IsEventInProgress && Game.IsInPlayerTurn )
					Game.SetNextPlayerAction( new StopAssignmentPlayerAction( Game, Assignment ) );
			}

			/// <summary>
			/// When the game stops being static, the buttons of a visible row are greyed out at
			/// once without waiting for the next layout.
			/// </summary>
			private void game_MarkedNonStatic()
			{
				if( Active )
				{
					MoveButton.ShowEnabled( false );
					StopButton.ShowEnabled( false );
				}
			}

			/// <summary>
			/// Fills and lays out the row with its top at y. It must be called each time the row
			/// becomes visible, since SetInactive hides every control.
			/// </summary>
			public void Set( float y, Assignment assignment )
			{
				Assignment = assignment;

				//Assignee

				UIRect cardRect = new UIRect( 0, y, CharacterCardSubController.DefaultSize.Ratio * Height, Height );
				AssigneeCard.Rect = cardRect;
				AssigneeCard.SetActive( true );
				AssigneeCard.SetCharacter( Assignment.Assignee );

				//Icon and effectiveness

				UIRect infoRect = new UIRect( cardRect.Right + Spacing, cardRect.Bottom, InfoColWidth, Height );
				// The info column starts Spacing units right of the card and aligns to the card's
				// Bottom.
				IconEffectivenessPanel.Rect = infoRect;
				IconEffectivenessPanel.SetActive( true );

				// The first call with a null tooltip only yields the value; the second call
				// appends the effectiveness breakdown to the tooltip text.
				float effectiveness = Assignment.CalculateEffectiveness( null, "" );
				LazyText tooltip = LazyText.Get( "Effectiveness: <v>", (int) Math.Round( effectiveness ), "</v>" + Environment.NewLine );
				Assignment.CalculateEffectiveness( tooltip, "" );
				tooltip.Append( Environment.NewLine );
				// Ongoing assignments describe effects at the current effectiveness. Others state
				// the estimated turns left before the effect description.
				if( Assignment.IsOngoing )
					tooltip.Append( Environment.NewLine + "Effects at <v>", (int) Math.Round( effectiveness ), "</v> effectiveness:" + Environment.NewLine );
				else
					tooltip.Append( Environment.NewLine + "Completed in ~" ).AppendNeutral( Assignment.CalculateTurnsLeft() ).Append( " turns:" + Environment.NewLine );
				Assignment.AppendEffectDescription( tooltip, TextContext.Default, effectiveness );
				SubPanel.SetTooltip( IconEffectivenessPanel, tooltip );

				UIRect effectivenessRect = new UIRect( 0, 0, InfoColWidth, ScoreTextHeight );
				EffectivenessLabel.Rect = effectivenessRect;
				EffectivenessLabel.SetText( LazyText.Get( "<v>", (int) Math.Round( effectiveness ), "</v>" ) );

				UIRect iconRect = new UIRect( 4, effectivenessRect.Top, ScoreTextHeight, ScoreTextHeight );
				AssignmentIcon.Rect = iconRect;
				AssignmentIcon.SetImage( assignment.Icon );

				//Label

				UIRect labelRect = new UIRect( infoRect.Right + Spacing, infoRect.Bottom, SubPanel.DrawArea.Width - infoRect.Right - 4 - ButtonWidth, Height );
				// The label fills the width left after the info column, a 4-unit margin and the
				// 48-unit button column.
				LabelBack.Rect = labelRect;
				Label.Rect = labelRect;
				LabelBack.SetActive( true );
				Label.SetActive( true );

				SecondBack.Rect = labelRect;
				// A second layer over the text box back, tinted with the assignment icon's colour
				// at 15% alpha.
				SecondBack.SetColor( new RGBColor( assignment.Icon.Color, 0.15f ) );
				SecondBack.SetActive( true );

				LazyText labelText = LazyText.Get( Assignment );
				Label.IsUsingTruncatedLinksFix = true;
				Label.SetText( labelText );

				//Buttons

				float buttonHeight = 23;

				// Two 23-unit buttons plus the 2-unit gap fill exactly the 48-unit row: 23 + 2 +
				// 23 = 48.
				UIRect stopRect = new UIRect( labelRect.Right + Spacing, cardRect.Bottom, ButtonWidth, buttonHeight );
				StopButton.Rect = stopRect;
				StopButton.SetActive( true );
				StopButton.ShowEnabled( Game.IsStatic && !Game.Events.IsEventInProgress );
				SubPanel.SetTooltip( StopButton, StopTooltipText );

				// The Move button appears only for location-sensitive assignments whose target is
				// not the home system or is variable, and only when the assignee can move.
				if( assignment.IsLocationSensitive
					&& ( !ReferenceEquals( assignment.GetTargetLocation(), assignment.House.HomeSystem ) || assignment.IsVariableLocation )
					&& assignment.CanMove( assignment.Assignee ) )
				{
					UIRect moveRect = new UIRect( stopRect.Left, stopRect.Top + Spacing, ButtonWidth, buttonHeight );
					MoveButton.Rect = moveRect;
					MoveButton.SetActive( true );

					// The label reads Recall while the assignee is away and Travel while they are
					// at home, each prefixed by the action-point cost icon.
					LazyText moveText = LazyText.Get( Cost.APIconElement, ": ", Assignment.AssigneeLocation == AssigneeLocation.Moving ? RecallElement : TravelElement );
					MoveButton.Set( moveText );
					MoveButton.ShowEnabled( Game.IsStatic && !Game.Events.IsEventInProgress && AssignmentDom.ChangeAssigneeLocationCost.CanPay( Game.PlayerCharacter ) );

					LazyText moveTooltip = LazyText.Get( null );
					// Three tooltip cases: travelling on a variable-location assignment, stationed
					// at a fixed target, or working from home through agents.
					if( Assignment.AssigneeLocation == AssigneeLocation.Moving )
					{
						if( Assignment.IsVariableLocation )
						{
							moveTooltip.Append( Assignment.Assignee, " will travel as required for this assignment (currently on ", Assignment.GetTargetLocation(), ") making their effectiveness " ).AppendNeutral( effectiveness, 0 ).AppendNeutral( "." );
							moveTooltip.Append( Environment.NewLine );
							// The false argument yields the effectiveness if the assignee stays at
							// home, shown as what recalling would reduce it to.
							moveTooltip.Append( Environment.NewLine + "You can ask them to stay ", Assignment.House.HomeSystem, " to keep them safe, reducing their effectiveness to " ).AppendNeutral( Assignment.CalculateEffectiveness( Assignment.Assignee, false, null, "" ), 0 ).Append( " when they should be travelling." );
						}
						else
						{
							moveTooltip.Append( Assignment.Assignee, " is on ", Assignment.GetTargetLocation(), " for this assignment, making their effectiveness " ).AppendNeutral( effectiveness, 0 ).AppendNeutral( "." );
							moveTooltip.Append( Environment.NewLine );
							moveTooltip.Append( Environment.NewLine + "You can recall them to ", Assignment.House.HomeSystem, " to keep them safe, reducing their effectiveness to " ).AppendNeutral( Assignment.CalculateEffectiveness( Assignment.Assignee, false, null, "" ), 0 ).Append( "." );
						}
					}
					else
					{
						moveTooltip.Append( Assignment.Assignee, " is home on ", Assignment.House.HomeSystem, " and executing this assignment through agents, making their effectiveness " ).AppendNeutral( effectiveness, 0 ).AppendNeutral( "." );
						moveTooltip.Append( Environment.NewLine );
						// The true argument yields the effectiveness if the assignee is present at
						// the target, shown as what travelling would raise it to.
						moveTooltip.Append( Environment.NewLine + "You can send them to ", Assignment.GetTargetLocation(), ", increasing their effectiveness to " ).AppendNeutral( Assignment.CalculateEffectiveness( Assignment.Assignee, true, null, "" ), 0 ).Append( "." );
					}
					SubPanel.SetTooltip( MoveButton, moveTooltip );
				}
				else
				{
					MoveButton.SetActive( false );
				}

				Active = true;
			}

			/// <summary>
			/// Hides every control and clears Active, so the non-static handler leaves this row
			/// alone until the next Set.
			/// </summary>
			public void SetInactive()
			{
				AssigneeCard.SetActive( false );
				IconEffectivenessPanel.SetActive( false );
				LabelBack.SetActive( false );
				SecondBack.SetActive( false );
				Label.SetActive( false );
				MoveButton.SetActive( false );
				StopButton.SetActive( false );
				Active = false;
			}
		}
	}
}
