/*
 * A config bundle element that lets a mod supply extra names for one name category from a text
 * file in its folder. The editor shows a category selector and a .txt file picker. OnLoad records
 * the mod that owns the loading pack, and GetNames later searches that mod's directory tree for
 * the chosen file name and returns the lines Parameters.LoadStringList reads from it. A failure
 * while finding or reading the file is logged and gives an empty list instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using log4net;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Config;

namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Names
{
    /// <summary>
    /// Each ConfigBundle can contain one <see cref="NameListElement"/> for each <see cref="NameCategory"/>
    /// </summary>
    internal class NameListElement : StoryParentNode, IConfigBundleElement
    {
        public NameListElement()
            : base(null, null)
        {
            HelpInfo = "Allows you to add names that will be used when generating new entities in the \r\n" +
                       "game. \r\n" +
                       "\r\n" +
                       "If you also want to stop the game from using its default names, so that only\r\n" +
                       "the names you add are used, add an 'Ignore Creatable Element' to this config\r\n" +
                       "bundle, using the following creatable name:\r\n" +
                       "- 'CoreNames.MaleCharacterFirstNames' to suppress the default first names for male characters\r\n" +
                       "- 'CoreNames.FemaleCharacterFirstNames' to suppress the default first names for female characters\r\n" +
                       "- 'CoreNames.CharacterLastNames' to suppress the default last names for characters\r\n" +
                       "- 'CoreNames.StarSystemNames' to suppress the default star system names\r\n" +
                       "- 'CoreNames.FactionNames' to suppress the default faction names\r\n" +
                       "\r\n" +
                       "Note that if not enough names are added (for example, if you haven't added\r\n" +
                       "enough star system names to populate the galaxy), the game will ignore the\r\n" +
                       "instruction to suppress the default name set.";
            AddFixedChild(CategorySelector = new StoryEnumSelectionNode<NameCategory>("Category"
                , "Choose the category of names this list applies to"));
            AddFixedChild(FilenameNode = new StoryFilenameNode("Filename"
                , "Put your names inside a .txt file inside the mod folder, and then select the\r\n" +
                  "file using this dropdown.\r\n" +
                  "\r\n" +
                  "Except for faction names, each line of the file will be treated as a separate \r\n" +
                  "name. For faction names, each line should have the following format:\r\n" +
                  "\r\n" +
                  "KEY;NAME;GENDER\r\n" +
                  "\r\n" +
                  "KEY is a unique key that identifies the name\r\n" +
                  "NAME is the name itself. Note that you can use {FounderLastName} within the \r\n" +
                  "name to adapt the name to the ruler that initially founds it. When the game is\r\n" +
                  "running in English, the article 'the' is expected as part of the name. When the\r\n" +
                  "game is running in German, the article will be applied by the game where \r\n" +
                  "relevant.\r\n" +
                  "GENDER can be one of N,F,or M. It is only relevant when the game is running in \r\n" +
                  "German, and lets the game choose the the right articles in the text. It can be\r\n" +
                  "ommitted.\r\n" +
                  "\r\n" +
                  "e.g. FEDERATION;the {FounderLastName} Federation;N\r\n" +
                  "e.g. MORLOCKS;the Empire of the Morlocks"
                , "txt"));
        }

        /// <summary>
        /// One logger shared by all instances; it is used only when loading a name file fails.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(NameListElement));
        private readonly StoryEnumSelectionNode<NameCategory> CategorySelector;
        private readonly StoryFilenameNode FilenameNode;
        /// <summary>
        /// Stays null until OnLoad gets a non-null pack, and while it is null GetNames returns no
        /// names.
        /// </summary>
        private Mod ContainingMod;

        public NameCategory Category
        {
            get { return CategorySelector.GetSelectedItem(); }
        }

        protected override void OnLoad(CreatorPack creatorPack)
        {
            base.OnLoad(creatorPack);
            // A null pack leaves any earlier ContainingMod in place.
            if (creatorPack != null)
            {
                ContainingMod = creatorPack.Mod;
            }
        }

        public List<string> GetNames()
        {
            List<string> nameSet = new List<string>();
            try
            {
                if (ContainingMod != null)
                {
                    // ContainingMod.Path is treated as the mod's root folder; if that folder does
                    // not exist, the result is an empty list.
                    DirectoryInfo dir = new DirectoryInfo(ContainingMod.Path);
                    if (dir.Exists)
                    {
                        // The search covers all subfolders, so the file may sit anywhere inside
                        // the mod; when several files match, only the first one returned is read.
                        FileInfo[] file = dir.GetFiles(FilenameNode.Filename, SearchOption.AllDirectories);
                        if (file.Length > 0)
                        {
                            // The lines are added exactly as LoadStringList returns them; no
                            // parsing by category, such as splitting faction lines, happens here.
                            nameSet.AddRange(Parameters.LoadStringList(file[0].FullName));
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Errors are logged rather than rethrown, and since AddRange is the last step
                // inside the try, a failure returns an empty list.
                Log.Error("Exception while trying to load name list file", exc);
            }
            return nameSet;
        }
    }
}
