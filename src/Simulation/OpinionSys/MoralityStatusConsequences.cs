using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.OpinionSys
{
  /// <summary>
  /// Allows for fairly common formatting of the consequences of moral acts in a paragraph format.
  /// </summary>
  public static class MoralityStatusConsequences
  {
    /// <summary>
    /// Appends consequences.
    /// </summary>
    /// <param name="text">The text being used.</param>
    /// <param name="outcomeList">The moral outcomes.</param>
    /// <param name="eventList">The status events.</param>
    /// <param name="forceShowActor">Optional - Should the actor always be shown</param>
    public static LazyText Append(this LazyText text, IList<MoralActOutcomeView> outcomeList, IList<SocialStatusEventView> eventList, bool forceShowActor = false)
    {
      // The views are unwrapped into pooled lists so both the public and internal overloads share
      // one formatter. A null list gets capacity zero and stays empty.
      using (PooledList<MoralActOutcome> outcomes = PooledList<MoralActOutcome>.Get(outcomeList == null ? 0 : outcomeList.Count))
      {
        // Both pooled lists are returned to their pool when the using blocks end, which happens
        // after the inner Append has finished with them.
        using (PooledList<SocialStatusEvent> events = PooledList<SocialStatusEvent>.Get(eventList == null ? 0 : eventList.Count))
        {
          if (outcomeList != null)
          {
            for (int i = 0; i < outcomeList.Count; i++)
            {
              // The cast assumes every MoralActOutcomeView wraps a MoralActOutcome. Any other
              // model type throws InvalidCastException.
              outcomes.Add((MoralActOutcome)outcomeList[i].Model);
            }
          }

          if (eventList != null)
          {
            for (int i = 0; i < eventList.Count; i++)
            {
              // The cast assumes every SocialStatusEventView wraps a SocialStatusEvent. Any other
              // model type throws InvalidCastException.
              events.Add((SocialStatusEvent)eventList[i].Model);
            }
          }

          return Append(text, outcomes, events, forceShowActor);
        }
      }
    }

    /// <summary>
    /// Gets consequences.
    /// </summary>
    /// <param name="outcomeList">The moral outcomes.</param>
    /// <param name="eventList">The status events.</param>
    /// <param name="forceShowActor">Optional - Should the actor always be shown</param>
    /// <returns>The text.</returns>
    public static LazyText Get(IList<MoralActOutcomeView> outcomeList, IList<SocialStatusEventView> eventList, bool forceShowActor = false)
    {
      return Append(LazyText.Get(), outcomeList, eventList, forceShowActor);
    }

    /// <summary>
    /// Appends consequences.
    /// </summary>
    /// <param name="text">The text being used.</param>
    /// <param name="outcomeList">The moral outcomes.</param>
    /// <param name="eventList">The status events.</param>
    /// <param name="forceShowActor">Optional - Should the actor always be shown</param>
    internal static LazyText Append(this LazyText text, IList<MoralActOutcome> outcomeList, IList<SocialStatusEvent> eventList, bool forceShowActor = false)
    {
      // Null and empty lists are treated the same, so no header is written for a section with
      // nothing in it.
      if (outcomeList != null && outcomeList.Count > 0)
      {
        text.AppendInColor(ColorLibrary.TextDarker, Parameters.GetString("OutcomeStatusControl.OutcomeHeader", true));

        // When every outcome has one actor, the actor prefix would only repeat, so it is dropped
        // unless forceShowActor is set.
        bool allSameActor = AreAllOutcomesSameActor(outcomeList);

        for (int i = 0; i < outcomeList.Count; i++)
        {
          // Each outcome is separated from the header, or from the previous outcome, by a blank
          // line.
          text.Append(System.Environment.NewLine + System.Environment.NewLine);

          if (forceShowActor || !allSameActor)
          {
            text.Append(outcomeList[i].Actor, ": ");
          }

          text.Append(outcomeList[i].GetAnalysis());
        }
      }

      if (eventList != null && eventList.Count > 0)
      {
        // Three newlines leave extra space between the outcome section and the status section.
        // They are written only when an outcome section was actually printed.
        if (outcomeList != null && outcomeList.Count > 0)
        {
          text.Append(System.Environment.NewLine + System.Environment.NewLine + System.Environment.NewLine);
        }

        text.AppendInColor(ColorLibrary.TextDarker, Parameters.GetString("OutcomeStatusControl.StatusHeader", true));

        bool allSameCharacter = AreAllEventsSameCharacter(eventList);

        for (int i = 0; i < eventList.Count; i++)
        {
          // Status events use a single newline, so they sit closer together than outcomes.
          text.Append(System.Environment.NewLine);

          if (forceShowActor || !allSameCharacter)
          {
            text.Append(eventList[i].Character, ": ");
          }
          
          // A negative Strength draws one disrespect icon per unit, so -2 gives two icons. A zero
          // or positive Strength skips this loop.
          for (int j = eventList[i].Strength; j < 0; j++)
          {
            text.Append(SocialStatusEventView.EmbeddedDisrespectIcon);
          }

          // A positive Strength draws one respect icon per unit, so 3 gives three icons. A
          // Strength of zero draws no icons but still gets the ": " separator.
          for (int j = 0; j < eventList[i].Strength; j++)
          {
            text.Append(SocialStatusEventView.EmbeddedRespectIcon);
          }

          text.Append(": ");
          text.Append(eventList[i].GetDescription());
        }
      }

      return text;
    }

    /// <summary>
    /// Gets consequences.
    /// </summary>
    /// <param name="outcomeList">The moral outcomes.</param>
    /// <param name="eventList">The status events.</param>
    /// <param name="forceShowActor">Optional - Should the actor always be shown</param>
    /// <returns>The text.</returns>
    internal static LazyText Get(IList<MoralActOutcome> outcomeList, IList<SocialStatusEvent> eventList, bool forceShowActor = false)
    {
      return Append(LazyText.Get(), outcomeList, eventList, forceShowActor);
    }

    /// <summary>
    /// Gets whether all the outcomes were by the same actor
    /// </summary>
    /// <param name="outcomeList">The outcomes.</param>
    /// <returns>True if all the same.</returns>
    private static bool AreAllOutcomesSameActor(IList<MoralActOutcome> outcomeList)
    {
      // An empty list counts as all the same actor. Callers only use this on non-empty lists.
      if (outcomeList.Count > 0)
      {
        Character actor = outcomeList[0].Actor;
        for (int i = 1; i < outcomeList.Count; i++)
        {
          // This compares references, as Character declares no == operator in the shown code.
          if (outcomeList[i].Actor != actor)
          {
            return false;
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Gets whether all the events were by the same character
    /// </summary>
    /// <param name="eventList">The events.</param>
    /// <returns>True if all the same character.</returns>
    private static bool AreAllEventsSameCharacter(IList<SocialStatusEvent> eventList)
    {
      // An empty list counts as all the same character, matching AreAllOutcomesSameActor.
      if (eventList.Count > 0)
      {
        Character character = eventList[0].Character;
        for (int i = 1; i < eventList.Count; i++)
        {
          if (eventList[i].Character != character)
          {
            return false;
          }
        }
      }

      return true;
    }
  }
}
