using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims
{
    internal abstract class Claim : IPersistable, IInitializable, ITextAppendable
    {
        /// <summary>
        /// If a claim is championed a second time within this number of years, it is not added
        /// to the ChampionedQueue again. This lets us synchronize the AIP's desire to champion
        /// claims against the player's desire to see a random claim to champion.
        /// </summary>
        public const int NumYearsBeforeSameChampion = 10;

        #region Simple reference properties

        public abstract Entity ClaimedEntity { get; }
        public abstract Entity ClaimingEntity { get; }

        public abstract int CrimeMitigationStrength { get; }

        /// <summary>
        /// The character who originally instituted this particular claim of the form
        /// "I claim x".
        /// </summary>
        public abstract Character ClaimantController { get; }
        /// <summary>
        /// The actual character in charge of the claim right now. In the future, we anticipate
        /// that people may be able to usurp claims.
        /// </summary>
        public abstract Character CurrentExerciser { get; }
        /// <summary>
        /// The current claim (or derivation of a claim) currently exercised by the CurrentExerciser.
        /// Since only claims can be championed, but championing a claim with a new champion requires
        /// creating a new claim, this keeps track of the parentage of claims.
        /// </summary>
        public abstract Claim CurrentExercisedClaim { get; }
        public abstract bool IsClaimedEntityVisible { get; }

        #endregion

        #region Persistent Properties

        [PersistableProperty]
        public ClaimStrength Strength { get; private set; }

        [PersistableProperty]
        public WorldTime Strength_LastModifiedTime { get; private set; }
        #endregion

        protected Game Game { get; private set; }
        protected CoreDom CoreDom { get; private set; }
        protected VisibilityDom VisibilityDom { get; private set; }

        /// <summary>
        /// Tracks the characters who've most recently championed this claim and
        /// when they did so. If the ChampionedQueue was not modified in the last
        /// years, it can be re-selected on the claims menu.
        /// </summary>
        private List<ChampionedAtTime> ChampionedList;

        //This class can be added to a save file.
        private class ChampionedAtTime : IPersistable
        {
            public ChampionedAtTime(Character champion, WorldTime atTime)
            {
                this.Champion = champion;
                this.AtTime = atTime;
            }

            [PersistableProperty]
            public Character Champion { get; private set; }
            [PersistableField]
            public WorldTime AtTime;
        }

        /// <summary>
        /// Only return the last N permissible championings for updating
        /// the file, so that we don't continually wind up with a bigger
        /// and bigger set of data.
        /// </summary>
        [PersistableProperty]
        private IEnumerable<ChampionedAtTime> ChampionedList_PersistenceWrapper
        {
            get
            {
                if(ChampionedList == null)
                    return null;

                return ChampionedList.Where(c => c.AtTime.IsLaterThan(new WorldTime(
                    Game.Galaxy.CurrentTime.Tick - TimeDom.YearsToTicks(NumYearsBeforeSameChampion))));
            }
            set
            {
                ChampionedList = new List<ChampionedAtTime>(value);
            }
        }

        public Claim(Game game, ClaimStrength strength)
        {
            // Initialize must run first because Game.Galaxy is read on the next lines.
            this.Initialize(game);
            this.Strength = strength;
            this.Strength_LastModifiedTime = Game.Galaxy.CurrentTime;
        }

        /// <summary>
        /// Game and the domains carry no persistence attribute, so they are set here rather than
        /// loaded from a save.
        /// </summary>
        public void Initialize(Game game)
        {
            Game = game;
            CoreDom = this.Game.Domains.Get<CoreDom>();
            VisibilityDom = this.Game.Domains.Get<VisibilityDom>();            
        }

        public override string ToString()
        {
            using (LazyText text = LazyText.Get())
            {
                AppendTo(text, TextContext.Default);
                return text.ToString();
            }
        }

        #region ITextAppendable

        public abstract void AppendTo(LazyText text, TextContext context);
        public abstract void AppendToSentenceEnding(LazyText text, TextContext context = default(TextContext));

        #endregion

        #region Both abstract & virtual

        public abstract void Remove();
        public abstract bool IsCompetingClaim(Claim claim);
        public abstract bool RelatesToControlOf(StarSystem starSystem);
        public abstract bool CanAchieveInWar(War war);
    
        #endregion

        #region Concrete virtual methods

        /// <summary>
        /// Makes the champion aware of both the claim's originator and its current exerciser.
        /// CheckChampionHasVisibility tests the same pair.
        /// </summary>
        public virtual void EnsureChampionHasVisibility(Character champion)
        {
            VisibilityDom.EnsureAwarenessOf(champion, ClaimantController);
            VisibilityDom.EnsureAwarenessOf(champion, CurrentExerciser);
        }

        public virtual bool CheckChampionHasVisibility(Character champion)
        {
            return champion.IsAwareOf(ClaimantController) && champion.IsAwareOf(CurrentExerciser);
        }
         
        public virtual void AppendTooltipTextBody(LazyText text, TextContext context)
        {
            // A null list and an empty list produce the same text.
            if(ChampionedList == null || ChampionedList.Count == 0)
            {
                text.Append("This claim has never been championed");
                return;
            }

            if(ChampionedList.Count == 1)
            {
                text.Append("This claim was championed by ", ChampionedList[0].Champion, " ");
                // Years are derived from the tick difference between now and the championing time.
                text.AppendNeutral(TimeDom.TicksToYears(Game.Galaxy.CurrentTime.Tick - ChampionedList[0].AtTime.Tick));
                text.Append(" years ago");
                return;
            }

            text.Append("This claim was championed by ");
            for(int i = 0; i < ChampionedList.Count; ++i)
            {
                text.Append(Environment.NewLine, "- ", ChampionedList[i].Champion, " ");
                text.AppendNeutral(TimeDom.TicksToYears(Game.Galaxy.CurrentTime.Tick - ChampionedList[i].AtTime.Tick));
                text.Append(" years ago");
            }
        }

        protected virtual void OnStrengthModified() { }

        #endregion

        #region Non-Virtual Methods
        public virtual void Strengthen()
        {
            // Steps up one level: Weak or Strong become Strong.
            ModifyStrength(ClaimStrength.Strong);
        }

        public virtual void Weaken()
        {
            // Steps down one level: Strong or Weak become Weak, which then leads to removal.
            ModifyStrength(ClaimStrength.Weak);
        }

        public LazyText GetTooltipText()
        {
            // The returned text is not disposed here. The caller owns it, unlike in ToString,
            // which disposes its own instance.
            LazyText text = LazyText.Get();
            AppendTo(text, TextContext.Default);
            text.Append(Environment.NewLine, Environment.NewLine);
            AppendTooltipTextBody(text, TextContext.Default);

            return text;
        }

        public bool WasRecentlyChampionedBy(Character character)
        {
            if(ChampionedList != null)
            {
                ChampionedAtTime championedAtTime = ChampionedList.FirstOrDefault(c => c.Champion == character);
                // The cutoff is the current tick minus ten years of ticks. Only a championing
                // strictly later than the cutoff counts as recent, so one exactly ten years old no
                // longer blocks.
                if(championedAtTime != null && championedAtTime.AtTime.IsLaterThan(new WorldTime(
                    Game.Galaxy.CurrentTime.Tick - TimeDom.YearsToTicks(NumYearsBeforeSameChampion))))
                {
                    return true;
                }
            }

            return false;
        }

        public WorldTime GetLastChampionedTimeByLeaderOf(Faction faction)
        {
            if(ChampionedList != null)
            {
                // Returns the first entry in list order whose champion led the faction at that
                // entry's time. This is not necessarily the most recent such entry.
                ChampionedAtTime championedAtTime = ChampionedList.FirstOrDefault(c => CoreDom.Traversal.GetCurrentLeaderAtTime(faction, c.AtTime) == c.Champion);
                if(championedAtTime != null)
                {
                    return championedAtTime.AtTime;
                }
            }

            // Null means no tracked championing was made by the faction's leader of the time.
            return null;
        }

        public void TrackChampionedBy(Character character)
        {
            // Created lazily, so the list stays null until the first championing.
            if(ChampionedList == null)
            {
                ChampionedList = new List<ChampionedAtTime>();
            }

            // Re-championing updates the existing entry's time instead of adding one. This keeps
            // at most one entry per character, which the FirstOrDefault lookups depend on.
            ChampionedAtTime championedAtTime = ChampionedList.FirstOrDefault(c => c.Champion == character);
            if(championedAtTime != null)
            {
                championedAtTime.AtTime = Game.Galaxy.CurrentTime;
            }
            else
            {
                ChampionedList.Add(new ChampionedAtTime(character, Game.Galaxy.CurrentTime));
            }
        }

        /// <summary>
        /// Strength and its timestamp are set before OnStrengthModified so an override sees the new
        /// values. The timestamp only moves on an actual change.
        /// </summary>
        private void ModifyStrength(ClaimStrength strength)
        {
            if(Strength != strength)
            {
                Strength = strength;
                Strength_LastModifiedTime = Game.Galaxy.CurrentTime;
                OnStrengthModified();
            }

            // This runs whether or not the strength changed, so any call that leaves the claim
            // Weak removes it. For example, Weaken on a Strong claim drops it to Weak and then
            // removes it.
            if(Strength == ClaimStrength.Weak)
            {
                Remove();
            }
        }
        #endregion
    }
}
