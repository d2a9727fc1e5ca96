using System;

namespace Telmetra.StarDynasties.Engine.Creator
{
    /// <summary>
    /// Used to specify that the class instance's name should be something overriden from its class name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    internal class UseReadableName : Attribute
    {
        /// <summary>
        /// The readable name replaces the class-derived name entirely. Only one such attribute is
        /// allowed per class.
        /// </summary>
        public string Name { get; private set; }

        public UseReadableName(string name)
        {
            Name = name;
        }
    }

    /// <summary>
    /// Used to indicate that a suffix should be removed from a 
    /// type declaration when the readable name is computed.
    /// 
    /// E.g. Specificying a suffix of "Changer" will make
    /// the readable name of "YourTypeChanger" be just "YourType"
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true)]
    internal class FilterSuffixInReadableNames : Attribute
    {
        /// <summary>
        /// Multiple suffix filters are allowed per type, and each one names a suffix to strip.
        /// </summary>
        public string Suffix { get; private set; }

        public FilterSuffixInReadableNames(string suffix)
        {
            Suffix = suffix;
        }
    }
}
