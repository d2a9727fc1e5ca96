/*
 * Drives the content editor as the front end does, reaching each editable value by walking a
 * createable's node tree with Walk and matching on a node's type or name. CreatorTests saves and
 * reloads a pack, and adds and then deletes a mod folder. CreatorRuleTests runs on the Game
 * collection's shared game and builds story events whose filters, descriptions and effects it
 * checks against characters and systems found in that game.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.MurderSys;
using Telmetra.StarDynasties.Engine.Punishment;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Creator.Filters;
using Telmetra.StarDynasties.Engine.Simulation.Installations;
using Telmetra.StarDynasties.Engine.Simulation.OpinionSys.Creator;
using Xunit;

namespace Engine.Tests
{
    /// <summary>
    /// The content editor and the mod library as the front end calls them.
    /// </summary>
    public class CreatorTests
    {
        /// <summary>
        /// Yields the tree depth first in pre-order: a node, then the whole subtree of each child
        /// by index. A node that is not an IEditorParentNode yields only itself. The iterator is
        /// lazy, so First stops at its match.
        /// </summary>
        internal static IEnumerable<IEditorNode> Walk(IEditorNode node)
        {
            yield return node;
            var parent = node as IEditorParentNode;
            if (parent != null)
                for (int i = 0; i < parent.NumChildren; i++)
                    foreach (var child in Walk(parent.GetChild(i)))
                        yield return child;
        }

        static IEditorStringPropertyNode Title(ICreateable story)
        {
            // First throws when the tree has no string property named Title.
            return Walk(story).OfType<IEditorStringPropertyNode>().First(n => n.Name == "Title");
        }

        [Fact]
        public void AStoryEventSavedInAPackLoadsBackWithItsText()
        {
            // A folder with a unique name keeps runs apart. The pack's name comes from the file
            // name, as the assert on loaded.Name shows.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "engine-tests-" + Guid.NewGuid())).FullName;
            var file = Path.Combine(folder, "Frontier.xml");
            var pack = CreatorHelper.CreateNew();
            var type = pack.GetCreateableTypes().First(t => t.Contains("Player Character"));
            var story = pack.CreateNew(type);

            // The test takes a null result to mean the text was accepted.
            Assert.Null(Title(story).SetValue("A stranger at the gate"));
            pack.Save(file);
            var loaded = CreatorHelper.Load(file);

            Assert.Equal("Frontier", loaded.Name);
            var again = Assert.Single(loaded.GetCreatables());
            Assert.Equal(story.CreateableName, again.CreateableName);
            Assert.Equal("A stranger at the gate", Title(again).GetValue());
            // Saving also writes a CSV beside the XML, named after it, that holds the story text.
            Assert.Contains("A stranger at the gate", File.ReadAllText(Path.Combine(folder, "Frontier.csv")));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void AModFolderIsReadByTheLibraryAndDeleted()
        {
            // A unique subfolder of the mods path keeps the test from matching an installed mod.
            // The mod.xml file gives the mod its name and the staging ID by which GetMod finds it.
            var folder = Path.Combine(ModLibrary.RelativeModsPath, "Tests" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "mod.xml"), "<CreatorPackCollection><Name>Frontier Tales</Name><StagingID>tests-frontier</StagingID><SavedOnGameVersion>0.8.1.0</SavedOnGameVersion></CreatorPackCollection>");

            // The library is told to reload so the next read sees the new folder, and the mod list
            // is disposable, so it is read inside using blocks.
            ModLibrary.ReloadLibraryLazy();
            using (var mods = ModLibrary.GetMods())
                Assert.Contains(mods, m => m.Name == "Frontier Tales");
            var mod = ModLibrary.GetMod("tests-frontier");
            // The saved-on version in mod.xml does not match the running game, while the Core mod
            // does.
            Assert.False(mod.IsMatchingVersion);
            Assert.True(ModLibrary.GetMod("Core").IsMatchingVersion);
            var setup = new ModSetup();
            setup.Add(mod);
            Assert.True(setup.IsUsingMoreThanCore);

            ModLibrary.DeleteMod(mod);
            // Deleting the mod removes its folder from disk and drops it from the list the library
            // returns afterwards.
            Assert.False(Directory.Exists(folder));
            using (var mods = ModLibrary.GetMods())
                Assert.DoesNotContain(mods, m => m.StagingID == "tests-frontier");
        }

    }

    /// <summary>The rules of the filters a story event's context rests on, and what its effects do and say, on the shared game.</summary>
    [Collection("Game")]
    public class CreatorRuleTests
    {
        readonly GameFixture Fixture;

        public CreatorRuleTests(GameFixture fixture)
        {
            Fixture = fixture;
        }

        [Fact]
        public void ARangeFilterPassesValuesOnBothBoundsAndNoneOutside()
        {
            var game = Fixture.Game;
            var opinions = game.Domains.Get<Telmetra.StarDynasties.Engine.OpinionSys.OpinionDom>();
            // A character whose value lies inside the property's range of -100 to 100.
            var pc = game.Galaxy.AllCharacterList.First(c => System.Math.Abs(opinions.GetGeneralOpinion(c)) < 0.99f);
            var filter = new NumericPropertyBetweenFilter<Character>(new GeneralOpinionProperty());
            // SetRefs hands the filter the game before the filter is used.
            filter.SetRefs(null, game);
            var range = CreatorTests.Walk(filter).OfType<IEditorNumberPairPropertyNode>().First();
            // Opinion is scaled by 100 into the property's range. An opinion of 0.25 gives 25, so
            // bounds of 25 and 25 must pass and bounds of 26 and 27 must fail, which shows that
            // both bounds are inclusive.
            var opinion = opinions.GetGeneralOpinion(pc) * 100;

            range.SetValueX(opinion);
            range.SetValueY(opinion);
            Assert.True(filter.PassesFilter(pc));
            range.SetValueX(opinion + 1);
            range.SetValueY(opinion + 2);
            Assert.False(filter.PassesFilter(pc));
        }

        [Fact]
        public void AnHonorConsequenceFilterSeesTheCrimeAMurderAttemptWouldBringItsKiller()
        {
            var game = Fixture.Game;
            var story = CreatorHelper.CreateNew().CreateNew("Story Event Related To Character");
            // The indices are positions in this story type's editor tree. Child 3 is the context
            // list, and inside the context, child 1 holds at its index 3 the list that the honor
            // filter is added to.
            var context = (IEditorCollectionNode)((IEditorParentNode)story).GetChild(3);
            context.AddChild("Secret Matcher");
            ((IEditorCollectionNode)((IEditorParentNode)context.GetChild(1)).GetChild(3)).AddChild("In Range - Honor Consequence Of Secret");
            ((Storylet)story).SetRefs((Storylet)story, game);
            var filter = CreatorTests.Walk(story).OfType<NumericPropertyBetweenFilter<Secret>>().Single();
            var range = CreatorTests.Walk(filter).OfType<IEditorNumberPairPropertyNode>().First();
            var killer = game.Galaxy.AllCharacterList.First(c => c.IsAlive() && c.IsAdult());
            var victim = game.Galaxy.AllCharacterList.First(c => c.IsAlive() && c.House != killer.House);
            var attempt = new MurderAttempt(game, killer, victim);
            CreatorTests.Walk(story).OfType<RelatedCharacter>().Single().Entity = killer;
            // A living victim makes the reveal an attempted-murder crime of the killer's.
            var tokens = game.Domains.Get<MurderDom>().AttemptedMurderCrime.GetOutcomes(killer, victim).Sum(o => -o.Strength);

            // The token count is the sum of the negated outcome strengths. Outcomes of strength -2
            // and -1 give 3, so bounds of 3 and 3 must pass and bounds of 4 and 4 must not.
            range.SetValueX(tokens);
            range.SetValueY(tokens);
            Assert.True(tokens >= 1);
            Assert.True(filter.PassesFilter(attempt));
            range.SetValueX(tokens + 1);
            range.SetValueY(tokens + 1);
            Assert.False(filter.PassesFilter(attempt));
        }

        /// <summary>A new story of the given type on the shared game, played by the player on the target, with the given effect added.</summary>
        StoryNodeEffect AddEffect<T>(string storyType, string effectType, T target) where T : class
        {
            // Each call builds a fresh pack, so the effects of one test do not pile up in another
            // test's story.
            var story = CreatorHelper.CreateNew().CreateNew(storyType);
            var effects = CreatorTests.Walk(story).OfType<IEditorCollectionNode>().Single(n => n.Name == "Story Effects");
            effects.AddChild(effectType);
            ((Storylet)story).SetRefs((Storylet)story, Fixture.Game);
            // The first related character is set before the last related T. When T is Character
            // and both are the same node, the target therefore wins.
            CreatorTests.Walk(story).OfType<RelatedEntity<Character>>().First().Entity = Fixture.Game.PlayerCharacter;
            CreatorTests.Walk(story).OfType<RelatedEntity<T>>().Last().Entity = target;
            return (StoryNodeEffect)effects.GetChild(0);
        }

        [Fact]
        public void AnEmotionBlamedOnOthersButTooSmallToChangeOpinionsIsDescribedByItsIntensity()
        {
            var game = Fixture.Game;
            // A ruling head who is not a leader is moved by nothing, so no opinion changes.
            var target = game.Galaxy.AllCharacterList.First(c => c.IsAlive() && c.IsHead() && c.IsRuler() && !c.IsLeader() && c != game.PlayerCharacter);
            var emotion = AddEffect("Story Event As Player Action On Character", "Add Emotion", target);
            // Index 1 of this dropdown, together with the single Responsible Character, tells the
            // emotion whom it affects and whom it blames.
            CreatorTests.Walk(emotion).OfType<IEditorDropdownPropertyNode>().Single(n => n.Name == "Effected Character(s)").SetSelectedIndex(1);
            ((IEditorCollectionNode)CreatorTests.Walk(emotion).Single(n => n.Name == "Blamed Characters")).AddChild("Responsible Character");
            // Two modifiers separated by a semicolon, and a null result from SetValue is taken as
            // the text being accepted.
            Assert.Null(CreatorTests.Walk(emotion).OfType<IEditorStringPropertyNode>().Single(n => n.Name == "Modifiers").SetValue("IsHead--;IsRuler--"));

            // With no opinion change to report, the description falls back to the emotion's
            // intensity.
            Assert.Contains("somewhat pleased", emotion.GetDescriptionScript());
        }

        [Fact]
        public void TheRepairInstallationTaskIsDescribedAsARepair()
        {
            var game = Fixture.Game;
            var home = game.PlayerHouse.HomeSystem;
            var repair = AddEffect("Story Event As Player Action On Star System", "Do Repair Installation Assignment", home);
            CreatorTests.Walk(repair).OfType<IEditorDropdownPropertyNode>().Single(n => n.Name == "Target StarSystem").SetSelectedIndex(0);
            // The first installation of the home system supplies the blueprint ID, so the home
            // system must have at least one installation.
            Assert.Null(CreatorTests.Walk(repair).OfType<IEditorStringPropertyNode>().Single(n => n.Name == "Installation ID").SetValue(home.Get<StarInstallations>().InstallationList[0].BlueprintID));

            Assert.Contains("repair", repair.GetDescriptionScript());
        }

        [Fact]
        public void AHumiliateEffectHumiliatesTheCharacterAndDoesNotTortureThem()
        {
            var game = Fixture.Game;
            var torture = game.Domains.Get<PunishmentDom>().TortureCharacter;
            // The torture check only serves to pick a reachable target: someone located where the
            // player does not rule, whom their ruler may torture.
            var target = game.Galaxy.AllCharacterList.First(c => c.Location != null && c.Location.GetCurrentRuler() != game.PlayerCharacter && torture.CanBeTorturedByRuler(c));
            var humiliate = AddEffect("Story Event As Player Action On Character", "Do Humiliate Character", target);
            CreatorTests.Walk(humiliate).OfType<IEditorDropdownPropertyNode>().Single(n => n.Name == "Character").SetSelectedIndex(1);

            // The effect runs as a queued debug action, so the simulation applies it. RunQueued
            // answers the action's prompts until the debug step reports done.
            Fixture.Player.RunQueued(() => game.Debug.Do(new DebugAction("Humiliate", () => humiliate.Do(null, null))));
            // AppendEmotions fills a fresh list with the target's emotions, and their names tell
            // humiliation apart from pain.
            var emotions = game.Domains.Get<EmotionDom>().AppendEmotions(target, new List<InternalEmotion>()).Select(e => e.Name).ToList();
            Assert.Contains("Punishment.HumiliatedEmotion", emotions);
            Assert.DoesNotContain("Punishment.PainEmotion", emotions);
        }

        [Fact]
        public void ABaronFilterMatchesTheRulersClaimOnTheSystemTheyRule()
        {
            // Living rulers who are not leaders, each judged by the ruling claim on their own home
            // system.
            var rulers = Fixture.Game.Galaxy.AllCharacterList.Where(c => c.IsAlive() && c.IsRuler() && !c.IsLeader()).ToList();
            Func<Character, ClaimStrength> ruling = c => c.Get<CharacterClaims>().GetRulingClaimStrength(c.GetHomeSystem());

            Assert.Contains(rulers, c => ruling(c) == ClaimStrength.Strong);
            Assert.All(rulers, c =>
            {
                // Each filter must pass exactly when the strength is its own: None for upstart,
                // Weak for credible and Strong for rightful.
                Assert.Equal(ruling(c) == ClaimStrength.None, new IsBaronUpstart().PassesFilter(c));
                Assert.Equal(ruling(c) == ClaimStrength.Weak, new IsBaronCredible().PassesFilter(c));
                Assert.Equal(ruling(c) == ClaimStrength.Strong, new IsBaronRightful().PassesFilter(c));
            });
        }
    }
}
