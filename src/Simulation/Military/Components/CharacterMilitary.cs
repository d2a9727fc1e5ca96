/*
 * Gives a character a fleet strength bonus and a recovery fraction, both based on the character's
 * Military house-role skill. It also keeps a list of zero-command flag effects, and any tracked
 * effect cancels the strength bonus. OnStart caches the character's role component and makes sure
 * the effect list exists, so it must run before the bonus methods or the track and remove methods
 * are called. The effect list is saved through a persistable property and rebuilt as a new list on
 * load.
 */
using Telmetra.StarDynasties.Engine.Roles;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Data;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Diplomacy;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Military.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Traits;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Components;

[AttachOnEnable(typeof(Character))]
class CharacterMilitary : CharacterComponent, IPersistable
{
  private CharacterRoles CharacterRoles;
  private List<ZeroCommandFlagEffect> ZeroCommandFlagEffectList;

  [PersistableProperty]
  private IEnumerable<ZeroCommandFlagEffect> ZeroCommandFlagEffectList_Persistence
  {
    get => ZeroCommandFlagEffectList;
    // Copies the loaded sequence into a new list, so later Add and Remove calls work on a list
    // this component owns.
    set => ZeroCommandFlagEffectList = new List<ZeroCommandFlagEffect>(value);
  }

  #region Runtime

  public override void OnStart()
  {
    base.OnStart();

    CharacterRoles = Character.Get<CharacterRoles>();

    // Keeps any list already set through the persistence setter and creates an empty one only when
    // none was set.
    if (ZeroCommandFlagEffectList == null)
      ZeroCommandFlagEffectList = new List<ZeroCommandFlagEffect>();
  }

  public float GetStrengthBonusFromCommand()
  {
    if (ZeroCommandFlagEffectList.Count > 0) // Can't get bonus if you have a 0 command flag
      return 0;

    float skillLevel = CharacterRoles.GetSkillLevel(HouseRole.Military);

    // Bonus to current ruler
    if (Character.IsCurrent())
      skillLevel *= 1.25f;

    // No clamp is applied. Skill 100 gives 100 * 1.25 / 200 = 0.625 for the current character and
    // 100 / 200 = 0.5 for anyone else.
    return skillLevel / 200;
  }

  public float GetRecoveryFractionFromCommand()
  {
    float skillLevel = CharacterRoles.GetSkillLevel(HouseRole.Military);

    // The result is clamped to 0..1: skill 150 gives 0.5, skill 300 or more gives 1, and a
    // negative skill gives 0. Zero-command effects do not block this value.
    return Math.Max(0, Math.Min(1, skillLevel / 300));
  }

  public void TrackZeroCommandFlagEffect(ZeroCommandFlagEffect effect)
  {
    // Duplicates are ignored, so an effect counts once in the blocking check however often it is
    // tracked.
    if (!ZeroCommandFlagEffectList.Contains(effect))
      ZeroCommandFlagEffectList.Add(effect);
  }

  public void RemoveZeroCommandFlagEffect(ZeroCommandFlagEffect effect)
  {
    ZeroCommandFlagEffectList.Remove(effect);
  }
  #endregion

}
