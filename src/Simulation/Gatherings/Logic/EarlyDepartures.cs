/*
 * Removes participants who are dead, or who are away from the hosting house's home system while
 * their own house head isn't a participant. It iterates from the end, which keeps unvisited
 * indices valid if RemoveCharacter shrinks the list.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings.Logic
{
  internal class EarlyDepartures
  {
    private readonly Game Game;

    public EarlyDepartures(Game game)
    {
      this.Game = game;
    }

    public void Check(Gathering gathering)
    {
      for (int index = gathering.ParticipantList.Count - 1; index >= 0; --index)
      {
        Character participant = gathering.ParticipantList[index];
        if (!participant.IsAlive() || participant.Location != gathering.HostingHouse.HomeSystem && !gathering.ParticipantList.Contains(participant.GetCurrentHead()))
          gathering.RemoveCharacter(participant);
      }
    }
  }
}
