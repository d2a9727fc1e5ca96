/*
 * Base for one tutorial step: subclasses register dependencies and advisor updates in
 * InitializeExt and override the feature hooks. Do enables the step's features once, opens its
 * queued updates when the game is showing tutorials, marks the step done and reports to the
 * galaxy's TutorialTriggerManager; Undo reverses the feature and done state. Each update is voiced
 * by an advisor. The advisor is picked from the spouse, the council or house members, and for the
 * wider search also from neighbouring house heads and faction rulers. Every candidate is filtered
 * by approval and a per-call exception list, then ranked by kin distance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Utility;
using log4net;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial
{
	abstract class Tutorial
	{
		/// <summary>
		/// Candidates need approval toward the player strictly above this value; an approval of
		/// exactly -0.2 fails.
		/// </summary>
		private const float MinApprovalForAdvisor = -0.2f;

		private static readonly ILog Log = LogManager.GetLogger(typeof(Tutorial));

		/// <summary>
		/// Set only for the duration of Do, and replaced by an empty list when null. The advisor
		/// search methods are reached only from Do through ShowUpdates, so they can call Contains
		/// without a null check.
		/// </summary>
		private IList<Character> ExceptionList;
		
		protected Game Game { get; private set; }
		protected TutorialDom TutorialDom { get; private set; }
		protected PersonalDom PersonalDom { get; private set; }
		protected RolesDom RolesDom { get; private set; }
		protected KinshipDom KinshipDom { get; private set; }
		protected RelationshipsDom RelationshipsDom { get; private set; }

		public bool IsDone { get; private set; }
		public bool AreFeaturesEnabled { get; private set; }
		
		private List<Type> _DependencyList = new List<Type>();
		public IList<Type> DependencyList { get { return this._DependencyList; } }
		
		public enum AdvisorType
		{
			Standard,
			Wider,
			Role
		}

		private List<TutorialUpdate> TutorialUpdateList = new List<TutorialUpdate>(); // order preserved
		private class TutorialUpdate
		{
			public readonly string UpdateName;
			public readonly AdvisorType Advisor;
			public readonly HouseRole Role;

			public TutorialUpdate(string updateName, AdvisorType advisor, HouseRole role)
			{
				this.UpdateName = updateName;
				this.Advisor = advisor;
				this.Role = role;
			}
		}

		#region Initialization
		public void InitializeTutorial(Game game)
		{
			this.Game = game;
			this.IsDone = false;
			this.AreFeaturesEnabled = false;

			if (this._DependencyList == null) { this._DependencyList = new List<Type>(); }
			if (this.TutorialUpdateList == null) { this.TutorialUpdateList = new List<TutorialUpdate>(); }
			
			this.TutorialDom = this.Game.Domains.Get<TutorialDom>();
			this.PersonalDom = this.Game.Domains.Get<PersonalDom>();
			this.RolesDom = this.Game.Domains.Get<RolesDom>();
			this.KinshipDom = this.Game.Domains.Get<KinshipDom>();
			this.RelationshipsDom = this.Game.Domains.Get<RelationshipsDom>();

			// Runs last so subclass setup can already use Game and the domain properties.
			this.InitializeExt();
		}

		protected virtual void InitializeExt()
		{
		}
		#endregion

		#region Feature Control Methods
		protected virtual void EnableFeatures()
		{
		}

		protected virtual void DisableFeatures()
		{
		}

		/// <summary>
		/// Called for each update before it is closed; ShowUpdates logs any exception from here and
		/// still closes the update.
		/// </summary>
		internal virtual void AddParameters(EventUpdate update)
		{
		}
		#endregion

		#region Internal functionality
		/// <summary>
		/// Records that T must be done before this tutorial, since TutorialDom shows dependencies
		/// first; duplicates are ignored.
		/// </summary>
		protected void AddDependency<T>() where T : Tutorial
		{
			Type type = typeof(T);

			if (!this._DependencyList.Contains(type))
			{
				this._DependencyList.Add(type);
			}
		}

		protected bool IsShowingTutorial { get { return this.Game.IsShowingTutorial; } }

		/// <summary>
		/// Updates open in the order they were added. Role matters only for AdvisorType.Role, and a
		/// null name throws here instead of when the update is opened.
		/// </summary>
		protected void AddUpdate(string updateName, AdvisorType advisor = AdvisorType.Standard, HouseRole role = HouseRole.Administration)
		{
			if (updateName == null) { throw new ArgumentNullException("updateName"); }

			if (Log.IsDebugEnabled) { Log.Debug("Adding update " + updateName + " to tutorial " + this.GetType().Name); }
			this.TutorialUpdateList.Add(new TutorialUpdate(updateName, advisor, role));
		}

		public void Do(IList<Character> exceptionList)
		{
			// A second Do on a done tutorial does nothing, so features and updates happen at most
			// once until Undo.
			if (this.IsDone) { return; }

			#region Enable features && create advisor
			if (Log.IsDebugEnabled) { Log.Debug("Doing tutorial " + this.GetType().Name); }

			this.ExceptionList = exceptionList;
			if (this.ExceptionList == null) { this.ExceptionList = ExtraCollections.EmptyList<Character>(); }

			if (!this.AreFeaturesEnabled)
			{
				// The AI reset runs only if EnableFeatures did not throw, but AreFeaturesEnabled
				// becomes true either way, so a failed enable is not retried by later calls.
				try { this.EnableFeatures(); this.Game.AI.InitialReset(); }
				catch (Exception e) { Log.Error("Error enabling features associated with tutorial " + this.GetType().Name, e); }
				this.AreFeaturesEnabled = true;
			}

			// With tutorials hidden, Do still enables features and marks the step done; Skip and
			// the replay at start rely on this to avoid opening events.
			if (this.Game.IsShowingTutorial)
			{
				this.ShowUpdates();
			}

			// Cleared so that later calls don't see this call's exceptions.
			this.ExceptionList = null;

			#endregion

			this.IsDone = true;
			this.Game.Galaxy.Get<TutorialTriggerManager>().TrackChange(this);
		}

		public void Undo()
		{
			if (!this.IsDone) { return; }

			if (Log.IsDebugEnabled) { Log.Debug("Undoing tutorial " + this.GetType().Name); }
			if (this.AreFeaturesEnabled)
			{
				// As in Do, the flag is cleared even when DisableFeatures throws.
				try { this.DisableFeatures(); this.Game.AI.InitialReset(); }
				catch (Exception e) { Log.Error("Error disabling features associated with tutorial " + this.GetType().Name, e); }
				this.AreFeaturesEnabled = false;
			}

			this.IsDone = false;
			this.Game.Galaxy.Get<TutorialTriggerManager>().TrackChange(this);
		}

		/// <summary>
		/// Opens one event update per queued entry, located at the player character. The chosen
		/// advisor is attached as "Advisor" only when one is found, and the player is always
		/// attached as "PlayerCharacter", so a player character must exist.
		/// </summary>
		private void ShowUpdates()
		{
			if (Log.IsDebugEnabled) { Log.Debug("Showing tutorial updates for " + this.GetType().Name); }
			for (int i = 0; i < this.TutorialUpdateList.Count; i++)
			{
				TutorialUpdate tutorialUpdate = this.TutorialUpdateList[i];

				EventUpdate update = this.Game.Events.OpenUpdate(tutorialUpdate.UpdateName,
					StoryAbstraction.LeakyIndependent, ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
				update.SetLocation(this.Game.PlayerCharacter.Location, null);

				Character advisor = null;
				switch (tutorialUpdate.Advisor)
				{
					case AdvisorType.Standard: advisor = this.GetBestStandardCharacter(); break;
					case AdvisorType.Wider: advisor = this.GetBestWiderCharacter(); break;
					case AdvisorType.Role: advisor = this.GetBestRoleCharacter(tutorialUpdate.Role); break;
				}
				if (advisor != null) { update.AddRelatedCharacter(advisor, "Advisor"); }

				update.AddRelatedCharacter(this.Game.PlayerCharacter, "PlayerCharacter");

				try { this.AddParameters(update); }
				catch (Exception e) { Log.Error("Error while adding custom parameters to tutorial update " + this.GetType().Name + "/" + tutorialUpdate.UpdateName, e); }

				this.Game.Events.CloseUpdate(update);
			}
		}

		/// <summary>
		/// Tries the spouse first, then the council, then adult living house members other than the
		/// player, and takes the first tier that yields anyone. Within a tier the lowest kin
		/// distance wins, and ties keep the earlier character because the test is strict. For
		/// example, qualifying council members at distances 3 and 1 yield the one at 1. Returns
		/// null when nobody qualifies.
		/// </summary>
		private Character GetBestStandardCharacter()
		{
			Character playerCharacter = this.Game.PlayerCharacter;
			Character spouse = this.PersonalDom.GetSpouse(playerCharacter);
			if (spouse != null && this.RelationshipsDom.GetApprovalTowards(spouse, playerCharacter) > MinApprovalForAdvisor)
			{
				return spouse;
			}

			House h = this.Game.PlayerHouse;
			
			Character closestCouncilMember = null;
			int closestCouncilMemberDist = int.MaxValue;
			foreach (Character c in this.RolesDom.GetCouncilMembers(h))
			{
				if (this.ExceptionList.Contains(c)) { continue; }

				if (this.RelationshipsDom.GetApprovalTowards(c, playerCharacter) > MinApprovalForAdvisor)
				{
					int kinDist = this.KinshipDom.GetKinDistanceBetween(playerCharacter, c);
					if (kinDist < closestCouncilMemberDist)
					{
						closestCouncilMember = c;
						closestCouncilMemberDist = kinDist;
					}
				}
			}
			if (closestCouncilMember != null) { return closestCouncilMember; }
			
			Character closestCharacter = null;
			// closestCouncilMemberDist is still int.MaxValue here, since any council pick has
			// already returned above, so this tier starts fresh.
			foreach (Character c in h.LivingMemberList)
			{
				if (c == playerCharacter) { continue; }
				if (!c.IsAdult()) { continue; }
				if (this.ExceptionList.Contains(c)) { continue; }

				if (this.RelationshipsDom.GetApprovalTowards(c, playerCharacter) > MinApprovalForAdvisor)
				{
					int kinDist = this.KinshipDom.GetKinDistanceBetween(playerCharacter, c);
					if (kinDist < closestCouncilMemberDist)
					{
						closestCharacter = c;
						closestCouncilMemberDist = kinDist;
					}
				}
			}
			if (closestCharacter != null) { return closestCharacter; }

			return null;
		}

		/// <summary>
		/// Uses the holder of the given role if that character is not excluded and approves enough;
		/// otherwise falls back to the standard search.
		/// </summary>
		private Character GetBestRoleCharacter(HouseRole role)
		{
			Character playerCharacter = this.Game.PlayerCharacter;
			House h = this.Game.PlayerHouse;
			
			Character fromRole = this.RolesDom.GetCouncilMember(h, role);
			if (fromRole != null &&
				!this.ExceptionList.Contains(fromRole) &&
				this.RelationshipsDom.GetApprovalTowards(fromRole, playerCharacter) > MinApprovalForAdvisor)
			{
				return fromRole;
			}

			return GetBestStandardCharacter();
		}

		/// <summary>
		/// Extends the standard search when it finds nobody. It next tries heads of other houses
		/// living in the player house's home system, then rulers of faction systems not ruled by
		/// the player's house, ranking each tier by kin distance.
		/// </summary>
		private Character GetBestWiderCharacter()
		{
			Character c = this.GetBestStandardCharacter();
			if (c != null) { return c; }

			Character playerCharacter = this.Game.PlayerCharacter;
			House h = this.Game.PlayerHouse;
			
			Character closestResident = null;
			int closestResidentDist = int.MaxValue;
			foreach (House dependantH in h.HomeSystem.ResidentHouseList)
			{
				if (dependantH == h) { continue; }
				
				Character currHead = dependantH.GetCurrentHead();
				if (currHead != null)
				{
					if (this.ExceptionList.Contains(currHead)) { continue; }

					if (this.RelationshipsDom.GetApprovalTowards(currHead, playerCharacter) > MinApprovalForAdvisor)
					{
						int kinDist = this.KinshipDom.GetKinDistanceBetween(playerCharacter, currHead);
						if (kinDist < closestResidentDist)
						{
							closestResident = currHead;
							closestResidentDist = kinDist;
						}
					}
				}
			}
			if (closestResident != null) { return closestResident; }

			// closestResidentDist is still int.MaxValue here, because any resident pick has
			// already returned above.
			Character closestRuler = null;
			foreach (StarSystem system in h.GetFaction().SystemList)
			{
				if (system.RulingHouse != h) // standard chain
				{
					Character currRuler = system.GetCurrentRuler();
					if (currRuler != null)
					{
						if (this.ExceptionList.Contains(currRuler)) { continue; }

						if (this.RelationshipsDom.GetApprovalTowards(currRuler, playerCharacter) > MinApprovalForAdvisor)
						{
							int kinDist = this.KinshipDom.GetKinDistanceBetween(playerCharacter, currRuler);
							if (kinDist < closestResidentDist)
							{
								closestRuler = currRuler;
								closestResidentDist = kinDist;
							}
						}
					}
				}
			}
			if (closestRuler != null) { return closestRuler; }

			return null;
		}
		#endregion
	}
}
