/*
 * Keeps a character's list of opinions and feeds them into relationship approval. Domain lookups
 * happen on attach, and the approval-from-emotion component and visibility subscription on start,
 * so OnStart must run before HandleEvent can be used. AddOpinion adds a reference on the opinion's
 * RelatedUpdate, and Trim releases it when it drops an opinion whose strongest intensity is no
 * longer visible to the player. When a character becomes visible, each opinion that character
 * holds adds approval to the relationship passed in the event. Each tick, PostTickEvent snapshots
 * the values of this character's relationships.
 */
#region Using Directives

using System.Collections.Generic;
using System.Linq;
using log4net;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.Emotion;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

#endregion

namespace Telmetra.StarDynasties.Engine.OpinionSys
{
  [AttachOnCreate(typeof(Character), false)]
  class CharacterOpinion :
    CharacterComponent,
    IPersistable,
    IPostTickEventHandler,
    ISimulationTriggerHandler,
    ITrimmable,
    IDebugGetDataWithTargetFactory,
    IIntegrityChecker,
    IEntityEventSubscriber<CharacterVisibilityEventArgs>
  {
    static ILog Log = LogManager.GetLogger(typeof(CharacterOpinion));
    /// <summary>
    /// Because this is a static readonly false, the trace line in HandleEvent never builds its
    /// message string unless the value is changed here.
    /// </summary>
    static readonly bool IsTraceLoggingEnabled = false;

    #region Serialized State

    /// <summary>
    /// Saving enumerates the live list, and loading wraps the restored sequence in a new pooled
    /// list that replaces the current one.
    /// </summary>
    [PersistableProperty]
    IEnumerable<Opinion> OpinionPersistence
    {
      get { return _OpinionList; }
      set { _OpinionList = new PooledEnumeratorList<Opinion>(value); }
    }

    #endregion

    #region Non-Serialized State

    PooledEnumeratorList<Opinion> _OpinionList = new PooledEnumeratorList<Opinion>();

    OpinionDom OpinionDom;
    RelationshipsDom RelationshipsDom;

    CharacterApprovalFromEmotion ApprovalFromEmotion;

    #endregion

    #region Properties



    public IList<Opinion> OpinionList
    {
      // Callers get a read-only view, so additions go through AddOpinion, which keeps
      // RelatedUpdate's reference count in step with list membership.
      get { return _OpinionList.AsReadOnly(); }
    }

    #endregion

    #region Serialization and Setup

    public override void OnAttach()
    {
      OpinionDom = Game.Domains.Get<OpinionDom>();
      RelationshipsDom = Game.Domains.Get<RelationshipsDom>();
    }

    public override void OnStart()
    {
      ApprovalFromEmotion = Character.Get<CharacterApprovalFromEmotion>();
      // HandleEvent uses ApprovalFromEmotion, so that component is fetched before the subscription
      // can deliver any event.
      Character.Get<CharacterVisibilityEvent>().Subscribe(this);
    }

    #endregion

    #region Event Actions

    public void PostTickEvent()
    {
      var list = Character.RelationshipList; // microopt
      for (int i = 0; i < list.Count; i++)
      {
        list[i].UpdateLastTickValues();
      }
    }

    public void Trim()
    {
      for (int i = 0; i < _OpinionList.Count; i++)
      {
        Opinion opinion = _OpinionList[i];
        opinion.Trim();
        // An opinion is dropped once even its maximum current intensity fails the
        // player-visibility test, and its RelatedUpdate reference is released to balance
        // AddOpinion.
        if (!EmotionDom.IsVisibleToPlayer(1, OpinionDom.CalculateMaxCurrentIntensity(opinion)))
        {
          opinion.RelatedUpdate.RemoveReference(opinion);
          _OpinionList.RemoveAt(i);
          // RemoveAt shifts the next opinion into slot i, so the index steps back to avoid
          // skipping it.
          i--;
        }
      }

      // The component detaches itself only when it is disabled and holds no opinions. Otherwise it
      // stays attached, even if empty.
      if (!IsEnabled && _OpinionList.Count == 0)
      {
        Detach();
      }
    }

    public void HandleEvent(Entity entity, CharacterVisibilityEventArgs eventArgs)
    {
      CharacterOpinion other = eventArgs.TargetCharacter.Get<CharacterOpinion>();
      if (other != null)
      {
        foreach (var opinion in other._OpinionList)
        {
          if (IsTraceLoggingEnabled) Log.Debug("Adding approval for {" + opinion + "} on newly visible " + opinion.ResponsibleCharacter);
          // The intensity is computed as seen by this character, for an opinion held by the newly
          // visible character, and is added once per opinion.
          eventArgs.Relationship.AddApproval(OpinionDom.CalculateCurrentIntensity(opinion, Character));
        }
      }
      ApprovalFromEmotion.CharacterBecameVisible(eventArgs);
    }

    #endregion

    #region External Interface

    #region IGetDebugData

    IEnumerable<DebugGetData> IDebugGetDataWithTargetFactory.GetDebugGetDatas(Entity targetEntity)
    {
      var targetCharacter = targetEntity as Character;
      if (targetCharacter != null)
      {
        // The dump runs inside the lambda, so the text is only produced when the debug entry is
        // read.
        yield return new DebugGetData("Opinions: Show of " + targetCharacter, DebugVisibility.Internal, () => LazyText.Get(OpinionDom.ViewManager.DumpOpinionListHierarchical(Character, targetCharacter)));
      }
    }

    #endregion

    #endregion

    #region IIntegrityChecker

    /// <summary>
    /// Every ordered pair is compared, so each bad pair is reported twice, as (i,j) and (j,i). Two
    /// entries that are the same object also fail the same-source test.
    /// </summary>
    void IIntegrityChecker.IntegrityCheck(IntegrityReport report)
    {
      for (int i = 0; i < _OpinionList.Count; i++)
      {
        Opinion current = _OpinionList[i];
        for (int j = 0; j < _OpinionList.Count; j++)
        {
          if (i != j && current == _OpinionList[j])
          {
            report.AddFailure(Character + " is tracking a duplicate opinion");
          }
          if (i != j && current.Source == _OpinionList[j].Source)
          {
            report.AddFailure(Character + " is tracking two opinions which have the same source");
          }
        }
      }
    }

    #endregion

    #region Miscellaneous Methods

    public void AddOpinion(Opinion opinion)
    {
      opinion.RelatedUpdate.AddReference(opinion);
      _OpinionList.Add(opinion);
    }

    public float GetGeneralOpinion()
    {
      // The result is the sum of every static opinion's general approval plus the current
      // intensity of each tracked opinion. With no tracked opinions, only the static sum remains.
      return RelationshipsDom.StaticOpinionList.Select(o => o.CalculateGeneralApproval(Character)).Sum() + _OpinionList.Sum(o => OpinionDom.CalculateCurrentIntensity(o));
    }



    #endregion

  }
}
