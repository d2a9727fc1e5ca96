/*
 * Stores one opinion that a responsible character holds because of a source. It records the start
 * tick and a per-character table of initial intensities that IOpinionDataAccess callers read and
 * write. The game reference is not persisted, so Initialize must supply it again after loading.
 * Trim removes entries for characters who are no longer alive.
 */
#region Using Directives

using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Relationships;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

#endregion

namespace Telmetra.StarDynasties.Engine.OpinionSys
{
  class Opinion :
    IOpinionDataAccess,
    IInitializable,
    IPersistable,
    Evaluator.IEventUpdateReference
  {
    #region Construction

    public Opinion(Game game, Character responsibleCharacter, EventUpdate relatedUpdate, IOpinionSource source)
    {
      Game = game;
      ResponsibleCharacter = responsibleCharacter;
      RelatedUpdate = relatedUpdate;
      Source = source;

      StartTick = Game.Galaxy.CurrentTime.Tick;

      // The table is pre-sized to twice the responsible character's reverse relationship count.
      // For example, 5 reverse relationships gives an initial capacity of 10.
      InitialIntensityDictionary = new PersistableDictionary<Character, float>(responsibleCharacter.ReverseRelationshipList.Count * 2);

      // The constructor goes through the same Initialize path that loaded instances use to get
      // their Game.
      Initialize(Game);
    }

    #endregion

    #region Serialized State

    [PersistableProperty]
    public IOpinionSource Source { get; private set; }


    [PersistableProperty]
    public EventUpdate RelatedUpdate { get; private set; }

    [PersistableField]
    PersistableDictionary<Character, float> InitialIntensityDictionary;

    [PersistableProperty]
    public Character ResponsibleCharacter { get; private set; }

    [PersistableProperty]
    public int StartTick { get; private set; }

    #endregion

    #region Non-Serialized State

    Game Game;

    #endregion

    #region Miscellaneous Methods

    public override string ToString()
    {
      return Source.GetDescription(true).ToString();
    }

    /// <summary>
    /// Game is outside the serialized state, so this is the only way a deserialized opinion gets it
    /// back.
    /// </summary>
    public void Initialize(Game game)
    {
      Game = game;
    }

    public void Trim()
    {
      // Dead keys are collected first so the dictionary is not modified while it is being
      // enumerated. The list is only allocated if at least one character has died.
      List<Character> deadList = null;
      foreach (var kvp in InitialIntensityDictionary)
      {
        if (!kvp.Key.IsAlive())
        {
          if (deadList == null) deadList = new List<Character>();
          deadList.Add(kvp.Key);
        }
      }

      if (deadList != null)
      {
        foreach (var character in deadList)
        {
          InitialIntensityDictionary.Remove(character);
        }
      }
    }

    public LazyText GetSummary(bool forceVisibility)
    {
      return Source.GetDescription(forceVisibility);
    }

    #endregion

    #region IOpinionDataAccess

    void IOpinionDataAccess.SetInitialIntensity(Character character, float initialIntensity)
    {
      InitialIntensityDictionary[character] = initialIntensity;
    }

    float? IOpinionDataAccess.GetInitialIntensity(Character character)
    {
      // Returns null rather than 0 for a character with no recorded entry, so callers can tell an
      // unset value from a stored zero.
      float val; return InitialIntensityDictionary.TryGetValue(character, out val) ? val : default(float?);
    }

    #endregion

    #region IEvent Update Reference

    bool Evaluator.IEventUpdateReference.IsAlive()
    {
      // The reference always reports itself alive. The opinion leaves RelatedUpdate only when
      // CharacterOpinion.Trim calls RemoveReference.
      return true;
    }

    #endregion
  }
}
