/*
 * Runs when an event update is shown. It picks the related characters that share the highest
 * MinimumImportance above PlayerOnly, and makes the player character aware of each of them not
 * already visible. Each addition is logged at debug level. Nothing happens without a player
 * character or a related character list.
 */
using log4net;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory.Collections;


namespace Telmetra.StarDynasties.Engine.Simulation.Visibility
{
    // class to make sure that the player character is aware of the most
    // related characters of a newly shown event, if those characters
    // are not visible yet
    class UpdateVisibilityPropagator
    {
        static ILog Log = LogManager.GetLogger(typeof(UpdateVisibilityPropagator));
        /// <summary>
        /// Always true, so logging depends only on whether the logger has debug enabled.
        /// </summary>
        static readonly bool IsDebugLogging = true;

        private readonly Game Game;
        private readonly VisibilityDom VisibilityDom;

        public UpdateVisibilityPropagator(Game game)
        {
            Game = game;
            VisibilityDom = Game.Domains.Get<VisibilityDom>();
        }

        public void OnUpdateShown(EventUpdate update)
        {
            if (Game.PlayerCharacter == null)
                return;

            // The pooled list starts with capacity 4 and returns to the pool at the end of the
            // using block.
            using (var perceiveForCharacterList = PooledList<Character>.Get(4))
            {
                //
                // find most related person
                //
                var relatedCharacterByMinImportanceList = update.RelatedCharacterByMinImportanceList;
                if (relatedCharacterByMinImportanceList != null)
                {
                    // Starting at PlayerOnly means entries at or below PlayerOnly are never
                    // selected.
                    var maximumMinImportance = MinimumImportance.PlayerOnly;
                    for (int characterByMinImportanceIndex = 0; characterByMinImportanceIndex < relatedCharacterByMinImportanceList.Count; characterByMinImportanceIndex++)
                    {
                        // A strictly higher importance clears the list and keeps only this
                        // character. Example: with importances B at X, C at Y and D at Y, where Y
                        // is above X and X above PlayerOnly, B is added, then replaced by C, then
                        // D is appended, leaving C and D.
                        if (relatedCharacterByMinImportanceList[characterByMinImportanceIndex].MinimumImportance > maximumMinImportance)
                        {
                            perceiveForCharacterList.Clear();
                            perceiveForCharacterList.Add(relatedCharacterByMinImportanceList[characterByMinImportanceIndex].Character);
                            maximumMinImportance = relatedCharacterByMinImportanceList[characterByMinImportanceIndex].MinimumImportance;
                        }
                        else if (relatedCharacterByMinImportanceList[characterByMinImportanceIndex].MinimumImportance == maximumMinImportance && maximumMinImportance != MinimumImportance.PlayerOnly)
                        {
                            perceiveForCharacterList.Add(relatedCharacterByMinImportanceList[characterByMinImportanceIndex].Character);
                        }
                    }

                    for (int perceiveForCharacterIndex = 0; perceiveForCharacterIndex < perceiveForCharacterList.Count; perceiveForCharacterIndex++)
                    {
                        // Characters already visible are skipped.
                        if (!perceiveForCharacterList[perceiveForCharacterIndex].IsVisible())
                        {
                            VisibilityDom.EnsureAwarenessOf(Game.PlayerCharacter, perceiveForCharacterList[perceiveForCharacterIndex]);

                            if(IsDebugLogging && Log.IsDebugEnabled)
                            {
                                 Log.Debug("Added visibility of " + perceiveForCharacterList[perceiveForCharacterIndex]);
                            }
                        }
                    }
                }
            }
        }
    }
}
