/*
 * Component attached to each character that owns the list of social debts tracked for that
 * character. AddDebt and RemoveDebt are the mutation points, and both publish added or removed
 * events through the morality domain resolved in OnAttach, so OnAttach must run before either is
 * called. Trim sweeps out expired debts through RemoveDebt, so each sweep also raises events.
 * Persistence swaps the whole list in without events. TransferDebt hands debts over to another
 * character, and the debug factories expose inspection and test actions.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.Components
{
    [AttachOnCreate(typeof(Character), false)]
    class CharacterSocialDebt : CharacterComponent, IPersistable, ITrimmable, IIntegrityChecker, IDebugActionFactory, IDebugActionWithTargetFactory, IDebugGetDataFactory
    {
        /// <summary>
        /// Stays null until OnAttach runs; calling AddDebt or RemoveDebt before then throws on the
        /// Publish call.
        /// </summary>
        MoralityDom MoralityDom;

        /// <summary>
        /// Callers get a read-only view, so changes have to go through AddDebt and RemoveDebt,
        /// which publish events.
        /// </summary>
        public IList<SocialDebt> SocialDebtList { get { return _SocialDebtList.AsReadOnly(); } }
        private PooledEnumeratorList<SocialDebt> _SocialDebtList = new PooledEnumeratorList<SocialDebt>();

        /// <summary>
        /// On save this returns the live list. On load it replaces the list with a new one built
        /// from the saved sequence, without any Added events.
        /// </summary>
        [PersistableProperty]
        private IEnumerable<SocialDebt> SocialDebtList_Persistence
        {
            get { return _SocialDebtList; }
            set { _SocialDebtList = new PooledEnumeratorList<SocialDebt>(value); }
        }

        public override void OnAttach()
        {
            MoralityDom = Game.Domains.Get<MoralityDom>();
        }

        public void Trim()
        {
            // The loop runs backwards because RemoveDebt shrinks the list. Going forwards, the
            // item after each removed debt would shift into the current index and be skipped.
            for (int index = _SocialDebtList.Count - 1; index >= 0; index--)
            {
                if (_SocialDebtList[index].IsExpired)
                {
                    RemoveDebt(_SocialDebtList[index]);
                }
            }
        }

        public void IntegrityCheck(IntegrityReport report)
        {
            // A disabled character must have an empty list. An enabled one fails the check for
            // each debt whose actor and target are the same character.
            if (!Character.IsEnabled)
            {
                if (_SocialDebtList.Count > 0)
                {
                    report.AddFailure(Character + " is dead but still has associated social debt");
                }
            }
            else
            {
                for (int index = 0; index < _SocialDebtList.Count; index++)
                {
                    if (_SocialDebtList[index].Actor == _SocialDebtList[index].TargetCharacter)
                    {
                        report.AddFailure(Character + " is tracking a social debt by "
                          + _SocialDebtList[index].Actor + " towards " + _SocialDebtList[index].TargetCharacter);
                    }
                }
            }
        }

        public IEnumerable<DebugAction> GetDebugActions()
        {
            for (int index = 0; index < _SocialDebtList.Count; index++)
            {
                // The local is declared inside the loop, so each yielded delegate captures its own
                // debt rather than the last one.
                SocialDebt debt = _SocialDebtList[index];
                // Only negative-strength debts held by someone other than this character get a
                // removal action. Each label shows the debt text cut to 24 characters.
                if (debt.Actor != Character && debt.Strength < 0)
                {
                    yield return new DebugAction("Morality: Remove grievance '"
                      + (LazyText.Get(debt) as object).ToString().Truncate(24) + "'",
                      delegate() { debt.Remove(); });
                }
            }
        }

        public IEnumerable<DebugAction> GetDebugActions(Entity targetEntity)
        {
            Character targetCharacter = targetEntity as Character;

            // Non-character targets yield no actions.
            if (targetCharacter != null)
            {
                yield return new DebugAction("Morality: Do Favour Towards " + targetEntity.ToString(),
                  DebugVisibility.Internal,
                  delegate()
                  {
                      // Each action opens a blank update, adds this character and triggers a
                      // one-rule act, +1 for a favour and -1 for a crime, from this character to
                      // the target. The update is then closed.
                      EventUpdate update = Game.Events.OpenUpdate("General.BlankUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
                      update.AddRelatedCharacter(Character, MinimumImportance.PlayerOnly, null);
                      MoralAct moralAct = new MoralAct(Game, "Morality.DebugFavour", MoralActType.Favour, Character, targetCharacter);
                      moralAct.AddMoralRule(new MoralRule(Game, "Morality.DebugFavourMoralRule", 1));
                      MoralityDom.TriggerMoralAct(update, moralAct, false);
                      Game.Events.CloseUpdate(update);
                  });

                yield return new DebugAction("Morality: Do Crime To " + targetEntity.ToString(),
                  DebugVisibility.Internal,
                  delegate()
                  {
                      EventUpdate update = Game.Events.OpenUpdate("General.BlankUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
                      update.AddRelatedCharacter(Character, MinimumImportance.PlayerOnly, null);
                      MoralAct moralAct = new MoralAct(Game, "Morality.DebugCrime", MoralActType.Crime, Character, targetCharacter);
                      moralAct.AddMoralRule(new MoralRule(Game, "Morality.DebugCrimeMoralRule", -1));
                      MoralityDom.TriggerMoralAct(update, moralAct, false);
                      Game.Events.CloseUpdate(update);
                  });
            }
        }

        IEnumerable<DebugGetData> IDebugGetDataFactory.GetDebugGetDatas()
        {
            yield return new DebugGetData("Morality: Show debt",
              delegate()
              {
                  // Each debt is written on its own line after a leading newline, so an empty list
                  // yields empty text.
                  LazyText result = LazyText.Get();
                  for (int index = 0; index < _SocialDebtList.Count; index++)
                  {
                      result.Append(System.Environment.NewLine + _SocialDebtList[index].ToString());
                  }
                  return result;
              });
        }

        public void AddDebt(SocialDebt act)
        {
            // The Contains check makes a duplicate add a no-op that raises no event.
            if (!_SocialDebtList.Contains(act))
            {
                _SocialDebtList.Add(act);

                // The args are disposed as soon as Publish returns, so handlers should not keep
                // them.
                using (SocialDebtAddedEventArgs args = SocialDebtAddedEventArgs.Get(Character, act))
                {
                    MoralityDom.SocialDebtAdded.Publish(args);
                }
            }
        }

        public void RemoveDebt(SocialDebt act)
        {
            // Remove returns false when the debt is absent, and then no event is raised.
            if (_SocialDebtList.Remove(act))
            {
                using (SocialDebtRemovedEventArgs args = SocialDebtRemovedEventArgs.Get(Character, act))
                {
                    MoralityDom.SocialDebtRemoved.Publish(args);
                }
            }
        }

        /// <summary>
        /// The result lists only the debts whose Transfer returned true, in reverse of the stored
        /// order. The reduction amount defaults to 0 and is passed to each debt unchanged.
        /// </summary>
        public List<SocialDebt> TransferDebt(Character targetCharacter, int reduceStrengthByAbsAmount = 0)
        {
            List<SocialDebt> transferedDebt = new List<SocialDebt>();

            for (int index = _SocialDebtList.Count - 1; index >= 0; index--)
            {
                SocialDebt debt = _SocialDebtList[index];
                bool transfered = debt.Transfer(Character, targetCharacter, reduceStrengthByAbsAmount);

                if (transfered)
                {
                    transferedDebt.Add(debt);
                }
            }

            return transferedDebt;
        }
    }
}
