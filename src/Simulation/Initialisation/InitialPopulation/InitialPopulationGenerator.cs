/*
 * Builds the starting dynasties as lightweight records and then turns them into game characters.
 * Every colonized system gets one house record, Leading for a capital and Ruling otherwise. Each
 * house gets a founding riarch with a few children. A random loop then marries those children,
 * either to children of nearby houses or to generated spouses, and adds grandchildren until the
 * houses are closed. Ages are calculated on the finished records. MapToGalaxy then creates the
 * characters so that parents exist before their children and both spouses exist before the
 * marriage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Appearance.Components;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Initialisation.InitialPopulation {

	#region Declaration

	internal class InitialPopulationGenerator {
		#region Internal fields

		private readonly Game Game;
		private readonly CoreDom CoreDom;
		private readonly PersonalDom PersonalDom;
		private readonly AgeCalculation AgeCalculation;

		#endregion

		#region Constructor

		public InitialPopulationGenerator(Game game) {
			Game = game;
			CoreDom = Game.Domains.Get<CoreDom>();
			PersonalDom = Game.Domains.Get<PersonalDom>();
			AgeCalculation = new AgeCalculation(Game);
		}

		#endregion

		#region Methods

			#region Public methods

		public void Generate() {
			using (var houseList = PooledList<HouseRecord>.Get(Game.Galaxy.AllStarSystemList.Count * 4)) {
				GenerateRulingHouses(houseList);
				GenerateRiarchAndChildren(houseList);
				

				// Working copy holding the houses that are still open; houses leave it as they
				// fill, while houseList keeps all of them for the age and mapping steps.
				using(var openList = PooledListHelper.ToPooledList(houseList)) {
					while (openList.Count>0) {
						var houseRecord = openList[Game.Random.Next(openList.Count)];
						// First priority is marrying an unmarried child of the riarch. Only when
						// every child is married does the house add a grandchild or a spouse for
						// one; if neither is possible, it is closed.
						var unmarriedChild = GetUnmarriedChild(houseRecord.Riarch);
						if (unmarriedChild!=null) {
							FindOrGeneratePartner(openList, houseRecord, unmarriedChild);
							GenerateSecondChildren(unmarriedChild);
						} else if(!AddSecondGenCharacter(houseRecord)) {
							openList.Remove(houseRecord);
						}
						
						int minSize, maxSize;
						InitialPopulationParams.GetHouseSizeRange(houseRecord.HouseType, out minSize, out maxSize);
						// Closes the house at random once it exceeds its minimum size, and always
						// once it reaches the maximum. For a Ruling house (7 to 9), 8 members
						// close it with probability (8-7+1)/(9-7+1) = 2/3 and 9 members close it
						// for certain.
						if (houseRecord.MemberList.Count > minSize) {
							if (houseRecord.MemberList.Count == maxSize ||
							    (float)Game.Random.NextDouble()<(float)(houseRecord.MemberList.Count-minSize+1)/(float)(maxSize-minSize+1))
								openList.Remove(houseRecord);
						}
					}
				}

				AgeCalculation.CalculateAges(houseList);

				MapToGalaxy(houseList);
			}
		}

			#endregion

			#region Private methods

		/// <summary>
		/// Repeated passes over every record. A character is created only once each of its existing
		/// parents has a character, and, when both parents exist, only if they are already married
		/// to each other. A record leaves the list once it has a character and either has no spouse
		/// or has been married to its spouse.
		/// </summary>
		private void MapToGalaxy(PooledList<HouseRecord> houseList) {
			using(var charList = PooledList<CharRecord>.Get(houseList.Count*13)) {
				for (var i = 0; i < houseList.Count; i++) {
					charList.AddFromList(houseList[i].MemberList);
				}
				while (charList.Count>0) {
					for (var i = 0; i < charList.Count; i++) {
						if (charList[i].ActualCharacter==null) {
							if (charList[i].Father==null || charList[i].Father.ActualCharacter!=null) {
								if (charList[i].Mother == null || charList[i].Mother.ActualCharacter != null) {
									var father = charList[i].Father==null ? null : charList[i].Father.ActualCharacter;
									var mother = charList[i].Mother==null ? null : charList[i].Mother.ActualCharacter;
									if (father==null || mother==null || PersonalDom.GetSpouse(father)==mother) {
										// The birth time is the current tick minus the age in
										// ticks, plus one, keeping the current sub-tick.
										var birthTime = new WorldTime(Game.Galaxy.CurrentTime.Tick - TimeDom.YearsToTicks(charList[i].Age)+1, Game.Galaxy.CurrentTime.SubTick);

										// The house head reuses the house's existing legal head
										// character and resets it, instead of creating a new
										// character.
										if (charList[i].House.Head == charList[i]) {
											charList[i].ActualCharacter = charList[i].House.ActualHouse.LegalHead;
											charList[i].ActualCharacter.Reset(birthTime, charList[i].Sex, father, mother, charList[i].ActualCharacter.LastName, null);
											charList[i].ActualCharacter.Get<AppearanceComponent>().OnCreate();

										} else {
											charList[i].ActualCharacter = CoreDom.NodeChanges.CreateCharacter(birthTime, charList[i].Sex, father, mother, charList[i].House.ActualHouse);
											
											// The riarch takes the legal head's last name; other
											// children take the last name of whichever parent is
											// the dominant spouse.
											if (charList[i] == charList[i].House.Riarch) {
												charList[i].ActualCharacter.SetLastName(charList[i].House.ActualHouse.LegalHead.LastName);
											} else if (charList[i].Father != null && charList[i].Father.IsDominantSpouse) {
												charList[i].ActualCharacter.SetLastName(charList[i].Father.ActualCharacter.LastName);
											} else if (charList[i].Mother != null && charList[i].Mother.IsDominantSpouse) {
												charList[i].ActualCharacter.SetLastName(charList[i].Mother.ActualCharacter.LastName);
											}											
										}
									}
								}
							}
						}

						if (charList[i].ActualCharacter != null) {
							if (charList[i].Spouse==null) {
								charList.RemoveAt(i);
								i--;
							} else if(charList[i].Spouse.ActualCharacter!=null) {
								if (PersonalDom.GetSpouse(charList[i].ActualCharacter)==null) {
									PersonalDom.Marry(charList[i].ActualCharacter, charList[i].Spouse.ActualCharacter);
									// On marriage the non-dominant spouse takes the dominant
									// spouse's last name.
									if (charList[i].IsDominantSpouse) {
										charList[i].Spouse.ActualCharacter.SetLastName(charList[i].ActualCharacter.LastName);
									} else {
										charList[i].ActualCharacter.SetLastName(charList[i].Spouse.ActualCharacter.LastName);
									}
								}
								charList.RemoveAt(i);
								i--;
							}
						}
					}
				}
			}

			// Kinship distances are set only after all parentage and marriages exist.
			Game.Domains.Get<KinshipDom>().SetDistancesOnLoad();
		}



		/// <summary>
		/// Adds one grandchild under a random first-generation member with fewer than 3 children,
		/// using that couple's male member as father. If there is no such host, it generates a
		/// spouse for a random unmarried grandchild. Returns false when neither step is possible.
		/// </summary>
		private bool AddSecondGenCharacter(HouseRecord house) {
			using (var possibleHosts = PooledList<CharRecord>.Get(house.MemberList.Count)) {
				for (var i = 0; i < house.MemberList.Count; i++) {
					var charRecord = house.MemberList[i];
					if (charRecord.Generation == 1 && charRecord.ChildList.Count < 3)
						possibleHosts.Add(charRecord);
				}

				if (possibleHosts.Count>0) {
					var host =possibleHosts[Game.Random.Next(possibleHosts.Count)];
					var parent = host.Sex == BiologicalSex.Male ? host : host.Spouse;
					
					var newChild = CharRecord.Get(Game.Random.Next(2) == 0 ? BiologicalSex.Male : BiologicalSex.Female, 2, parent, parent.Spouse);
					newChild.House = house;
					house.AddMember(newChild);
				} else {
					using (var grandChildren = PooledList<CharRecord>.Get(house.MemberList.Count)) {
						for (int i = 0; i < house.MemberList.Count; i++) {
							if (house.MemberList[i].Generation ==2 && house.MemberList[i].Spouse==null) {
								grandChildren.Add(house.MemberList[i]);
							}
						}
						if (grandChildren.Count == 0)
							return false;

						GenerateCharAsSpouse(grandChildren[Game.Random.Next(grandChildren.Count)]);
					}
				}
			}

			return true;
		}

		private void GenerateSecondChildren(CharRecord parent) {
			var house =parent.House;
			int minSize, maxSize;
			InitialPopulationParams.GetHouseSizeRange(house.HouseType, out minSize, out maxSize);
			// For a Leading house (maximum 13) that already has 11 members, this gives Math.Min(3,
			// 2) = 2, so 0, 1 or 2 children are added.
			int numOfChildren = Math.Min(3, maxSize - house.MemberList.Count);
			if (numOfChildren>0) {
				var father = parent.Sex == BiologicalSex.Male ? parent : parent.Spouse;
				var numOfSecondChildren = Game.Random.Next(numOfChildren + 1);
				for (int i = 0; i < numOfSecondChildren; i++) {
					var child = CharRecord.Get(Game.Random.Next(2) == 0 ? BiologicalSex.Male : BiologicalSex.Female, 2, father, father.Spouse);
					child.House = house;
					house.AddMember(child);
				}
			}
		}

		/// <summary>
		/// Finds a spouse of the opposite sex. One random draw is checked against the house type's
		/// thresholds, Leading first and then Ruling, and the search falls back to a generated
		/// spouse. For a Ruling house, a draw of 0.05 tries Leading and then Ruling, 0.3 tries only
		/// Ruling, and 0.7 generates a spouse.
		/// </summary>
		private CharRecord FindOrGeneratePartner(PooledList<HouseRecord> openList, HouseRecord house, CharRecord unmarriedChild) {
			CharRecord spouse;
			HouseRecord extraHouse = null;
			var gender = unmarriedChild.Sex == BiologicalSex.Male ? BiologicalSex.Female : BiologicalSex.Male;

			float probNoble, probRuling, probLeading;
			InitialPopulationParams.GetProbMarry(house.HouseType, out probNoble, out probRuling, out probLeading);

			var prob = (float) Game.Random.NextDouble();
			
			if (prob < probLeading) {
				extraHouse = GetNearbyHouse(openList, house, HouseType.Leading, gender);
			}
			if (extraHouse == null && prob < probRuling + probLeading) {
				extraHouse = GetNearbyHouse(openList, house, HouseType.Ruling, gender);
			}

			if (extraHouse!=null) {
				using (var availableChildren = PooledList<CharRecord>.Get(extraHouse.Riarch.ChildList.Count)) {
					// Index 0 is skipped, so a riarch's first child is never taken as a spouse for
					// another house.
					for (int i = 1; i < extraHouse.Riarch.ChildList.Count; i++) {
						if (extraHouse.Riarch.ChildList[i].Spouse==null && extraHouse.Riarch.ChildList[i].Sex == gender) {
							availableChildren.Add(extraHouse.Riarch.ChildList[i]);
						}
					}
					spouse =availableChildren[Game.Random.Next(availableChildren.Count)];
					spouse.Spouse = unmarriedChild;
					unmarriedChild.Spouse = spouse;

					var ageIndexHouse = house.Riarch.ChildList.IndexOf(unmarriedChild);
					var ageIndexExtraHouse = extraHouse.Riarch.ChildList.IndexOf(spouse);
					// The spouse with the lower index in its riarch's ChildList stays in its house
					// and becomes dominant, and the other spouse moves to that house. On equal
					// indexes, the house whose HouseType compares greater keeps its member.
					if (ageIndexHouse < ageIndexExtraHouse || (ageIndexHouse == ageIndexExtraHouse && house.HouseType > extraHouse.HouseType)) {
						extraHouse.RemoveMember(spouse);
						house.AddMember(spouse);
						spouse.House = house;
						unmarriedChild.IsDominantSpouse = true;
						spouse.IsDominantSpouse = false;
					} else {
						house.RemoveMember(unmarriedChild);
						extraHouse.AddMember(unmarriedChild);
						unmarriedChild.House = extraHouse;
						unmarriedChild.IsDominantSpouse = false;
						spouse.IsDominantSpouse = true;
					}
				}
			} else {
				spouse = GenerateCharAsSpouse(unmarriedChild);
			}

			return spouse;
		}

		/// <summary>
		/// Creates a parentless spouse of the opposite sex and the same generation inside the
		/// character's house, with the character as the dominant spouse.
		/// </summary>
		private static CharRecord GenerateCharAsSpouse(CharRecord character) {
			var spouse = CharRecord.Get(character.Sex == BiologicalSex.Female ? BiologicalSex.Male : BiologicalSex.Female, character.Generation, null, null);
			spouse.Spouse = character;
			character.Spouse = spouse;
			character.House.AddMember(spouse);
			spouse.House = character.House;
			character.IsDominantSpouse = true;
			spouse.IsDominantSpouse = false;
			return spouse;
		}

		/// <summary>
		/// Candidates are other open houses of the wanted type that are within a third of
		/// MaxStepDistance and have an unmarried child of the wanted sex beyond index 0. Closeness
		/// is weighted heavily: a distance of 0 weighs 1, while a quarter of MaxStepDistance weighs
		/// 0.75^10, about 0.056. Returns null when no house qualifies.
		/// </summary>
		private HouseRecord GetNearbyHouse(PooledList<HouseRecord> openList, HouseRecord house, HouseType houseType, BiologicalSex availableSex) {
			HouseRecord extraHouse = null;
			using (var houseList = PooledList<HouseRecord>.Get(openList.Count))
			using (var weights = PooledList<double>.Get(openList.Count)) {
				for (int i = 0; i < openList.Count; i++) {
					if (openList[i]!=house && openList[i].HouseType==houseType) {
						var distance = house.HomeSystem.GetStepDistance(openList[i].HomeSystem);
						if (distance < StarSystem.MaxStepDistance/3) {
							bool eligible = false;
							for (int j = 1; j < openList[i].Riarch.ChildList.Count; j++) {
								if (openList[i].Riarch.ChildList[j].Spouse == null && openList[i].Riarch.ChildList[j].Sex==availableSex) {
									eligible = true;
									break;
								}
							}

							if (eligible) {
								houseList.Add(openList[i]);
								weights.Add(Math.Pow((float)(StarSystem.MaxStepDistance - distance) / StarSystem.MaxStepDistance, 10));
							}
						}
					}
				}
				if (houseList.Count>0) {
					extraHouse = Game.Probability.WeightedOutcome(weights, houseList);
				}
			}
			return extraHouse;
		}

		/// <summary>
		/// Prefers the first child when it is unmarried, otherwise picks a random unmarried child,
		/// and returns null when all are married. Every riarch has at least two children, so index
		/// 0 exists.
		/// </summary>
		private CharRecord GetUnmarriedChild(CharRecord riarch) {
			var child = riarch.ChildList[0].Spouse == null ? riarch.ChildList[0] : null;
			if(child==null)
				using (var availableChildren = PooledList<CharRecord>.Get(riarch.ChildList.Count)) {
					for (int i = 0; i < riarch.ChildList.Count; i++) {
						if (riarch.ChildList[i].Spouse == null) {
							availableChildren.Add(riarch.ChildList[i]);
						}
					}
					if (availableChildren.Count > 0) {
						child = availableChildren[Game.Random.Next(availableChildren.Count)];
					}
				}

			return child;
		}

		private void GenerateRiarchAndChildren(PooledList<HouseRecord> houseList) {
			for (int i = 0; i < houseList.Count; i++) {
				var riarch = CharRecord.Get(Game.Random.Next(2) == 0 ? BiologicalSex.Male : BiologicalSex.Female, 0, null, null);
				houseList[i].AddMember(riarch);
				riarch.House = houseList[i];

				// Random.Next's upper bound is exclusive, so this gives Next(3) + 2, meaning 2 to
				// 4 children.
				int numOfChildren = Game.Random.Next(InitialPopulationParams.MaxFirstGenChildren - InitialPopulationParams.MinFirstGenChildren) +
				                    InitialPopulationParams.MinFirstGenChildren;
				for (int j = 0; j < numOfChildren; j++) {
					// A child records only the riarch as a parent, as father or mother according
					// to the riarch's sex.
					var child = CharRecord.Get(Game.Random.Next(2) == 0 ? BiologicalSex.Male : BiologicalSex.Female, 1, riarch.Sex == BiologicalSex.Male ? riarch : null,
					                           riarch.Sex == BiologicalSex.Female ? riarch : null);
					houseList[i].AddMember(child);
					child.House = houseList[i];
				}
			}
		}

		private void GenerateRulingHouses(PooledList<HouseRecord> houseList) {
			for (int i = 0; i < Game.Galaxy.AllStarSystemList.Count; i++) {
				var system = Game.Galaxy.AllStarSystemList[i];
				if (system.IsColonized) {
					// A capital system's house is Leading, and every other colonized system's
					// house is Ruling.
					houseList.Add(HouseRecord.Get(system, system.RulingHouse, system.IsCapitalSystem() ? HouseType.Leading : HouseType.Ruling));
				}
			}
		}

			#endregion

		#endregion
	}

	#endregion
}
