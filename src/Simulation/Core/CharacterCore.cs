/*
 * Per-character core state: a persisted importance modifier clamped to -2..2 and the house hosting
 * the character, plus masked views of alive state, house and spouse list built when the component
 * attaches. Enabling publishes a character-enabled event. Disabling detaches the character from
 * its star system and hosting house before publishing the disabled event. The rest supplies debug
 * actions and data readouts, with and without a target entity, that call domain services to kill,
 * age, take control of, rename, or change opinion and awareness.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Inheritance;


namespace Telmetra.StarDynasties.Engine.Simulation.Core
{
	using Text;
	using DomainComponentModel;
	using Events;
	using Memory.Collections;
	using Diagnostics;
	using Initialisation;
	using Inheritance;
	using Negotiation.Utility;
	using Persistence;

	[AttachOnCreate(typeof(Character), false)]
	[After(typeof(CharacterDiedEvent))] //being alive or dead can impact various things
	partial class CharacterCore : CharacterComponent, IPersistable, IDebugActionFactory, IDebugActionWithTargetFactory, IDebugGetDataFactory, IDebugGetDataWithTargetFactory
	{
		#region Variables

		[PersistableField] int _ImportanceModifier;

		#endregion Variables


		public MaskedCharacterIsAlive MaskedIsAlive { get; private set; }
		public MaskedHouseOfCharacter MaskedHouse { get; private set; }
		public MaskedPhysicalList<Character> MaskedSpouseList { get; private set; }

		[PersistableProperty]
		public House HostingHouse { get; private set; }


		public int ImportanceModifier
		{
			get { return _ImportanceModifier; }
			// Out-of-range writes are clamped, e.g. 5 stores 2 and -7 stores -2.
			set { _ImportanceModifier = Math.Max(-2, Math.Min(2, value)); }
		}


		/// <summary>
		/// The three masked properties stay null until this runs, and each is bound to this
		/// character's own values.
		/// </summary>
		public override void OnAttach()
		{
			base.OnAttach();

			MaskedIsAlive = new MaskedCharacterIsAlive(Character);
			MaskedHouse = new MaskedHouseOfCharacter(Character);
			MaskedSpouseList = new MaskedPhysicalList<Character>(Game, Character.SpouseList);
		}


		public override void OnEnable()
		{
			Game.Galaxy.Get<CharacterEnabledEvent>().Publish(Character);
		}


		/// <summary>
		/// Removal comes first so that listeners of the disabled event see the character already
		/// gone from its location and host.
		/// </summary>
		public override void OnDisable()
		{
			((IStarSystemDataAccess)Character.Location).RemoveLocatedCharacter(Character);

			// Both checks are needed: the character may not be hosted, and the hosting house may
			// lack a HouseCore.
			if (HostingHouse != null)
			{
				HouseCore hostingHouseCore = HostingHouse.Get<HouseCore>();
				if (hostingHouseCore != null)
				{
					hostingHouseCore.RemoveHostedCharacter(Character);
				}
			}

			Game.Galaxy.Get<CharacterDisabledEvent>().Publish(Character);
		}


		public IEnumerable<DebugAction> GetDebugActions()
		{
			// A dead character gets an empty list of actions.
			if (!Character.IsAlive())
			{
				yield break;
			}

			yield return new DebugAction("Core: Kill Character", delegate
			{
				Game.Domains.Get<InheritanceDom>().DeathInheritance.CharacterDied(Character, null);
			});

			yield return new DebugAction("Core: AP +10", delegate
			{
				Character.SetActionPoints(Character.ActionPoints + 10);
			});

			{
				// The age is read once when enumeration reaches here, so labels and delegates
				// share that snapshot, e.g. 3.2 offers 3.2 -> 3.7 and 3.2 -> 2.7.
				float ageInYears = Game.Domains.Get<PersonalDom>().GetAgeInYearsFractional(Character);
				yield return new DebugAction("Core: Age " + ageInYears + " -> " + (ageInYears + 0.5f), delegate
				{
					Character.DebugSetAge(ageInYears + 0.5f);
				});

				// The younger option appears only from a whole year of age, so a character under
				// one year gets only the increase.
				if (Game.Domains.Get<PersonalDom>().GetAgeInYears(Character) >= 1)
				{
					yield return new DebugAction("Core: Age " + ageInYears + " -> " + (ageInYears - 0.5f), delegate
					{
						Character.DebugSetAge(ageInYears - 0.5f);
					});
				}
			}

			// Taking control switches the player house to this character's house, so it is offered
			// only for current leaders who are not already the player.
			if (!Character.IsPlayerCharacter() && Character.IsCurrent() && Character.IsLeader())
			{
				yield return new DebugAction("Core: Play as " + Character.GetName(), delegate
				{
					Game.Domains.Get<CoreDom>().PlayerManagement.SetPlayerHouse(Character.House);
				});
			}

			yield return new DebugAction("Core: Randomize First Name", DebugVisibility.Internal, delegate
			{
				Character.RandomizeFirstName();
			});

			yield return new DebugAction("Core: Randomize Last Name (Cascade)", DebugVisibility.Internal, delegate
			{
				// The name is reset before FixKinTree runs, so that call works from the new last
				// name.
				Character.ResetLastName(CharacterNameGenerator.GetLastName(Game.Random));
				Game.Domains.Get<InitialisationDom>().LastNameCustomizer.FixKinTree(Character);
			});
		}


		public IEnumerable<DebugAction> GetDebugActions(Entity targetEntity)
		{
			Character targetCharacter = targetEntity.GetCharacter();
			// A missing target or the character itself yields no actions.
			if (targetCharacter != null && targetCharacter != Character)
			{
				// Opinion edits need awareness; otherwise only the awareness action is offered.
				// Inside each delegate the relationship is fetched again when it runs and skipped
				// if null.
				if (Character.IsAwareOf(targetCharacter))
				{
					yield return new DebugAction("Opinion: +20 towards " + targetCharacter.GetName(), delegate
					{
						CharacterRelationship relationship = Character.GetRelationship(targetCharacter);
						if (relationship != null)
						{
							relationship.AddApproval(0.2f);
						}
					});

					yield return new DebugAction("Opinion: -20 towards " + targetCharacter.GetName(), delegate
					{
						CharacterRelationship relationship = Character.GetRelationship(targetCharacter);
						if (relationship != null)
						{
							relationship.AddApproval(-0.2f);
						}
					});
				}
				else
				{
					yield return new DebugAction("Visibility: Make aware of " + targetCharacter.GetName(), delegate
					{
						Game.Domains.Get<VisibilityDom>().EnsureAwarenessOf(Character, targetCharacter);
					});
				}
			}
		}


		public IEnumerable<DebugGetData> GetDebugGetDatas()
		{
			// The relationship is read when the readout runs, not while the list is being built.
			if (Game.PlayerCharacter != null && Character.IsVisible() && !Character.IsPlayerCharacter())
			{
				yield return new DebugGetData("Core: Show contact to " + Character.GetName(), DebugVisibility.Internal, delegate
				{
					CharacterRelationship relationship = Game.PlayerCharacter.GetRelationship(Character);
					return LazyText.Get("Contact: " + relationship.GetContactLevel());
				});
			}

			yield return new DebugGetData("Engine: Show Components", DebugVisibility.Internal, GetComponentsText);
		}


		IEnumerable<DebugGetData> IDebugGetDataWithTargetFactory.GetDebugGetDatas(Entity targetEntity)
		{
			// Unlike the target actions, only an entity that is itself a Character counts here,
			// not one resolved through GetCharacter.
			Character targetCharacter = targetEntity as Character;
			if (targetCharacter != null)
			{
				CharacterCore core = this;
				yield return new DebugGetData("Core: Show contact " + Character.FirstName + " -> " + targetCharacter.FirstName, delegate
				{
					CharacterRelationship relationship = core.Character.GetRelationship(targetCharacter);
					if (relationship == null)
					{
						// A null relationship is reported as not aware.
						return LazyText.Get("Not aware");
					}
					else
					{
						return LazyText.Get("Contact: " + relationship.GetContactLevel());
					}
				});
			}
		}


		public void SetHostingHouse(House house)
		{
			// Only the reference is stored; OnDisable later uses it to remove the character from
			// that house's hosted list.
			HostingHouse = house;
		}
		#region Methods


		LazyText GetComponentsText()
		{
			// Every component name is put on its own line after a leading newline, and the text is
			// built before the pooled list is disposed at the end of the block.
			using (PooledList<Component> components = PooledList<Component>.Get(500))
			{
				Character.AppendAll(components);
				LazyText text = LazyText.Get();
				for (int i = 0; i < components.Count; i++)
				{
					text.Append(Environment.NewLine, components[i].GetType().Name);
				}
				return text;
			}
		}

		#endregion Methods
	}
}
