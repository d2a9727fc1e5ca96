/*
 * Decides whether a house or character may host a gathering, and starts major and minor
 * gatherings. Start looks up CoreDom and TutorialDom and builds the step objects: organizer
 * choice, hosting, invites, guests, contest, conclusion, departures and story events. Start must
 * therefore run before any other member is used. The CanDo overloads return a VisibleValidity that
 * tells a hidden option apart from a shown but invalid one, and they can write the reason into a
 * LazyText. DoMajor and DoMinor return silently until the gatherings tutorial has been shown and
 * unlocked. They then fill the expected-house list, pick an organizer and pass a pooled Gathering
 * to HostGathering; a house that cannot host is only logged as a warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Simulation.Gatherings.Logic;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Gatherings.StoryEvents;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;


namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings
{
	internal class GatheringsDom : Domain
	{
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(GatheringsDom));

		/// <summary>
		/// Selects how the pattern overload of DoMajor fills the expected-house list. Vassals takes
		/// only the host's subjects. VassalsAndPoliticallyNearby also adds the leading house of
		/// each nearby faction that is not considered at war with the host faction.
		/// </summary>
		public enum ExpectedHousePattern
		{
			/// <summary>
			/// Only attend if we are ruling (masters count, vassals don't)
			/// </summary>
			Vassals,
			/// <summary>
			/// Only attend if we are ruling (masters count, vassals don't), or
			/// if a faction directly bordering is ruling (not vassals)
			/// </summary>
			VassalsAndPoliticallyNearby
		}

		/// <summary>
		/// These four fields stay null until Start assigns them.
		/// </summary>
		CoreDom CoreDom;
		TutorialDom TutorialDom;
		ChooseOrganizer ChooseOrganizer;
		HostGathering HostGathering;

		/// <summary>
		/// The step objects are exposed so other gathering code can reach them through this domain.
		/// </summary>
		public ChooseInvites ChooseInvites { get; private set; }
		public SendInvite SendInvite { get; private set; }
		public ChooseGuests ChooseGuests { get; private set; }
		public MartialContest MartialContest { get; private set; }
		public GatheringConclusion Conclusion { get; private set; }
		public EarlyDepartures EarlyDepartures { get; private set; }
		public GatheringsStoryEvents StoryEvents { get; private set; }


		public override void Start()
		{
			base.Start();

			CoreDom = Game.Domains.Get<CoreDom>();
			TutorialDom = Game.Domains.Get<TutorialDom>();

			// Gatherings
			ChooseOrganizer = new ChooseOrganizer(Game);
			HostGathering = new HostGathering(Game);
			ChooseInvites = new ChooseInvites(Game);
			SendInvite = new SendInvite(Game);
			ChooseGuests = new ChooseGuests(Game);
			MartialContest = new MartialContest(Game);
			Conclusion = new GatheringConclusion(Game);
			EarlyDepartures = new EarlyDepartures(Game);
			StoryEvents = new GatheringsStoryEvents(Game);
		}


		/// <summary>
		/// True only when the house overload yields Valid; no reason text is collected.
		/// </summary>
		public bool CanDo(House hostingHouse)
		{
			return CanDo(hostingHouse, null) == VisibleValidity.Valid;
		}
		/// <summary>
		/// Checks run in order, so only the first failing reason is appended. Both failures return
		/// InvalidShow, so the option stays visible with its reason. When invalidReason is null,
		/// nothing is written.
		/// </summary>
		public VisibleValidity CanDo(House hostingHouse, LazyText invalidReason = null)
		{
			if (!hostingHouse.IsLeading())
			{
				if (invalidReason != null)
					invalidReason.Append(hostingHouse, " is not a leading house");
				return VisibleValidity.InvalidShow;
			}

			if (!Game.TutorialStateManager.IsUnlocked(TutorialLock.Gatherings))
			{
				if (invalidReason != null)
					invalidReason.Append("Not yet unlocked");
				return VisibleValidity.InvalidShow;
			}

			return VisibleValidity.Valid;
		}

		public VisibleValidity CanDo(Character actor, Character honoredCharacter, LazyText invalidReason = null)
		{
			// A missing or non-current actor, or a dead or non-adult honoree, gives InvalidHide
			// with no reason text, so callers drop the option entirely.
			if (actor == null || honoredCharacter == null || !actor.IsCurrent() || !honoredCharacter.IsAlive() || !honoredCharacter.IsAdult())
			{
				return VisibleValidity.InvalidHide;
			}

			if (!actor.IsArchon())
			{
				if (invalidReason != null)
					invalidReason.Append("Only archons can host a gathering without a special occasion");
				return VisibleValidity.InvalidShow;
			}

			// Reuses the house check and returns its result unchanged; any reason text goes into
			// the same LazyText.
			VisibleValidity hostingHouseCanDo = CanDo(actor.House, invalidReason);
			if (hostingHouseCanDo != VisibleValidity.Valid)
				return hostingHouseCanDo;

			// The tick is compared for equality, so a major gathering at tick T blocks another
			// only during T; at T+1 the check passes.
			if (actor.House.Get<HouseGatherings>().LastMajorGatheringTick == Game.Galaxy.CurrentTime.Tick)
			{
				if (invalidReason != null)
					invalidReason.Append(actor.House, " cannot host another feast so soon after the last one");
				return VisibleValidity.InvalidShow;
			}

			// The honoree is rejected only when all three tests fail: not in the actor's house,
			// not hosted by it, and not current.
			if (actor.House != honoredCharacter.House
				&& actor.House != honoredCharacter.Get<CharacterCore>().HostingHouse
				&& !honoredCharacter.IsCurrent())
			{
				if (invalidReason != null)
					invalidReason.Append(honoredCharacter, " is not a member or guest of ", actor.House, ", or the head of their own house");
				return VisibleValidity.InvalidShow;
			}

			// don't allow inviting people we're at war with
			if (actor.GetFaction().Get<FactionWars>().IsConsideredAtWarWith(honoredCharacter.GetFaction()))
			{
				if (invalidReason != null)
					invalidReason.Append("We are at war with ", honoredCharacter, "'s faction");
				return VisibleValidity.InvalidShow;
			}

			if (!Game.TutorialStateManager.IsUnlocked(TutorialLock.Gatherings))
			{
				if (invalidReason != null)
					invalidReason.Append("Not yet unlocked");
				return VisibleValidity.InvalidShow;
			}

			return VisibleValidity.Valid;
		}

		/// <summary>
		/// Appends to the caller's list and returns that same list. Nothing is added when the actor
		/// is null or not current, or when its house cannot host. Existing entries are kept, and no
		/// duplicates are removed.
		/// </summary>
		public IList<Character> AppendHonorableCharacters(Character actor, IList<Character> charList)
		{
			if (actor != null && actor.IsCurrent() && CanDo(actor.House))
			{
				for (int i = 0; i < actor.KnownCharacterList.Count; i++)
				{
					var c = actor.KnownCharacterList[i];
					if (CanDo(actor, c) == VisibleValidity.Valid)
						charList.Add(c);
				}
			}
			return charList;
		}

		/// <summary>
		/// Turns the pattern into a concrete house list, then calls the list overload. The pooled
		/// list is returned only after that inner call has finished.
		/// </summary>
		public void DoMajor(House hostingHouse, IPersistableTextAppendable occasion, ExpectedHousePattern expected, IList<Character> honoredCharacterList, string context = null, bool notYetDecided = true)
		{
			if (!TutorialDom.WasShown(typeof(GatheringsTutorial)))
				return;
			if (!Game.TutorialStateManager.IsUnlocked(TutorialLock.Gatherings))
				return;

			if (CanDo(hostingHouse))
			{
				using (var expectedList = PooledList<House>.Get())
				{
					if (expected == ExpectedHousePattern.Vassals)
					{
						expectedList.AddRange(CoreDom.Traversal.GetSubjects(hostingHouse));
					}
					else if (expected == ExpectedHousePattern.VassalsAndPoliticallyNearby)
					{
						expectedList.AddRange(CoreDom.Traversal.GetSubjects(hostingHouse));

						var faction = hostingHouse.GetFaction();

						// the target characters faction
						FactionWars wars = faction.Get<FactionWars>();
						// When the faction lacks FactionWars or FactionPoliticalProximity, only
						// the subjects are expected.
						if (wars != null)
						{
							FactionPoliticalProximity prox = faction.Get<FactionPoliticalProximity>();
							if (prox != null)
							{
								expectedList.AddRange(
									from f in prox.NearbyFactions
									where !wars.IsConsideredAtWarWith(f)
									select f.GetLeadingHouse());

								// Subjects and nearby leaders are added separately and can
								// overlap, so duplicates are removed before hosting.
								expectedList.RemoveDuplicates();
							}
						}
					}

					DoMajor(hostingHouse, occasion, expectedList, honoredCharacterList, context, notYetDecided);
				}
			}
			else
			{
				// CanDo runs a second time only to get the reason text for the warning.
				using (var reason = LazyText.Get())
				{
					CanDo(hostingHouse, reason);

					Log.Warn("Attempt to trigger an invalid major gathering (" + reason.ToString() + ")");
				}
			}
		}

		/// <summary>
		/// Main entry for a major gathering. With notYetDecided true it goes through
		/// HostMajorDecision; with false it calls HostMajor directly, as HostGatheringAction does.
		/// </summary>
		public void DoMajor(House hostingHouse, IPersistableTextAppendable occasion, IList<House> expectedHouseList, IList<Character> honoredCharacterList, string context = null, bool notYetDecided = true)
		{
			if (!TutorialDom.WasShown(typeof(GatheringsTutorial)))
				return;
			if (!Game.TutorialStateManager.IsUnlocked(TutorialLock.Gatherings))
				return;

			if (CanDo(hostingHouse))
			{
				Log.Debug("Doing major gathering (" + occasion.ToString() + ")");

				// There is a chance that this gathering will go awry if the host is captured or something.
				// I don't see that breaking anything, however, this is only compromised if the player initiated it.
				hostingHouse.Get<HouseGatherings>().TrackMajorGathering();

				// Build the gathering object
				Character organizer = ChooseOrganizer.Choose(hostingHouse);
				// The Gathering is pooled and is disposed once the hosting call returns; isMajor
				// is true here.
				using (Gathering gathering = Gathering.Get(Game, true, hostingHouse, occasion, expectedHouseList, honoredCharacterList, organizer, context))
				{
					if (notYetDecided)
						HostGathering.HostMajorDecision(gathering);
					else
						HostGathering.HostMajor(gathering);
				}
			}
			else
			{
				using (var reason = LazyText.Get())
				{
					CanDo(hostingHouse, reason);

					Log.Warn("Attempt to trigger an invalid major gathering (" + reason.ToString() + ")");
				}
			}
		}

		/// <summary>
		/// Expected houses are always the host's subjects. Example: when the host's subjects
		/// include the player house, the call becomes a major gathering with that same list.
		/// </summary>
		public void DoMinor(House hostingHouse, IPersistableTextAppendable occasion, IList<Character> honoredCharacterList, string context = null)
		{
			if (!TutorialDom.WasShown(typeof(GatheringsTutorial)))
				return;
			if (!Game.TutorialStateManager.IsUnlocked(TutorialLock.Gatherings))
				return;

			if (CanDo(hostingHouse))
			{
				Log.Debug("Doing minor gathering (" + occasion.ToString() + ")");

				// Build the gathering object
				using (PooledList<House> inviteList = PooledList<House>.Get())
				{
					inviteList.AddRange(CoreDom.Traversal.GetSubjects(hostingHouse));

					// A minor gathering that includes the player's house is promoted, so the
					// player's house goes through the major path.
					if (inviteList.Contains(Game.PlayerHouse))
					{
						DoMajor(hostingHouse, occasion, inviteList, honoredCharacterList);
						return;
					}
					else
					{
						Character organizer = ChooseOrganizer.Choose(hostingHouse);
						using (Gathering gathering = Gathering.Get(
							game: Game,
							isMajor: false,
							hostingHouse: hostingHouse,
							occasion: occasion,
							expectedHouseList: inviteList,
							honoredCharacterList: honoredCharacterList,
							organizer: organizer,
							context: context))
						{
							// no decision for minor houses
							HostGathering.HostMinor(gathering);
						}

					}
				}
			}
			else
			{
				using (var reason = LazyText.Get())
				{
					CanDo(hostingHouse, reason);

					Log.Warn("Attempt to trigger an invalid minor gathering (" + reason.ToString() + ")");
				}
			}
		}

		/// <summary>
		/// Adds houses only when CanDo for the actor and honoree is Valid. Example: actor house A
		/// has ruling subject B, and honoree house C has ruling subject D. The list gains B, D and
		/// C, one occurrence of A is removed, and duplicates are then dropped.
		/// </summary>
		public void AppendExpectedIfHonoring(Character actor, Character honoredCharacter, IList<House> expectedList)
		{
			if (CanDo(actor, honoredCharacter) == VisibleValidity.Valid)
			{
				// add everyone if we're feasting in someone elses name...
				foreach (House subject in CoreDom.Traversal.GetSubjects(actor.House))
					if (subject.IsRuling())
						expectedList.Add(subject);
				foreach (House subject in CoreDom.Traversal.GetSubjects(honoredCharacter.House))
					if (subject.IsRuling())
						expectedList.Add(subject);

				expectedList.Add(honoredCharacter.House);
				expectedList.Remove(actor.House);

				expectedList.RemoveDuplicates();
			}
		}

	}
}
