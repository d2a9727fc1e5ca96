/*
 * Writes the closing story update for a gathering, picking a ruined or a well-run variant from
 * IsRuined. Both variants open one update and tag it with the location, host, organizer and
 * occasion. They then add emotions and social status events for the host, the organizer, the
 * honored characters and the guests before closing the update. The two paths differ only in their
 * story, emotion and event keys, and in the host's good-feast emotion, which names the organizer
 * as responsible.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings.Logic {
  using Telmetra.StarDynasties.Engine;
  using Telmetra.StarDynasties.Engine.Evaluator;
  using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
  using System.Linq;
  
  internal class GatheringConclusion {
    private readonly Game Game;
    private readonly SocialStatusDom SocialStatusDom;
    private readonly EmotionDom EmotionDom;

    /// <summary>
    /// Both domains are resolved once here and reused for every conclusion this instance writes.
    /// </summary>
    public GatheringConclusion(Game game) {
      this.Game = game;
      this.SocialStatusDom = this.Game.Domains.Get<SocialStatusDom>();
      this.EmotionDom = this.Game.Domains.Get<EmotionDom>();
    }

    /// <summary>
    /// The gathering's IsRuined state is read once, at the time of the call, to choose the variant.
    /// </summary>
    public void Conclude(Gathering gathering) {
      if (gathering.IsRuined) {
        this.ConcludeRuined(gathering);
      } else {
        this.ConcludeWell(gathering);
      }
    }

    private void ConcludeRuined(Gathering gathering) {
      var story = this.Game.Events.OpenUpdate(
        "Gatherings.ConcludeRuinUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
      story.SetLocation(gathering.HostingHouse.HomeSystem, null);
      story.AddRelatedCharacter(gathering.Host, MinimumImportance.Highest);
      story.AddRelatedCharacter(gathering.Organizer, MinimumImportance.Highest);
      story.SetParameter("Occasion", gathering.Occasion);

      // Counts the honored characters other than the host and organizer, since those two are
      // already related to the story above.
      var honoredMattering = 0;
      foreach (var guest in gathering.HonoredCharacterList) {
        if (guest != gathering.Host && guest != gathering.Organizer) {
          honoredMattering += 1;
        }
      }

      // Doubling and comparing against 4 allows at most two such others. Honored {Host, A, B}
      // gives 2, doubled to 4, so every honored character is related. Honored {A, B, C} gives 6,
      // so only the host and organizer stay related.
      var othersDoubleMattering = honoredMattering + honoredMattering;
      if (othersDoubleMattering <= 4) {
        foreach (var character in gathering.HonoredCharacterList) {
          story.AddRelatedCharacter(character, MinimumImportance.Highest);
        }
      }

      // The host gets the host emotion and event only when not honored; an honored host is handled
      // by the honored loop instead. If the host is also the organizer and is not honored, both
      // this block and the next run for that one character.
      if (!gathering.HonoredCharacterList.Contains(gathering.Host)) {
        this.EmotionDom.AddEventEmotion(story, "Gatherings.BadFeastHostEmotion", gathering.Host);
        this.SocialStatusDom.AddEvent("Gatherings.BadFeastHostEvent", story, gathering.Host);
      }

      if (!gathering.HonoredCharacterList.Contains(gathering.Organizer)) {
        this.EmotionDom.AddEventEmotion(story, "Gatherings.BadFeastOrganizerEmotion", gathering.Organizer);
        this.SocialStatusDom.AddEvent("Gatherings.BadFeastOrganizerEvent", story, gathering.Organizer);
      }

      // Each honored character's emotion names the host as solely responsible, and each also gets
      // a status event.
      foreach (var honored in gathering.HonoredCharacterList) {
        this.EmotionDom.AddEventEmotion(
          story, "Gatherings.BadFeastHonoredEmotion", honored, ResponsibleParty.Solely(gathering.Host));
        this.SocialStatusDom.AddEvent("Gatherings.BadFeastHonoredEvent", story, honored);
      }

      // Every entry in GuestList gets a participant emotion, with the host passed as responsible
      // party together with 0.25. A character in both the honored list and GuestList gets both
      // emotions.
      foreach (var guest in gathering.GuestList) {
        this.EmotionDom.AddEventEmotion(
          story,
          "Gatherings.BadFeastParticipantEmotion",
          guest,
          ResponsibleParty.Solely(gathering.Host, 0.25f));
      }

      // The player gets this update shown additionally only when attending a gathering hosted by
      // someone else.
      if (gathering.Host != this.Game.PlayerCharacter && gathering.ParticipantList.Contains(this.Game.PlayerCharacter)) {
        story.AddShownAdditionalToCharacter(this.Game.PlayerCharacter, true);
      }

      // Closes the update opened at the start of this method, so every addition above must come
      // before it.
      this.Game.Events.CloseUpdate(story);
    }

    private void ConcludeWell(Gathering gathering) {
      var story = this.Game.Events.OpenUpdate(
        "Gatherings.ConcludeWellUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
      story.SetLocation(gathering.HostingHouse.HomeSystem, null);
      story.AddRelatedCharacter(gathering.Host, MinimumImportance.Highest);
      story.AddRelatedCharacter(gathering.Organizer, MinimumImportance.Highest);
      story.SetParameter("Occasion", gathering.Occasion);

      var honoredMattering = 0;
      foreach (var guest in gathering.HonoredCharacterList) {
        if (guest != gathering.Host && guest != gathering.Organizer) {
          honoredMattering += 1;
        }
      }

      var othersDoubleMattering = honoredMattering + honoredMattering;
      if (othersDoubleMattering <= 4) {
        foreach (var character in gathering.HonoredCharacterList) {
          story.AddRelatedCharacter(character, MinimumImportance.Highest);
        }
      }

      if (!gathering.HonoredCharacterList.Contains(gathering.Host)) {
        // Unlike the ruined path, the host's good-feast emotion passes the organizer as
        // responsible party together with 0.5.
        this.EmotionDom.AddEventEmotion(
          story, "Gatherings.GoodFeastHostEmotion", gathering.Host, ResponsibleParty.Solely(gathering.Organizer, 0.5f));
        this.SocialStatusDom.AddEvent("Gatherings.GoodFeastHostEvent", story, gathering.Host);
      }

      if (!gathering.HonoredCharacterList.Contains(gathering.Organizer)) {
        this.EmotionDom.AddEventEmotion(story, "Gatherings.GoodFeastOrganizerEmotion", gathering.Organizer);
        this.SocialStatusDom.AddEvent("Gatherings.GoodFeastOrganizerEvent", story, gathering.Organizer);
      }

      foreach (var honored in gathering.HonoredCharacterList) {
        this.EmotionDom.AddEventEmotion(
          story, "Gatherings.GoodFeastHonoredEmotion", honored, ResponsibleParty.Solely(gathering.Host));
        this.SocialStatusDom.AddEvent("Gatherings.GoodFeastHonoredEvent", story, honored);
      }

      foreach (var guest in gathering.GuestList) {
        this.EmotionDom.AddEventEmotion(
          story,
          "Gatherings.GoodFeastParticipantEmotion",
          guest,
          ResponsibleParty.Solely(gathering.Host, 0.25f));
      }

      if (gathering.Host != this.Game.PlayerCharacter && gathering.ParticipantList.Contains(this.Game.PlayerCharacter)) {
        story.AddShownAdditionalToCharacter(this.Game.PlayerCharacter, true);
      }

      // Closes the update opened at the start of this method, after all emotions and events are
      // added.
      this.Game.Events.CloseUpdate(story);
    }
  }
}
