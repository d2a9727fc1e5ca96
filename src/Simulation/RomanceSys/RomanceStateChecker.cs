/*
 * Builds the status entries shown for a character: an attraction entry driven by its Love
 * component, and an illicit-romance entry when the player can see a romance involving the
 * character. The checker runs after CoreStateChecker. The romance domain is fetched once in the
 * constructor and reused on every Get call. Get is an iterator, so nothing is computed until the
 * caller enumerates it, and it yields zero, one or two states.
 */
using System.Collections.Generic;
using System.Linq;
using log4net;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.RomanceSys;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.States;

namespace Telmetra.StarDynasties.Engine.Simulation.RomanceSys
{
  [After(typeof (CoreStateChecker))]
  internal class RomanceStateChecker : EntityStateChecker
  {
    private static readonly ILog Log = LogManager.GetLogger(typeof (RomanceStateChecker));
    private RomanceDom RomanceDom;

    public RomanceStateChecker(Game game)
      : base(game)
    {
      this.RomanceDom = this.Game.Domains.Get<Telmetra.StarDynasties.Engine.RomanceSys.RomanceDom>();
    }

    protected override IEnumerable<IEntityState> Get(Character character, WorldTime atTime)
    {
      Love love = character.Get<Love>();
      // If the attraction is not visible, no attraction entry is produced, for player and
      // non-player characters alike.
      if (love != null && love.ExistsVisibleRomanticAttraction)
      {
        // A non-player character gets the positive color only when its love is both fulfilled and
        // visible; otherwise it uses the overload without a color argument. The player's own
        // attraction goes by fulfilment alone: positive color and the Fulfilled tooltip when the
        // love is returned, negative color and the Unfulfilled tooltip when it is not.
        if (!character.IsPlayerCharacter())
        {
          if (love.IsLoveFulfilledAndVisible)
            yield return new SimpleEntityState(false, "stateattracted", Telmetra.StarDynasties.Engine.Simulation.Traits.TraitDom.StandardPositiveColor, "Attracted", this.Game.ParsingManager.AppendParsedTextByKey("Romance.State.Attracted.Fulfilled.Tooltip", "Character", (object) character, "AttractedCharacter", (object) love.LovedCharacter, (Telmetra.StarDynasties.Engine.Text.LazyText) null), (object) this.Game.ViewManager.GetView<Telmetra.StarDynasties.Engine.Views.CharacterView>(love.LovedCharacter), 3000);
          else
            yield return new SimpleEntityState(false, "stateattracted", "Attracted", this.Game.ParsingManager.AppendParsedTextByKey("Romance.State.Attracted.Tooltip", "Character", (object) character, "AttractedCharacter", (object) love.LovedCharacter, (Telmetra.StarDynasties.Engine.Text.LazyText) null), (object) this.Game.ViewManager.GetView<Telmetra.StarDynasties.Engine.Views.CharacterView>(love.LovedCharacter), 3000);
        }
        else if (love.IsLoveFulfilled)
          yield return new SimpleEntityState(false, "stateattracted", Telmetra.StarDynasties.Engine.Simulation.Traits.TraitDom.StandardPositiveColor, "Attracted", this.Game.ParsingManager.AppendParsedTextByKey("Romance.State.Attracted.Fulfilled.Tooltip", "Character", (object) character, "AttractedCharacter", (object) love.LovedCharacter, (Telmetra.StarDynasties.Engine.Text.LazyText) null), (object) this.Game.ViewManager.GetView<Telmetra.StarDynasties.Engine.Views.CharacterView>(love.LovedCharacter), 3000);
        else
          yield return new SimpleEntityState(false, "stateattracted", Telmetra.StarDynasties.Engine.Simulation.Traits.TraitDom.StandardNegativeColor, "Attracted", this.Game.ParsingManager.AppendParsedTextByKey("Romance.State.Attracted.Unfulfilled.Tooltip", "Character", (object) character, "AttractedCharacter", (object) love.LovedCharacter, (Telmetra.StarDynasties.Engine.Text.LazyText) null), (object) this.Game.ViewManager.GetView<Telmetra.StarDynasties.Engine.Views.CharacterView>(love.LovedCharacter), 3000);
      }
      // The illicit-romance entry appears only when the player can see a romance between the
      // player character and this character.
      if (this.RomanceDom.IsInVisibleRomanticRelationship(this.Game.PlayerCharacter, character))
      {
        // The pooled list is disposed when the using block ends. Because this is an iterator, that
        // happens only after the caller moves past the yield or disposes the enumerator.
        using (PooledList<Character> romanticPartners = this.RomanceDom.GetRomanticPartners(character))
        {
          Character characterView = (Character) null;
          // The entry links to the first partner who is visible and whose romance with this
          // character the player can see. If no partner qualifies, the view is requested for null.
          for (int index = 0; index < romanticPartners.Count; ++index)
          {
            if (romanticPartners[index].IsVisible() && this.RomanceDom.AreInVisibleRomanticRelationship(this.Game.PlayerCharacter, character, romanticPartners[index]))
            {
              characterView = romanticPartners[index];
              break;
            }
          }
          // The tooltip applies the same two tests as the loop, but to all partners rather than
          // stopping at the first match.
          yield return new SimpleEntityState(false, "stateillicitromance", "Illicit Romance", this.Game.ParsingManager.AppendParsedTextByKey("Romance.State.Romance.Tooltip", "Character", (object) character, "RomanticPartners", (object) this.RomanceDom.AppendRomanticPartners(character).Where<Character>((System.Func<Character, bool>) (c => c.IsVisible() && this.RomanceDom.AreInVisibleRomanticRelationship(this.Game.PlayerCharacter, character, c))), (Telmetra.StarDynasties.Engine.Text.LazyText) null), (object) this.Game.ViewManager.GetView<Telmetra.StarDynasties.Engine.Views.CharacterView>(characterView), 3000);
        }
      }
    }
  }
}
