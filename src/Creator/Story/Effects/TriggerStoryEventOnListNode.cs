/*
 * Runs a named sub story event once for each element of a list of T. The fixed children give the
 * event name, the list source, the name of the target's matcher that receives each element, and a
 * flag for passing same-named variables automatically. Dynamic PassedVariable children pass
 * further values. The target storylet is looked up by name on first use and cached until
 * OnRefsUpdated clears the cache. The concrete subclasses at the end only bind T.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects
{
    internal abstract class TriggerStoryEventOnListNode< T > : StoryCollectionNode<PassedVariable>, ITriggerStoryEventOnListNode
        where T : class
    {
        /// <summary>
        /// The logger is keyed on the interface type, so every generic instantiation shares one
        /// logger.
        /// </summary>
        private static log4net.ILog Log = log4net.LogManager.GetLogger( typeof( ITriggerStoryEventOnListNode ) );

        private StoryStringNode SubStoryEventName;
        private StoryBoolNode AutomaticallyPopulate;
        private ListLink<T> ListLink;
        private StoryStringNode PassedScopeVariable;

        private StoryEventsDom StoryEventsDom;

        /// <summary>
        /// Kept apart from CachedStorylet so that a failed lookup, which leaves it null, is also
        /// cached and not retried until the refs change.
        /// </summary>
        private bool IsStoryletCached;
        private Storylet CachedStorylet;

        public TriggerStoryEventOnListNode()
            : base(null, null)
        {
            HelpInfo = "Triggers a sub story event multiple times, once for each element of the given list";
            // Dynamic children are serialized under the PassedVariable blueprint name.
            Serialization.FixedChildBlueprintName=typeof(PassedVariable).Name;

            AddFixedChild(SubStoryEventName = new StoryStringNode("Story Event", null));
            AddFixedChild(ListLink = new ListLink< T >(typeof(T).Name + " List"));
            AddFixedChild(PassedScopeVariable= new StoryStringNode(StringPropertySize.Tiny, false, null, "Target Context Element Passed Element of List", "The name of the passed matcher in the sub story event which will be populated with an element from the given list", null));
            AddFixedChild(AutomaticallyPopulate = new StoryBoolNode( "Pass Where Matches", "If set, automatically passes the contents of every context element that has the same name as a Passed Matcher in the target story event", true));
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();

            // Any refs change drops the cached storylet and fetches the events domain again, so a
            // renamed or reloaded event is found on the next Do.
            IsStoryletCached = false;
            StoryEventsDom =
                Game == null
                    ? null
                    : Game.Domains.Get<StoryEventsDom>();
        }
        
        /// <summary>
        /// Passes null update and decision, which Do does not read.
        /// </summary>
        void ITriggerStoryEventOnListNode.DoStoryEventOnList()
        {
            Do( null, null );
        }

        public void Do( EventUpdate update, Decision decision )
        {
            if ( Log.IsDebugEnabled )
                Log.Debug( "Calling sub event (" + SubStoryEventName.GetValue() + ")" );

            EnsureStoryEventCached();

            if ( CachedStorylet != null )
            {
                // If the target event has no variable by that name, or it is not an
                // IPassedMatcher, nothing is triggered and only a debug message is logged.
                var passedVariable = CachedStorylet.Context.GetVariableUntyped(PassedScopeVariable.GetValue()) as IPassedMatcher;

                if (passedVariable != null)
                {
                    // 1000 only sizes the pooled list, and the using block disposes it at the end.
                    using (var xList = PooledList< T >.Get( 1000 ))
                    {
                        ListLink.Get( xList );
                        for (int i = 0; i < xList.Count; i++)
                        {
                            if (Log.IsDebugEnabled)
                                Log.Debug("Passing element '" + xList[i] + "' to " + PassedScopeVariable.GetValue());

                            // The same matcher is reused for every element and is overwritten
                            // before each trigger.
                            passedVariable.SetPassedElement(xList[i]);

                            if (AutomaticallyPopulate.IsChecked)
                            {
                                // Each non-list variable of this story whose name matches a
                                // matcher in the target is copied over. For example, a variable
                                // named Ruler in both stories sends this story's current Ruler to
                                // the target's Ruler matcher.
                                var matchedVariables = Story.Context.GetNonListVariablesUntyped();

                                for (var matchedIndex = 0; matchedIndex < matchedVariables.Count; matchedIndex++)
                                {
                                    var variableMatcher = CachedStorylet.Context.GetVariableUntyped(matchedVariables[matchedIndex].VariableName) as IPassedMatcher;
                                    if (variableMatcher != null)
                                    {
                                        variableMatcher.SetPassedElement(matchedVariables[matchedIndex].GetUntyped());
                                        if (Log.IsDebugEnabled)
                                            Log.Debug("Automatically passed variable " + matchedVariables[matchedIndex].VariableName);
                                    }
                                }
                            }

                            // The explicit children run after the automatic pass, so when both set
                            // the same matcher, the explicit child's value is the one that stays.
                            for (int childIndex = 0; childIndex < NumDynamicChildren; childIndex++)
                            {
                                var passedChild = GetDynamicChild(childIndex) as PassedVariable;
                                if (Log.IsDebugEnabled)
                                    Log.Debug("Passing variable " + passedChild.LocalScopeVariable.GetDescriptionScript() + " to " + passedChild.PassedScopeVariable.GetValue());

                                var subVariable = CachedStorylet.Context.GetVariableUntyped(passedChild.PassedScopeVariable.GetValue()) as IPassedMatcher;
                                if (subVariable != null)
                                {
                                    subVariable.SetPassedElement(passedChild.LocalScopeVariable.Get());
                                    if (Log.IsDebugEnabled)
                                        Log.Debug("Variable passed");
                                }
                                else
                                    if (Log.IsDebugEnabled)
                                        Log.Debug("Could not find matcher in the target story event called '" + passedChild.PassedScopeVariable.GetValue() + "'");
                            }

                            // The target is tested and triggered once per list element, with the
                            // values set above.
                            CachedStorylet.TestConditionsAndTrigger(Log.IsDebugEnabled);
                        }
                    }
                }
                else
                    if (Log.IsDebugEnabled)
                        Log.Debug("Could not find matcher in the target story event called '" + PassedScopeVariable.GetValue() + "'");
            }
        }

        public void EnsureStoryEventCached()
        {
            if (!IsStoryletCached)
            {
                if (Log.IsDebugEnabled)
                    Log.Debug("Caching reference to story event with name " + SubStoryEventName.GetValue());

                CachedStorylet = null;

                // A linear search by StoryName that stops at the first match.
                var list = StoryEventsDom.AllStoryEvents.EventList;
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].StoryName == SubStoryEventName.GetValue())
                    {
                        CachedStorylet = list[i];
                        break;
                    }
                }

                IsStoryletCached = true;

                if (Log.IsDebugEnabled)
                {
                    if (CachedStorylet == null)
                        Log.Debug("Could not find reference");
                    else
                        Log.Debug("Reference found");
                }
            }
        }
    }

    /// <summary>
    /// Each subclass fixes T to one entity type and adds no code of its own.
    /// </summary>
    internal class TriggerStoryEventOnCharacterListNode : TriggerStoryEventOnListNode<Character>
    {
        
    }

    internal class TriggerStoryEventOnHouseListNode : TriggerStoryEventOnListNode<House>
    {

    }

    internal class TriggerStoryEventOnStarSystemListNode : TriggerStoryEventOnListNode<StarSystem>
    {

    }
    internal class TriggerStoryEventOnFactionListNode : TriggerStoryEventOnListNode<Faction>
    {

    }
    internal class TriggerStoryEventOnLeagueListNode : TriggerStoryEventOnListNode<League>
    {

    }

    internal class TriggerStoryEventOnAssignmentListNode : TriggerStoryEventOnListNode<Simulation.TaskAssignment.Assignment>
    {

    }

    internal class TriggerStoryEventOnSecretListNode : TriggerStoryEventOnListNode<SecuritySys.Secret>
    {

    }
}
