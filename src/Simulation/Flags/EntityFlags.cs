/*
 * Tracks named flags and active flag effects on characters, houses, star systems, factions and
 * leagues, as a component attached when those entities are created. FlagsDom registers a
 * FlagsStateChecker so that visible flags are reported as entity states. Flags are saved by name
 * in a dictionary and mirrored in an unsaved list that OnAttach rebuilds. Adding or removing a
 * flag calls Added or Removed on each of its effects; SimpleFlagEffect uses those calls to enter
 * or leave the separate FlagEffectList. PreTurn drops finished flags, and debug factories list
 * flags and effects and offer a removal action for each flag.
 */
using System;
using System.Collections.Generic;

using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.States;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Persistence;
using log4net;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Data.Entities;

namespace Telmetra.StarDynasties.Engine.Simulation.Flags
{
    internal class FlagsDom : Domain
    {
        public override void Awake()
        {
            // Adds the flag state checker to the state domain when this domain wakes.
            this.Game.Domains.Get<StateDom>().AddChecker(new FlagsStateChecker(this.Game));
        }
    }

    [AttachOnCreate(typeof(Character), false)]
    [AttachOnCreate(typeof(House), false)]
    [AttachOnCreate(typeof(StarSystem), false)]
    [AttachOnCreate(typeof(Faction), false)]
    [AttachOnCreate(typeof(League), false)]
    internal class EntityFlags : Component,
        IPersistable,
        IEntityFlagsTracker,
        IPreTurnHandler,
        ISimulationTriggerHandler,
        IDebugGetDataFactory,
        IDebugActionFactory
    {
        /// <summary>
        /// Saved map from flag name to flag. Names are unique, so AddFlag replaces any earlier flag
        /// stored under the same name.
        /// </summary>
        [PersistableField]
        private PersistableDictionary<string, IEntityFlag> Flags;

        /// <summary>
        /// Unsaved list mirroring Flags.Values, used for index loops. OnAttach fills it, and
        /// AddFlag and RemoveFlag keep it in step with the dictionary.
        /// </summary>
        private XList<IEntityFlag> FlagList = new XList<IEntityFlag>();
        /// <summary>
        /// Effects active on this entity, kept apart from the effects each flag owns, and saved
        /// through FlagEffectList_Persistence.
        /// </summary>
        private XList<IFlagEffect> FlagEffectList = new XList<IFlagEffect>();

        [PersistableProperty]
        private IEnumerable<IFlagEffect> FlagEffectList_Persistence
        {
            get { return this.FlagEffectList; }
            set { this.FlagEffectList = new XList<IFlagEffect>(value); }
        }

        /// <summary>
        /// After a load the saved fields are already set; the null checks only create empty
        /// containers for a new entity. The list is then rebuilt from the dictionary.
        /// </summary>
        public override void OnAttach()
        {
            base.OnAttach();

            if (Flags == null)
            {
                Flags = new PersistableDictionary<string, IEntityFlag>();
            }

            if (FlagEffectList == null)
            {
                FlagEffectList = new XList<IFlagEffect>();
            }

            FlagList.AddRange(Flags.Values);
        }

        /// <summary>
        /// RemoveFlagSafe shrinks FlagList, so the index steps back to recheck the element that
        /// moved into slot i. With flags [A, B, C] and A finished: A is removed at i = 0, i drops
        /// to -1 and then rises to 0, and B is checked next. The removal is not silent, so a
        /// finished visible flag records a removal event.
        /// </summary>
        public void PreTurn()
        {
            for (int i = 0; i < FlagList.Count; i++)
            {
                var flag = FlagList[i];
                if(flag.IsFinished)
                {
                    RemoveFlagSafe(flag);
                    --i;
                }
            }
        }
        
        /// <summary>
        /// A null or empty name, or a null flag, is ignored. An existing flag with the same name is
        /// first removed silently, so its effects get Removed but no removal event is recorded. The
        /// new flag then records an add event if it is visible, is stored, and each of its effects
        /// gets Added.
        /// </summary>
        public void AddFlag(string name, IEntityFlag flag)
        {
            if (!String.IsNullOrEmpty(name) && flag != null)
            {
                this.RemoveFlag(name, true);

                if (IsTraceDebugLogging && Log.IsDebugEnabled)
                {
                    Log.Debug("Adding flag '" + name + "' to " + this.Entity);
                }

                if (flag.IsVisible == true)
                {
                    this.Game.Events.AddChangeRecord("Story.AddFlagRecord", Entity, flag);
                }

                Flags.Add(name, flag);
                FlagList.Add(flag);

                var effectList = flag.FlagEffectList;
                for(int i = 0; i < effectList.Count; ++i)
                {
                    effectList[i].Added();
                }
            }
        }

        /// <summary>
        /// Returns null when no flag has that name.
        /// </summary>
        public IEntityFlag GetFlag(string name)
        {
            IEntityFlag flag;
            this.Flags.TryGetValue(name, out flag);
            return flag;
        }

        public void RemoveFlag(string name)
        {
            this.RemoveFlag(name, false);
        }

        /// <summary>
        /// Returns false for a null or empty name. Without a context object, any flag stored under
        /// the name counts. With one, the stored flag's ContextObject must be the same reference,
        /// because == on object compares references.
        /// </summary>
        public bool HasFlag(string name, object contextObject = null)
        {
            if (IsTraceDebugLogging && Log.IsDebugEnabled)
            {
                Log.Debug("Testing flag '" + name + "' for " + this.Entity);
            }

            if (!String.IsNullOrEmpty(name))
            {
                if (null == contextObject)
                {
                    return this.Flags.ContainsKey(name);
                }
                else
                {
                    IEntityFlag flag;
                    if (this.Flags.TryGetValue(name, out flag))
                    {
                        return flag.ContextObject == contextObject;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the backing flag list which is reused each time this method is called.
        /// </summary>
        /// <returns>The read only version of the backing flag list.</returns>
        public IList<IEntityFlag> GetFlagList()
        {
            return this.FlagList.AsReadOnlyReuse();
        }

        /// <summary>
        /// Both entries build their text only when the lambda runs, so they show the state at that
        /// moment. Each flag line shows its name, found by reverse lookup, followed by its context
        /// object in parentheses.
        /// </summary>
        IEnumerable<DebugGetData> IDebugGetDataFactory.GetDebugGetDatas()
        {
            var retVal = new List<DebugGetData>();

            retVal.Add(new DebugGetData(
                "Core: Show flags for " + this.Entity + "(" + this.Entity.GetType().Name + ")",
                () =>
                {
                    var text = LazyText.Get();
                    for (int i = 0; i < this.FlagList.Count; ++i)
                    {
                        if (i != 0)
                            text.Append(Environment.NewLine);
                        text.Append(this.ReverseLookup(this.FlagList[i])).Append(" (").Append(ExtraText.ToStringSafe(this.FlagList[i].ContextObject)).Append(")");
                    }
                    return text;
                }));

            retVal.Add(new DebugGetData(
                "Core: Show effects for " + this.Entity + "(" + this.Entity.GetType().Name + ")",
                () =>
                {
                    var text = LazyText.Get();
                    for (int i = 0; i < this.FlagEffectList.Count; ++i)
                    {
                        if (i != 0)
                            text.Append(Environment.NewLine);
                        text.Append(this.FlagEffectList[i].GetDescription());
                    }
                    return text;
                }));

            return retVal;
        }

        /// <summary>
        /// Builds one action per flag, capturing that flag's name when the list is built. Running
        /// the action removes the flag silently, so no removal event is recorded.
        /// </summary>
        public IEnumerable<DebugAction> GetDebugActions()
        {
            var retVal = new List<DebugAction>();

            for (int i = 0; i < this.FlagList.Count; ++i)
            {
                string internalName = this.ReverseLookup(this.FlagList[i]);
                retVal.Add(new DebugAction(
                    "Core: Remove Flag '" + internalName + "'",
                    () =>
                    {
                        this.RemoveFlag(internalName, true);
                    }));
            }

            return retVal;
        }

        /// <summary>
        /// An unknown name does nothing. Effects get Removed before the flag leaves the dictionary
        /// and the list. A visible flag records a removal event unless isSilent is true. The flag
        /// object itself is not released here.
        /// </summary>
        public void RemoveFlag(string name, bool isSilent)
        {
            if (!String.IsNullOrEmpty(name))
            {
                if (IsTraceDebugLogging && Log.IsDebugEnabled)
                {
                    Log.Debug("Removing flag '" + name + "' from " + this.Entity);
                }

                IEntityFlag flag;
                if (this.Flags.TryGetValue(name, out flag))
                {
                    if ((flag.IsVisible == true) && (false == isSilent))
                    {
                        this.Game.Events.AddChangeRecord("Story.RemoveFlagRecord", Entity, flag);
                    }

                    var effectList = flag.FlagEffectList;
                    for (int i = 0; i < effectList.Count; ++i)
                    {
                        effectList[i].Removed();
                    }

                    this.Flags.Remove(name);
                    this.FlagList.Remove(flag);
                }
            }
        }

        /// <summary>
        /// Ignores an effect that is already listed, so repeated Added calls do not duplicate it.
        /// </summary>
        public void AddFlagEffect(IFlagEffect flagEffect)
        {
            if (!this.FlagEffectList.Contains(flagEffect))
            {
                this.FlagEffectList.Add(flagEffect);
            }
        }

        /// <summary>
        /// Appends each effect that is a T. When no list is given, a pooled list sized to the total
        /// effect count is taken and returned to the caller.
        /// </summary>
        public IList<T> AppendAllFlagEffects<T>(IList<T> effectList = null) where T : class, IFlagEffect
        {
            if(null == effectList)
            {
                effectList = PooledList<T>.Get(this.FlagEffectList.Count);
            }

            for(int i = 0; i < this.FlagEffectList.Count; ++i)
            {
                var withType = this.FlagEffectList[i] as T;
                if(null != withType)
                {
                    effectList.Add(withType);
                }
            }
            return effectList;
        }

        /// <summary>
        /// Passes no list, so the result is the pooled list created by AppendAllFlagEffects; the
        /// cast only changes the static type.
        /// </summary>
        public PooledList<T> GetAllFlagEffects<T>() where T : class, IFlagEffect
        {
            return this.AppendAllFlagEffects<T>() as PooledList<T>;
        }

        public bool HasFlagEffect<T>() where T : IFlagEffect
        {
            for(int i = 0; i < this.FlagEffectList.Count; ++i)
            {
                if(this.FlagEffectList[i] is T)
                {
                    return true;
                }
            }
            return false;
        }

        public bool RemoveFlagEffect(IFlagEffect flagEffect)
        {
            // Returns false when the effect is not in the list.
            return this.FlagEffectList.Remove(flagEffect);
        }

        /// <summary>
        /// Walks backwards so that RemoveAt does not shift entries not yet checked; every effect of
        /// type T is removed.
        /// </summary>
        public void RemoveAllFlagEffects<T>()
        {
            for(int i = this.FlagEffectList.Count - 1; i >= 0; --i)
            {
                if (this.FlagEffectList[i] is T)
                {
                    this.FlagEffectList.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Finds the flag's name by reference and removes the flag by that name, not silently. Does
        /// nothing if the flag is not stored.
        /// </summary>
        private void RemoveFlagSafe(IEntityFlag flag)
        {
            string foundKey = null;
            foreach (var item in this.Flags)
            {
                if (item.Value == flag)
                {
                    foundKey = item.Key;
                    break;
                }
            }

            if(null != foundKey)
            {
                this.RemoveFlag(foundKey);
            }
        }

        /// <summary>
        /// Linear scan by reference; returns null when the flag is not stored.
        /// </summary>
        private string ReverseLookup(IEntityFlag flag)
        {
            foreach(var item in this.Flags)
            {
                if(item.Value == flag)
                {
                    return item.Key;
                }
            }
            return null;
        }

        /// <summary>
        /// Set to false, so the trace logging branches above are skipped.
        /// </summary>
        static readonly bool IsTraceDebugLogging = false;
        static readonly ILog Log = LogManager.GetLogger(typeof(EntityFlags));
    }
}
