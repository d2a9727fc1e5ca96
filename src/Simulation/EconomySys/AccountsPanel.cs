/*
 * Shows a house's income and expenses for the last turn in one text label that is sized to its
 * text. Initialize fetches the economy domain and builds the label once. Update then resets the
 * title and tooltip for the shown entity, refills the label and resizes both the label and the
 * panel to the measured text height.
 */
using log4net;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions.SuggestedPanels;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Simulation.Core.Panels;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys {
	[CanBeShownFor(typeof(House))]
	[Before(typeof(RevisedHistoryPanel))]
	internal class AccountsPanel : EntitySubPanelSubController {
		private static readonly ILog Log = LogManager.GetLogger(typeof(AccountsPanel));
		private static readonly LazyText TitleText = LazyText.Get("Income/Expenses Last Turn");
		private const float VerticalMargin = 8f;


		EconomyDom EconomyDom;
		LabelSubController Label;

		public override void Initialize() {
            EconomyDom = (Game as Game).Domains.Get<EconomyDom>();
			SetTitle(TitleText);

			// The label starts out covering the whole draw area; Update resizes it once its text
			// is known.
			Label = AddLabel(new UIRect(DrawArea), TextType.RevisedDefault, TextAdjustment.TopLeft);
			Label.SetMargin(0f, VerticalMargin, 0f, VerticalMargin);
		}

		protected override void Update(object entity) {
			base.SetTitle(TitleText, Game.GetText("Panel.Accounts.Title.Tooltip", entity), "houseincome");
			House entityAsHouse = (entity as House);
			// The entity is cast with 'as', so anything that is not a House reaches the economy
			// domain as null.
			Label.SetText(EconomyDom.ShowEconomyWorkingForThisTick(entityAsHouse));
			float height = Label.GetTextHeight();
			Label.Rect = new UIRect(0f, 0f, DrawArea.Width, height);
			// The panel height follows the text, so after each update it matches the measured
			// label height.
			DrawArea = new UISize(DrawArea.Width, height);
		}
	}
}
