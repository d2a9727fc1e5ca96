/*
 * A story effect that ends illness for every character resolved from its link. One Remains Sickly
 * checkbox decides, for all of them, whether they stay sickly or recover with no ill effects.
 * CharacterList is a buffer that is filled in Do and cleared afterwards.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.HealthSys;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.HealthSys.Creator
{
  internal class DoIllnessEndsEffect : StoryNodeEffect
  {
    #region Members
    private readonly List<Character> CharacterList;
    private readonly ListLink<Character> CharacterListLink;

    private readonly StoryBoolNode RemainsSickly;
    #endregion Members


    #region Ctor
    public DoIllnessEndsEffect()
     : base(null, null)
    {
     CharacterList = new List<Character>();

     AddFixedChild(CharacterListLink = new ListLink<Character>("Character(s)"));
     // The saved identifier is "CharacterList", which differs from the display name
     // "Character(s)".
     CharacterListLink.Serialization.IdentifierName = "CharacterList";
     AddFixedChild(RemainsSickly = new StoryBoolNode("Remains Sickly", null));
    }
    #endregion Ctor


    #region Final Overrides
    public override void Do(EventUpdate update, Decision decision)
    {
     CharacterListLink.Get(CharacterList);

     for (int index = 0;  index < CharacterList.Count; index++)
     {
      CharacterHealth characterHealth = CharacterList[index].Get<CharacterHealth>();

      // Characters without a health component are skipped without a change.
      if (characterHealth != null)
      {
       if (RemainsSickly.IsChecked)
        characterHealth.IllnessEndsRemainsSickly();
       else
        characterHealth.IllnessEndsNoIllEffects();
      }
     }

     CharacterList.Clear();
    }

    public override string GetDescriptionScript()
    {
     // The verb agrees with the link: "are healed" for a list, "is healed" for a single character.
     if (CharacterListLink.HasValue)
      return CharacterListLink.GetDescriptionScript() + (CharacterListLink.IsList ? " are healed" : " is healed");

     return null;
    }
    #endregion Final Overrides
  }
}
