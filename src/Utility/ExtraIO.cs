using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace Telmetra.StarDynasties.Engine.Utility
{
    public static class ExtraIO
    {
        /// <summary>
        /// Performs a file operation on a file in the given directory that matches the regex pattern for its filename.
        /// </summary>
        public static void FileOperation(string path, string regexFilenameMatchPattern, Action<string> fileOperation)
        {
            // The pattern is matched against the full path returned by GetFiles, not only the file
            // name. The search covers the top directory only.
            foreach (var filepath in Directory.GetFiles(path).Where(n => Regex.IsMatch(n, regexFilenameMatchPattern)))
            {
                fileOperation(filepath);
            }
        }
    }
}
