/*
 * Decides for each character whether its AI runs on the current tick and which shared action tree
 * it uses. Each character is sorted into a class by its position (head, ruler, leader, ruling
 * house) and into a visibility tier by what is visible. Both are recomputed at most once per world
 * time. A static table maps each class and tier to a period in ticks, and IsActingThisTurn uses
 * the character ID to pick which tick within that period it acts on. OnAttach must run before the
 * properties are read, because it sets the visibility domain and resets the cache time.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using log4net;

namespace Telmetra.StarDynasties.Engine.AI
{
    [DetachOnDisable( true )]
    [AttachOnEnable( typeof( Character ), false )]
    internal class CharacterAI : CharacterComponent
    {
        #region Static

        private static readonly ILog Log = LogManager.GetLogger( typeof( CharacterAI ) );

        /// <summary>
        /// Indexed as [class][tier], and each value is an activation period in ticks. Rows and
        /// columns are filled in Enum.GetValues order, so the int cast of each enum value must
        /// equal its position, which holds only while the values run 0, 1, 2 and so on.
        /// </summary>
        private static readonly List<List<int>> AIFrequencyMap;

        static CharacterAI()
        {
            AIFrequencyMap = new List<List<int>>();

            // Every pair starts at 0. Any class and tier pair left at 0 would make the modulo in
            // IsActingThisTurn divide by zero, so each pair that can occur must be given a value
            // below.
            foreach ( CharacterClass cclass in Enum.GetValues( typeof( CharacterClass ) ) )
            {
                AIFrequencyMap.Add( new List<int>() );

                foreach ( VisibilityTier vtier in Enum.GetValues( typeof( VisibilityTier ) ) )
                {
                    // Add 0 frequency for now, we will build the table from this initial state (according to gameplay design)
                    AIFrequencyMap[ (int) cclass ].Add( 0 );
                }
            }

            // Build Leader Table
            AIFrequencyMap[ (int) CharacterClass.Leader ][ (int) VisibilityTier.Personal ]   = 1;
            AIFrequencyMap[ (int) CharacterClass.Leader ][ (int) VisibilityTier.House ]      = 1;
            AIFrequencyMap[ (int) CharacterClass.Leader ][ (int) VisibilityTier.HomeSystem ] = 1;
            AIFrequencyMap[ (int) CharacterClass.Leader ][ (int) VisibilityTier.Faction ]    = 1;
            AIFrequencyMap[ (int) CharacterClass.Leader ][ (int) VisibilityTier.None ]       = 2;

            // Build Ruler Table
            AIFrequencyMap[ (int) CharacterClass.Ruler ][ (int) VisibilityTier.Personal ]   = 1;
            AIFrequencyMap[ (int) CharacterClass.Ruler ][ (int) VisibilityTier.House ]      = 1;
            AIFrequencyMap[ (int) CharacterClass.Ruler ][ (int) VisibilityTier.HomeSystem ] = 1;
            AIFrequencyMap[ (int) CharacterClass.Ruler ][ (int) VisibilityTier.Faction ]    = 2;
            AIFrequencyMap[ (int) CharacterClass.Ruler ][ (int) VisibilityTier.None ]       = 4;

            // Build RulingMember Table
            AIFrequencyMap[ (int) CharacterClass.RulingMember ][ (int) VisibilityTier.Personal ]   = 1;
            AIFrequencyMap[ (int) CharacterClass.RulingMember ][ (int) VisibilityTier.House ]      = 1;
            AIFrequencyMap[ (int) CharacterClass.RulingMember ][ (int) VisibilityTier.HomeSystem ] = 2;
            AIFrequencyMap[ (int) CharacterClass.RulingMember ][ (int) VisibilityTier.Faction ]    = 4;
            AIFrequencyMap[ (int) CharacterClass.RulingMember ][ (int) VisibilityTier.None ]       = 8;

            // Build Noble Table
            AIFrequencyMap[ (int) CharacterClass.Noble ][ (int) VisibilityTier.Personal ]   = 1;
            AIFrequencyMap[ (int) CharacterClass.Noble ][ (int) VisibilityTier.House ]      = 2;
            AIFrequencyMap[ (int) CharacterClass.Noble ][ (int) VisibilityTier.HomeSystem ] = 4;
            AIFrequencyMap[ (int) CharacterClass.Noble ][ (int) VisibilityTier.Faction ]    = 8;
            AIFrequencyMap[ (int) CharacterClass.Noble ][ (int) VisibilityTier.None ]       = 16;

            // Build Member Table
            AIFrequencyMap[ (int) CharacterClass.Member ][ (int) VisibilityTier.Personal ]   = 2;
            AIFrequencyMap[ (int) CharacterClass.Member ][ (int) VisibilityTier.House ]      = 4;
            AIFrequencyMap[ (int) CharacterClass.Member ][ (int) VisibilityTier.HomeSystem ] = 8;
            AIFrequencyMap[ (int) CharacterClass.Member ][ (int) VisibilityTier.Faction ]    = 16;
            AIFrequencyMap[ (int) CharacterClass.Member ][ (int) VisibilityTier.None ]       = 32;
        }

        #endregion Static

        /// <summary>
        /// Set in OnAttach and used only by CalcVisibilityTier.
        /// </summary>
        private VisibilityDom Visibility;

        /// <summary>
        /// Reading this property may trigger a recompute of both the cached class and the cached
        /// tier for the current world time.
        /// </summary>
        public CharacterClass CharacterClass
        {
            get
            {
                EnsureCacheUpdated();
                return CachedCharacterClass;
            }
        }

        public VisibilityTier VisibilityTier
        {
            get
            {
                EnsureCacheUpdated();
                return CachedVisibilityTier;
            }
        }

        #region CharacterComponent Lifecycle

        public override void OnAttach()
        {
            Visibility = Game.Domains.Get<VisibilityDom>();

            // A minimum time makes the first EnsureCacheUpdated after attaching see the current
            // time as later, so it computes fresh values.
            CacheTime = WorldTime.MinValue;
        }

        #endregion CharacterComponent Lifecycle

        /// <summary>
        /// Both the ID and the tick are reduced modulo the same period. For a period of 4 and ID
        /// 10, the character acts on ticks where tick % 4 == 2, such as 6 and 10. Different IDs
        /// spread characters across ticks, and a period of 1 always returns true.
        /// </summary>
        public bool IsActingThisTurn()
        {
            // This is a magic number that determines which ai this character's ai to activate.
            // It could probably be made cleverer to incorporate the class and tier of AI funcitons,
            // for instance to activate members of the ruling house every other turn.
            // For now it is uniformly determined by class and tier.
            int classAndTierNumber = AIFrequencyMap[ (int) CharacterClass ][ (int) VisibilityTier ];

            return Character.ID % classAndTierNumber == Game.Galaxy.CurrentTime.Tick % classAndTierNumber;
        }

        /// <summary>
        /// Returns one of the game-wide trees held by Game.AI, shared by every character of that
        /// class. A class outside the five listed yields null.
        /// </summary>
        public IActionTreeNode GetAI()
        {
            switch ( CharacterClass )
            {
                case CharacterClass.Leader:
                    return Game.AI.LeaderAI;
                case CharacterClass.Ruler:
                    return Game.AI.RulerAI;
                case CharacterClass.RulingMember:
                    return Game.AI.RulingMemberAI;
                case CharacterClass.Noble:
                    return Game.AI.NobleAI;
                case CharacterClass.Member:
                    return Game.AI.MemberAI;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns null both when the character is not scheduled this tick and when no tree exists
        /// for its class. Callers treat either case as not acting.
        /// </summary>
        public IActionTreeNode GetAIIfActingThisTurn()
        {
            return IsActingThisTurn() ? GetAI() : null;
        }

        #region CachedCalculation

        /// <summary>
        /// Checks are nested from most to least senior. A head who rules and leads is a Leader, a
        /// head who rules is a Ruler, any other head is a Noble, a non-head in a ruling house is a
        /// RulingMember, and everyone else is a Member.
        /// </summary>
        private CharacterClass CalcCharacterClass()
        {
            if ( Character.IsHead() )
            {
                if ( Character.IsRuler() )
                {
                    if ( Character.IsLeader() )
                    {
                        return CharacterClass.Leader;
                    }
                    return CharacterClass.Ruler;
                }
                return CharacterClass.Noble;
            }
            if ( Character.House.IsRuling() )
            {
                return CharacterClass.RulingMember;
            }
            return CharacterClass.Member;
        }

        /// <summary>
        /// Returns the first tier that matches, from most to least specific: the character, then
        /// its house, the house's home system, and that system's faction. A null house, system or
        /// faction ends the chain and falls through to None.
        /// </summary>
        private VisibilityTier CalcVisibilityTier()
        {
            // Is this character visible?
            if ( Character.IsVisible() )
            {
                return VisibilityTier.Personal;
            }

            // Is their house visible? Is their home system visible?
            if ( Character.House != null )
            {
                House house = Character.House;
                if ( Visibility.IsVisible( house ) )
                {
                    return VisibilityTier.House;
                }
                if ( house.HomeSystem != null )
                {
                    StarSystem homeSystem = house.HomeSystem;
                    if ( Visibility.IsVisible( homeSystem ) )
                    {
                        return VisibilityTier.HomeSystem;
                    }

                    // Or is their faction visible?
                    if ( homeSystem.Faction != null )
                    {
                        Faction faction = homeSystem.Faction;
                        if ( Visibility.IsVisible( faction ) )
                        {
                            return VisibilityTier.Faction;
                        }
                    }
                }
            }

            return VisibilityTier.None;
        }

        /// <summary>
        /// The cache time, class and tier form one cache. They are always refreshed together so
        /// that both properties describe the same moment.
        /// </summary>
        private WorldTime CacheTime;
        private CharacterClass CachedCharacterClass;
        private VisibilityTier CachedVisibilityTier;

        /// <summary>
        /// Recomputes only when the current time is strictly later than the cached one. An equal or
        /// earlier time keeps the stored class and tier.
        /// </summary>
        private void EnsureCacheUpdated()
        {
            if ( Game.Galaxy.CurrentTime.IsLaterThan( CacheTime ) )
            {
                CacheTime = Game.Galaxy.CurrentTime;
                CachedCharacterClass = CalcCharacterClass();
                CachedVisibilityTier = CalcVisibilityTier();
            }
        }

        #endregion CachedCalculation
    }

    internal static class VisibilityTierExtensions
    {
        /// <summary>
        /// Maps each known tier to a fixed name and returns "Error" for any value outside the
        /// listed cases, so it never throws.
        /// </summary>
        public static string ToSafeString( this VisibilityTier vt )
        {
            switch ( vt )
            {
                case VisibilityTier.Personal:
                    return "Personal";
                case VisibilityTier.House:
                    return "House";
                case VisibilityTier.HomeSystem:
                    return "HomeSystem";
                case VisibilityTier.Faction:
                    return "Faction";
                case VisibilityTier.None:
                    return "None";
                default:
                    return "Error";
            }
        }
    }

    internal static class CharacterClassExtensions
    {
        /// <summary>
        /// Same scheme as the tier helper: one fixed name per listed class, and "Error" for
        /// anything else.
        /// </summary>
        public static string ToSafeString( this CharacterClass cc )
        {
            switch ( cc )
            {
                case CharacterClass.Leader:
                    return "Leader";
                case CharacterClass.Ruler:
                    return "Ruler";
                case CharacterClass.Noble:
                    return "Noble";
                case CharacterClass.RulingMember:
                    return "RulingMember";
                case CharacterClass.Member:
                    return "Member";
                default:
                    return "Error";
            }
        }
    }
}
