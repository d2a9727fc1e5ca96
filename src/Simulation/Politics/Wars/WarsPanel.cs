/*
 * Shows, on a Faction or House page, one row for each war the entity's faction takes part in. Each
 * row pairs the opposing faction's leader card with a text. For a direct attacker or defender, the
 * text names the opponent, any championed claim and the systems gained and lost. For any other
 * participant, it only names the two sides.
 */
using System.Linq;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions.SuggestedPanels;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Panels;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Wars
{
  [Before(typeof(RevisedHistoryPanel))]
  [CanBeShownFor(typeof(Faction))]
  [CanBeShownFor(typeof(House))]
  class WarsPanel : EntitySubPanelSubController
  {
    private static readonly LazyText TitleText = LazyText.Get("Wars");
    private const float CellSpacing = 8;

    private ListSubController<War, WarItem> WarList;

    public override void Initialize()
    {
      this.SetTitle(TitleText);

      // The list area extends 26 past the panel width and stops 1 short of its height. Rows are 6
      // wider than the panel and CellHeight tall, spaced 8 apart.
      var drawArea = new UIRect(0, 0, DrawArea.Width + 26, DrawArea.Height - 1);
      var itemSize = new UISize(this.DrawArea.Width + 6, WarItem.CellHeight);

      // Draws a separator line one unit high across the top, 20 narrower than the list area.
      AddImage(new UIRect(0, drawArea.Top, drawArea.Width - 20, 1)).SetColor(ColorLibrary.Seperator);
      this.AddList(WarList = new ListSubController<War, WarItem>(Game, itemSize), drawArea, CellSpacing);
    }

    protected override void Update(object entity)
    {
      base.SetTitle(TitleText, Game.GetText("Panel.Wars.Title.Tooltip", entity), "war");
      var faction = entity.GetFaction();
      // GetFaction lets a House show its faction's wars. The faction is passed as context so that
      // each row can tell which side it is on.
      WarList.SetData(faction.Get<FactionWars>().GetAllParticipatingWars().ToList(), faction);
    }

    private class WarItem : ListItemSubController<War>
    {
      /// <summary>
      /// CellHeight is a const, so it can be used here even though it is declared below. The card
      /// is 80 tall, and its width is the default card ratio times 80.
      /// </summary>
      private static readonly UISize CardSize = new UISize(CharacterCardSubController.DefaultSize.Ratio * CellHeight, CellHeight);
      public const float CellHeight = 80;
      private const float Spacing = 4;
      private CharacterCardSubController Card;
      private LabelSubController Label;

      public override void Initialize()
      {
        var cardArea = new UIRect(0, 0, CardSize);
        Card = AddCharacterCard(cardArea);

        // The label fills the row to the right of the card, after a 4-unit gap.
        var labelArea = new UIRect(cardArea.Width + Spacing, 0, Size.Width - cardArea.Width - Spacing, CellHeight);
        AddImage(labelArea).SetColor(ColorLibrary.TextBox);
        Label = AddLabel(labelArea, TextType.RevisedDefault, TextAdjustment.TopLeft);
        Label.SetMargin(4);
      }

      public override void Update(object context, War war)
      {
        var faction = context as Faction;

        // The card shows the current leader of the faction that opposes the panel's faction in
        // this war.
        Card.SetCharacter(war.GetOpposingFaction(faction).GetCurrentLeader());

        var text = LazyText.Get();
        if (war.AttackingFaction == faction || war.DefendingFaction == faction)
        {
          if (war.AttackingFaction == faction)
            text.Append("Attacking ", war.DefendingFaction);
          else
            text.Append("Defending from ", war.AttackingFaction);

          if (war.ChampionedClaim != null)
          {
            text.Append(System.Environment.NewLine + "Championed: ");
            war.ChampionedClaim.AppendToSentenceEnding(text);
          }

          // Gained takes the entries credited to this faction from its own side's list. Lost takes
          // the entries credited to other factions, from the attacker's list if this faction
          // defends and from the defender's list otherwise. Both pooled lists are disposed when
          // the using blocks end.
          using (var gained = (war.AttackingFaction == faction ? war.AttackerGainedList : war.DefenderGainedList).Where(s => s.Faction == faction).ToPooledList())
          using (var lost = (war.DefendingFaction == faction ? war.AttackerGainedList : war.DefenderGainedList).Where(s => s.Faction != faction).ToPooledList())
          {
            if (gained.Count > 0)
              text.Append(System.Environment.NewLine + "Gained: ").AppendCoordinateStructure(gained);
            if (lost.Count > 0)
              text.Append(System.Environment.NewLine + "Lost: ").AppendCoordinateStructure(lost);
          }
        }
        else
        {
          text.Append("Involved in the war between ", war.AttackingFaction, " and ", war.DefendingFaction);
          if (war.ChampionedClaim != null)
          {
            text.Append(", championing ");
            war.ChampionedClaim.AppendToSentenceEnding(text);
          }
        }
        Label.SetText(text);
      }
    }
  }
}
