/*
 * Rolls for injuries and deaths after one contest between a winner and a loser. The loser's risk
 * scales with probWinner and the winner's with 1 - probWinner, both multiplied by
 * injuryRateMultiplier. A death or injury opens an event and then applies death inheritance or
 * illness. A death of the host or an honored character ruins the gathering.
 */
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.HealthSys;
using Telmetra.StarDynasties.Engine.Inheritance;
using Telmetra.StarDynasties.Engine.Persistence;
using log4net;

namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings.Logic
{
  internal class ContestInjuriesAndDeath
  {
    private static readonly ILog Log = LogManager.GetLogger(typeof (ContestInjuriesAndDeath ));
    private const float WinnerInjuryRate = 0.0625f;
    private const float LoserInjuryRate = 0.0625f;
    private const float LoserDeathRate = 0.0078125f;
    private readonly Game Game;
    private readonly InheritanceDom InheritanceDom;

    public ContestInjuriesAndDeath(Game game)
    {
      this.Game = game;
      this.InheritanceDom = this.Game.Domains.Get<InheritanceDom>();
    }

    /// <summary>
    /// Example with probWinner 0.8 and multiplier 1: the loser dies if the roll is below 0.00625
    /// and is injured if it is below 0.05. Death is tested first because its threshold is smaller.
    /// The winner takes a separate roll and is injured below 0.2 × 0.0625 = 0.0125, so both
    /// contestants can be hurt in one contest.
    /// </summary>
    public void Do(Gathering gathering, Character winner, Character loser, float probWinner, float injuryRateMultiplier)
    {
      float roll = (float) this.Game.Random.NextDouble();
      if (roll < probWinner * LoserDeathRate * injuryRateMultiplier)
        this.ContestantDies(gathering, loser, winner);
      else if (roll < probWinner * LoserInjuryRate * injuryRateMultiplier)
        this.ContestantIsInjured(gathering, loser, winner);
      if (this.Game.Random.NextDouble() >= (double) ((1f - probWinner) * WinnerInjuryRate * injuryRateMultiplier))
        return;
      this.ContestantIsInjured(gathering, winner, loser);
    }

    private void ContestantIsInjured(Gathering gathering, Character character, Character opponent)
    {
      EventUpdate eventUpdate = this.Game.Events.OpenUpdate("Gatherings.InjuryInTournamentUpdate", StoryAbstraction.LeakyIndependent, ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
      eventUpdate.SetLocation(gathering.HostingHouse.HomeSystem, null);
      eventUpdate.AddRelatedCharacter(character, MinimumImportance.High, "Character");
      eventUpdate.SetParameter("Occasion", (object) gathering.Occasion);
      this.Game.Events.SetNextChildEdge(StoryAbstraction.Replace);
      Log.Debug((object)("ContestantIsInjured, character = " + (object) character + ", IsEnabled = " + (object) character.IsEnabled + ", Game = " + character.Game.ObjectID));
      CharacterHealth characterHealth = character.Get<CharacterHealth>();
      Log.Debug((object) ("CharacterHealth Game = " + characterHealth.Game.ObjectID));
      // The opponent is passed as the cause of the illness.
      characterHealth.BecomeIll(opponent, null);
      this.Game.Events.CloseUpdate(eventUpdate);
    }

    private void ContestantDies(Gathering gathering, Character character, Character opponent)
    {
      EventUpdate eventUpdate = this.Game.Events.OpenUpdate("Gatherings.KilledInTournamentUpdate", StoryAbstraction.LeakyIndependent, ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
      eventUpdate.SetLocation(gathering.HostingHouse.HomeSystem, null);
      eventUpdate.AddRelatedCharacter(character, MinimumImportance.Medium, "Character");
      eventUpdate.SetParameter("Occasion", (object) gathering.Occasion);
      this.Game.Events.SetNextChildEdge(StoryAbstraction.Replace);
      // The opponent is passed to death inheritance as the one tied to the death.
      this.InheritanceDom.DeathInheritance.CharacterDied(character, opponent);
      // Losing the host or an honored character ruins the whole gathering.
      if (gathering.Host == character || gathering.HonoredCharacterList.Contains(character))
        gathering.Ruin();
      this.Game.Events.CloseUpdate(eventUpdate);
    }
  }
}
