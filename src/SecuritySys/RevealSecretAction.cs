/*
 * A character action that reveals a secret the actor knows. SecurityDom decides whether the action
 * is valid. Doing the action hands the actor to the secret's Revealed method. The action's text
 * parameters add the perpetrator list, and its suggestions list the non-player perpetrators.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Actions;

namespace Telmetra.StarDynasties.Engine.SecuritySys
{
  class RevealSecretAction : CharacterActionOnSecret
  {
    public RevealSecretAction(Game game, Character actor, Secret secret) :
      base(game, actor, secret)
    {
      // This lock ties the action to the secret-assignments tutorial stage.
      this.TutorialLock = TutorialLock.SecretAssignments;
    }
    public override string Name
    {
      get { return "Security.RevealSecretAction"; }
    }

    public override Cost Cost { get { return Cost.AP_Trivial; } }
    public override string HelpTopic { get { return "secret"; } }
    public override string[] GetHierarchy()
    {
      return new string[2] { "Intrigue", "Secrets" };
    }
    public override VisibleValidity GetValidityExt(LazyText invalidReason)
    {
      // Validity and the reason for refusal both come from SecurityDom, which fills invalidReason.
      return Game.Domains.Get<SecurityDom>().CanRevealSecret(this.Actor, this.Secret, invalidReason);
    }


    public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
    {
      var suggestions = new List<SuggestedInfo>();
      // Player characters among the perpetrators are left out of the suggestions, so a secret
      // whose only perpetrators are players yields an empty list.
      foreach (var perp in Secret.PerpetratorList.Where(c => !c.IsPlayerCharacter()))
      {
        suggestions.Add(new SuggestedInfo(perp));
      }
      return suggestions;
    }
    public override void Do()
    {
      this.Secret.Revealed(this.Actor);
    }

    protected override Dictionary<string, object> GetTextParameterDictionary()
    {
      var dict = base.GetTextParameterDictionary();
      // This exposes the perpetrators under the same key the AI nodes use, so text templates can
      // name them.
      dict["Perpetrators"] = this.Secret.PerpetratorList;
      return dict;
    }
  }

}
