/*
 * Models one character's romantic attraction to another as a secret that can be discovered,
 * revealed and ended. Whether it can be discovered or revealed depends on the admirer still loving
 * the target. Severity and revealed visibility depend on house membership and importance. The
 * domain references are only set in Initialize, so the property getters and reactions need
 * Initialize to have run after construction. StartAttraction and EndAttraction record the updates
 * that bracket the attraction, and MarriedLoveInterest reveals and removes the secret within a
 * single update.
 */
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.RomanceSys;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys;
using Telmetra.StarDynasties.Engine.Text;
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.RomanceSys
{
  internal class RomanticAttraction : Secret, IPersistable
  {
    /// <summary>
    /// Static rules text, assembled once from the display names of the Easy and Never difficulty
    /// levels.
    /// </summary>
    private static readonly LazyText RulesText = LazyText.Get("" + SecurityDom.GetName(SecretDiscoveryDifficulty.Easy) + ": During attraction" + Environment.NewLine + SecurityDom.GetName(SecretDiscoveryDifficulty.Never) + ": When attraction has ended");
    private Telmetra.StarDynasties.Engine.RomanceSys.RomanceDom RomanceDom;
    private PersonalDom PersonalDom;
    private KinshipDom KinshipDom;
    private Telmetra.StarDynasties.Engine.SocialRank.SocialRankDom SocialRankDom;

    [PersistableProperty]
    public Character Admirer { get; private set; }

    [PersistableProperty]
    public Character TargetCharacter { get; private set; }

    public override float Severity
    {
      get
      {
        // The attraction counts as serious only in two cases: both characters are in the player's
        // house and at least one is important there, or both are important members of their
        // houses. For example, two unrelated important characters give 0.25, the same pair at
        // incest distance gives 0.75, and every other pair gives 0.
        if (this.Admirer.House == this.TargetCharacter.House && this.Admirer.House.IsPlayerHouse() && (this.SocialRankDom.IsImportantMemberOfHouse(this.Admirer) || this.SocialRankDom.IsImportantMemberOfHouse(this.TargetCharacter)) || this.SocialRankDom.IsImportantMemberOfHouse(this.Admirer) && this.SocialRankDom.IsImportantMemberOfHouse(this.TargetCharacter))
          return this.KinshipDom.IsIncestDistance(this.Admirer, this.TargetCharacter) ? 0.75f : 0.25f;
        return 0.0f;
      }
    }

    public override SecretDiscoveryDifficulty BaseDiscoveryDifficulty
    {
      get
      {
        // Once the admirer's love has ended or moved to someone else, the secret can no longer be
        // discovered; while the love lasts, discovery is VeryHard.
        if (this.Admirer.Get<Love>() == null || this.Admirer.Get<Love>().LovedCharacter != this.TargetCharacter)
          return SecretDiscoveryDifficulty.Never;
        return SecretDiscoveryDifficulty.VeryHard;
      }
    }

    public override bool IsRevealable
    {
      get
      {
        Love love = this.Admirer.Get<Love>();
        // Uses the same current-love test as the discovery difficulty.
        if (love != null)
          return love.LovedCharacter == this.TargetCharacter;
        return false;
      }
    }

    public override bool IsCoverUpAble
    {
      get
      {
        return false;
      }
    }

    protected override MinimumImportance RevealedVisibility
    {
      get
      {
        // Uses the same house and importance test as Severity: matching pairs are revealed at
        // Highest importance, and all others to the player only.
        if (this.Admirer.House == this.TargetCharacter.House && this.Admirer.House.IsPlayerHouse() && (this.SocialRankDom.IsImportantMemberOfHouse(this.Admirer) || this.SocialRankDom.IsImportantMemberOfHouse(this.TargetCharacter)) || this.SocialRankDom.IsImportantMemberOfHouse(this.Admirer) && this.SocialRankDom.IsImportantMemberOfHouse(this.TargetCharacter))
          return MinimumImportance.Highest;
        return MinimumImportance.PlayerOnly;
      }
    }

    public RomanticAttraction(Game game, Character character, Character targetCharacter)
      : base(game, "Romance.AttractionSecret")
    {
      this.Admirer = character;
      this.TargetCharacter = targetCharacter;
      this.TrackPerpetrator(this.Admirer);
    }

    public override void Initialize(Game game)
    {
      // The base class initializes first, and then the domains used by the getters and reactions
      // are cached here.
      base.Initialize(game);
      this.RomanceDom = this.Game.Domains.Get<Telmetra.StarDynasties.Engine.RomanceSys.RomanceDom>();
      this.PersonalDom = this.Game.Domains.Get<PersonalDom>();
      this.KinshipDom = this.Game.Domains.Get<KinshipDom>();
      this.SocialRankDom = this.Game.Domains.Get<Telmetra.StarDynasties.Engine.SocialRank.SocialRankDom>();
    }

    public override LazyText GetBaseDifficultyRules()
    {
      return RomanticAttraction.RulesText;
    }

    protected override Dictionary<string, object> GetParameterDictionary()
    {
      return new Dictionary<string, object>() { { "Character", this.Admirer }, { "TargetCharacter", this.TargetCharacter } };
    }

    protected override void BecomeAwareExt(Character character, EventUpdate containingUpdate)
    {
      containingUpdate.AddRelatedCharacter(this.Admirer, "Admirer");
      // A non-player target is attached only at PlayerOnly importance; a player target is not
      // attached here.
      if (!this.TargetCharacter.IsPlayerCharacter())
        containingUpdate.AddRelatedCharacter(this.TargetCharacter, MinimumImportance.PlayerOnly, null);
      // The newly aware character is made aware of the target before any emotion about the target
      // is added.
      this.VisibilityDom.EnsureAwarenessOf(character, this.TargetCharacter);
      Love love = this.Admirer.Get<Love>();
      // Emotions follow only while the admirer still loves the target.
      if (love != null && love.LovedCharacter == this.TargetCharacter)
      {
        // When the target learns of it, the emotion has weight 4 if the love is mutual and weight
        // 1 if it is not mutual and not at incest distance. Unreturned attraction at incest
        // distance adds no emotion.
        if (character == this.TargetCharacter)
        {
          Love loveInterest = this.TargetCharacter.Get<Love>();
          if (loveInterest != null && loveInterest.LovedCharacter == this.Admirer)
            this.EmotionDom.AddEventEmotion(containingUpdate, "RomancySys.AdmirerEmotion", this.TargetCharacter, ResponsibleParty.Solely(this.Admirer, 1f), 4f);
          else if (!this.KinshipDom.IsIncestDistance(this.Admirer, this.TargetCharacter))
            this.EmotionDom.AddEventEmotion(containingUpdate, "RomancySys.AdmirerEmotion", this.TargetCharacter, ResponsibleParty.Solely(this.Admirer, 1f), 1f);
        }
        else
        {
          // Any other character is jealous if it is the admirer's spouse, a romantic partner of
          // the admirer, or in love with the admirer. Blame is then shared equally between admirer
          // and target.
          bool isJealous = character == this.Personal.GetSpouse(this.Admirer) || this.RomanceDom.AreRomanticPartners(this.Admirer, character);
          if (!isJealous)
          {
            Love characterLove = character.Get<Love>();
            isJealous = characterLove != null && characterLove.LovedCharacter == this.Admirer;
          }
          if (isJealous)
            this.EmotionDom.AddEventEmotion(containingUpdate, "Romance.JealousOfPartnerAttractionEmotion", character, ResponsibleParty.Equal(this.Admirer, this.TargetCharacter), 1f);
        }
      }
    }

    protected override void RevealedExt(Character revealingCharacter, EventUpdate containingUpdate)
    {
      // Hands the reactions to the romance domain, passing along every character already aware of
      // the secret.
      this.RomanceDom.ReactionsOnLoveInterestPublic(revealingCharacter, containingUpdate, this.Admirer, this.TargetCharacter, this.AwareCharacterList);
    }

    public override void AppendOutcomes(Character other, List<Telmetra.StarDynasties.Engine.Simulation.Morality.MoralActOutcome> list)
    {
      // As in ReactionsOnLoveInterestPublic, only a loving admirer at incest distance commits an act.
      Love love = this.Admirer.Get<Love>();
      if (other == this.Admirer && love != null && love.LovedCharacter == this.TargetCharacter && this.KinshipDom.IsIncestDistance(this.Admirer, this.TargetCharacter))
        list.AddRange(this.Game.Domains.Get<Telmetra.StarDynasties.Engine.Simulation.Morality.MoralityDom>().GetOutcomes(this.RomanceDom.IncestAttractionShaltNot.GetMoralActs(this.Admirer, this.TargetCharacter)));
    }

    public void StartAttraction(EventUpdate update)
    {
      this.TrackRevealableUpdate(update);
    }

    public void EndAttraction(EventUpdate update)
    {
      // The secret takes its past name before the ending update is tracked, and only afterwards is
      // marked inactive.
      this.SecretName = "Romance.AttractionSecret.Past";
      this.TrackRevealableUpdate(update);
      this.MarkInactive();
    }

    public void MarriedLoveInterest()
    {
      // The reveal happens inside its own update: the secret is revealed with no revealing
      // character, then removed, and only then is the update closed.
      EventUpdate eventUpdate = this.Game.Events.OpenUpdate("Romance.RomanticAttractionRevealedByMarriageUpdate", StoryAbstraction.TightDependent, ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
      eventUpdate.SetLocation(this.Admirer.Location, null);
      eventUpdate.AddRelatedCharacter(this.Admirer, "Admirer");
      eventUpdate.AddRelatedCharacter(this.TargetCharacter, "TargetCharacter");
      this.RevealedExt((Character) null, eventUpdate);
      this.RemoveThisSecret();
      this.Game.Events.CloseUpdate(eventUpdate);
    }
  }
}
