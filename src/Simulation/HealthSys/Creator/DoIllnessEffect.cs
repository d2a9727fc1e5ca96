/*
 * A story effect that makes every character resolved from its list link fall ill, naming an
 * optional blamed character. CharacterList is a reusable buffer: Do fills it from the link, passes
 * it to each character and then clears it. The description's verb follows whether the link is a
 * list.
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
  internal class DoIllnessEffect : StoryNodeEffect
  {
    #region Members
    private HealthDom HealthDom;

    private readonly List<Character> CharacterList;
    private readonly ListLink<Character> CharacterListLink;
    private readonly Link<Character> BlamedCharacterLink;
    #endregion Members


    #region Ctor
    public DoIllnessEffect()
     : base(null, null)
    {
     CharacterList = new List<Character>();

     AddFixedChild(CharacterListLink = new ListLink<Character>("Character List"));
     AddFixedChild(BlamedCharacterLink = new Link<Character>("Blamed Character", true));
    }
    #endregion Ctor

    #region Final Overrides
    protected override void OnRefsUpdated()
    {
     base.OnRefsUpdated();

     // The health domain is looked up again whenever refs change, and is null while there is no
     // Game.
     HealthDom = Game == null ? null : Game.Domains.Get<HealthDom>();
    }

    public override void Do(EventUpdate update, Decision decision)
    {
     Character blamedCharacter = BlamedCharacterLink.Get();

     CharacterListLink.Get(CharacterList);

     for (int index = 0;  index < CharacterList.Count; index++)
     {
      // Each character also receives the whole list, so every one of them is told who fell ill in
      // the same group.
      CharacterList[index].Get<CharacterHealth>().BecomeIll(blamedCharacter, CharacterList);
     }

     // Clearing the buffer keeps this effect from holding characters between runs.
     CharacterList.Clear();
    }

    public override string GetDescriptionScript()
    {
     if (CharacterListLink.HasValue)
      return CharacterListLink.GetDescriptionScript() + (CharacterListLink.IsList ? " become ill" : " becomes ill");

     return null;
    }
    #endregion Final Overrides
  }
}
