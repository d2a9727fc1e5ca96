/*
 * Controls a sub-panel that is also a full panel, adding a title with its tooltip and help topic
 * ID, a subtitle and help text.
 */
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.UI.Interfaces
{
  public interface IEntitySubPanelController : IPanelController, IControlController
  {
    void SetTitle(LazyText title, LazyText titleTooltip, string helpTopicID);
    void SetSubTitle(LazyText subTitle);
    void SetHelpText(LazyText helpText);
  }
}
