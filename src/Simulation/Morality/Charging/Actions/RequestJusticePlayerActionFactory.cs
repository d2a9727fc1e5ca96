/*
 * Offers the player request-justice actions against known characters who have crimes the player
 * can punish. The parameterless overload yields one action for each such known character. The
 * per-character overload always yields an action against that character first. Then, only if that
 * character is a current head, it adds actions against punishable known characters whose house to
 * charge is that character's house. Both overloads are lazy iterators, so the pooled buffer exists
 * only while enumeration runs.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Memory.Collections;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.Actions
{
	internal class RequestJusticePlayerActionFactory : PlayerActionFactory
    {
        private ChargingDom ChargingDom;
        private MoralityDom MoralityDom;

        public RequestJusticePlayerActionFactory( Game game ) : base( game )
        {
            this.ChargingDom = this.Game.Domains.Get<ChargingDom>();
            this.MoralityDom = this.Game.Domains.Get<MoralityDom>();
        }

        public override IEnumerable<ICharacterAction> GetActions()
        {
            // One buffer serves every known character and is cleared before each append, so crimes
            // from the previous character are never counted again.
            using ( var crimes = PooledList<SocialDebt>.Get( 32 ) )
            {
                for ( int i = 0; i < this.Game.PlayerCharacter.KnownCharacterList.Count; i++ )
                {
                    crimes.Clear();
                    this.MoralityDom.AppendCrimesThatCanBePunished( this.Game.PlayerCharacter.KnownCharacterList[i], this.Game.PlayerCharacter,
                                                                    crimes );

                    if ( crimes.Count <= 0 )
                        continue;

                    yield return new RequestJusticeAction( Game, this.Game.PlayerCharacter, this.Game.PlayerCharacter.KnownCharacterList[i] );
                }
            }
        }

        public override IEnumerable<ICharacterAction> GetActions( Character character )
        {
            yield return new RequestJusticeAction( this.Game,
                                                   this.Game.PlayerCharacter,
                                                   character );

            // Characters who are not heads, or not current, get only the direct action above.
            if ( !character.IsHead() || !character.IsCurrent() )
                yield break;

            using ( var crimes = PooledList<SocialDebt>.Get( 32 ) )
            {
                for ( int i = 0; i < this.Game.PlayerCharacter.KnownCharacterList.Count; i++ )
                {
                    crimes.Clear();
                    this.MoralityDom.AppendCrimesThatCanBePunished( this.Game.PlayerCharacter.KnownCharacterList[i], this.Game.PlayerCharacter, crimes );

                    if ( crimes.Count <= 0 )
                        continue;

                    // Skips criminals for whom ChargingDom picks a house other than this
                    // character's, so only actions whose charge would fall on this character's
                    // house are listed.
                    if ( this.ChargingDom.GetHouseToCharge( this.Game.PlayerCharacter, this.Game.PlayerCharacter.KnownCharacterList[i] ) !=
                         character.House )
                        continue;

                    yield return new RequestJusticeAction( this.Game,
                                                           this.Game.PlayerCharacter,
                                                           this.Game.PlayerCharacter.KnownCharacterList[i] );
                }
            }
        }
    }
}
