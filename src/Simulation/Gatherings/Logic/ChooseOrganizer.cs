/*
 * Picks the character who organizes a gathering for a hosting house, trying candidates in order.
 * First comes the council member holding the administration role, then the council member with the
 * highest administration skill. Next is the head's spouse if not under arrest, then the most
 * administration-skilled adult living member other than the head who isn't under arrest, and
 * finally the head.
 */
using Telmetra.StarDynasties.Engine.Roles;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Simulation.Roles;

namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings.Logic
{
  internal class ChooseOrganizer
  {
    private readonly Game Game;
    private readonly RolesDom RolesDom;
    private readonly PersonalDom PersonalDom;

    public ChooseOrganizer(Game game)
    {
      this.Game = game;
      this.RolesDom = this.Game.Domains.Get<RolesDom>();
      this.PersonalDom = this.Game.Domains.Get<PersonalDom>();
    }

    public Character Choose(House hostingHouse)
    {
      Character currentHead = hostingHouse.GetCurrentHead();
      Character councilMember = this.RolesDom.GetCouncilMember(hostingHouse, HouseRole.Administration);
      if (councilMember != null)
        return councilMember;
      Character bestMember = null;
      // Starting at float.MinValue lets the first candidate win. The house loop reuses it still at
      // that value, because that loop only runs when no council member was found.
      float bestSkillLevel = float.MinValue;
      Character bestCouncilMember = null;
      foreach (Character member in this.RolesDom.GetCouncilMembers(hostingHouse))
      {
        float skillLevel = member.Get<CharacterRoles>().GetSkillLevel(HouseRole.Administration);
        if ((double) skillLevel > (double) bestSkillLevel)
        {
          bestCouncilMember = member;
          bestSkillLevel = skillLevel;
        }
      }
      if (bestCouncilMember != null)
        return bestCouncilMember;
      Character spouse = this.PersonalDom.GetSpouse(currentHead);
      if (spouse != null && !spouse.IsUnderArrest())
        return spouse;
      foreach (Character livingMember in hostingHouse.LivingMemberList)
      {
        if (livingMember.IsAdult() && livingMember != currentHead && !livingMember.IsUnderArrest())
        {
          float skillLevel = livingMember.Get<CharacterRoles>().GetSkillLevel(HouseRole.Administration);
          if ((double) skillLevel > (double) bestSkillLevel)
          {
            bestMember = livingMember;
            bestSkillLevel = skillLevel;
          }
        }
      }
      if (bestMember != null)
        return bestMember;
      return currentHead;
    }
  }
}
