/*
 * Records an ambassador's expulsion as one event update. It adds the people involved, an emotion
 * on the sending house's head and, for leaders, a social-status event. It then returns the
 * ambassador through DiplomacyDom. The single-argument overload finds the house the ambassador was
 * sent to and uses that house's head as the actor.
 */
using Telmetra.StarDynasties.Engine.DiplomacySys;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;

namespace Telmetra.StarDynasties.Engine.Simulation.Diplomacy.Scripts {
  class ExpelAmbassadorEvent {
    Game Game;

    public ExpelAmbassadorEvent(Game game) {
      Game = game;
    }

    public void ExpelAmbassador(Character ambassador) {
      // Characters who are not ambassadors are ignored.
      if (ambassador.IsAmbassador()) {
        var recHouse = ambassador.House;
        var sendHead = recHouse.Get<HouseDiplomacy>().GetHouseAmbassadorSentTo(ambassador).GetCurrentHead();
        ExpelAmbassador(sendHead, recHouse);
      }
    }

    /// <summary>
    /// Here actor is the head doing the expelling, and sendingHouse is the house whose ambassador
    /// in the actor's house is sent home.
    /// </summary>
    public void ExpelAmbassador(Character actor, House sendingHouse) {
      Character sendHead = actor;
      Character recHead = sendingHouse.GetCurrentHead();
      House recHouse = sendHead.House;
      Character sendAmb = sendingHouse.Get<HouseDiplomacy>().GetAmbassadorSentTo(recHouse);
      var sendUp = Game.Events.OpenUpdate("DiplomacySys.AmbassadorExpelledUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
      sendUp.SetLocation(recHead.Location);
      sendUp.AddRelatedCharacter(sendHead, MinimumImportance.High, "Actor");
      sendUp.AddRelatedCharacter(recHead, MinimumImportance.High, "SendingHead");
      sendUp.AddRelatedCharacter(sendAmb, MinimumImportance.Lowest, "Ambassador");
      sendUp.ImportanceAlgorithm = UpdateImportanceAlgo.Minimum;
      // The emotion goes to the sending house's head, with the actor as the only responsible party
      // at full weight.
      Game.Domains.Get<EmotionDom>().AddEventEmotion(sendUp, "DiplomacySys.ExpelledAmbassadorEmotion", recHead, ResponsibleParty.Solely(sendHead, 1.0f));
      if (recHead.IsLeader()) {
        Game.Domains.Get<SocialStatusDom>().AddEvent("Diplomacy.AmbassadorExpelledStatusEvent", sendUp, recHead);
      }
      // Set before AmbassadorReturned so it applies to what that call records within this open
      // update.
      Game.Events.SetNextChildEdge(StoryAbstraction.Replace);
      Game.Domains.Get<DiplomacyDom>().AmbassadorReturned(sendAmb);
      // Closes the update opened above; every call in between records into it.
      Game.Events.CloseUpdate(sendUp);
    }
  }
}
