/*
 * Pairs a modifier with a signed impact level and turns lists of such pairs into a scaling factor.
 * Each level maps to one of four float scalings read from Parameters, and None maps to 0. Callers
 * filter impacts to those whose modifier applies to a character, then add their scalings to a base
 * of 1. Display members are forwarded to the wrapped modifier.
 */
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using System;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine
{
    /// <summary>
    /// ModifierImpacts are instantiated by <see cref="ModifierManager.Parse(string)"/>
    /// </summary>
    class ModifierImpact : ITextElement
    {
        /// <summary>
        /// Read once when the type is initialised, so later changes to these parameters are not
        /// picked up.
        /// </summary>
        static float ImpactMajorPositive = Parameters.GetFloat("Feeling.TraitImpact.MajorPositive");
        static float ImpactMinorPositive = Parameters.GetFloat("Feeling.TraitImpact.MinorPositive");
        static float ImpactMajorNegative = Parameters.GetFloat("Feeling.TraitImpact.MajorNegative");
        static float ImpactMinorNegative = Parameters.GetFloat("Feeling.TraitImpact.MinorNegative");

        internal readonly IModifier Modifier;
        public ImpactType Impact { get; private set; }

        /// <summary>
        /// ToString prints the integer value, for example -2 for MajorNegative.
        /// </summary>
        public enum ImpactType
        {
            MajorPositive = 2,
            MinorPositive = 1,
            None = 0,
            MinorNegative = -1,
            MajorNegative = -2
        }

        /// <summary>
        /// Keeps input order; relatedCharacter defaults to null and is passed unchanged to each
        /// modifier's check.
        /// </summary>
        internal static XList<ModifierImpact> FilterModifierImpactsFor(IEnumerable<ModifierImpact> modifierImpacts, Character character, Character relatedCharacter = null)
        {
            XList<ModifierImpact> modifierImpactListForCharacter = new XList<ModifierImpact>();
            foreach (var modifierImpact in modifierImpacts)
            {
                if (modifierImpact.Modifier.HasAttribute(character, relatedCharacter))
                    modifierImpactListForCharacter.Add(modifierImpact);
            }
            return modifierImpactListForCharacter;
        }

        internal static float GetModifierScaling(IList<ModifierImpact> modifierImpactList, Character character, Character relatedCharacter = null)
        {
            // Starts at 1 and adds the scaling of each impact whose modifier applies. For example,
            // scalings 0.5 and -2 give 1 + 0.5 - 2 = -0.5, which is clamped to 0, so the result is
            // never negative.
            float ModifierScaling = 1f;
            for (int i = 0; i < modifierImpactList.Count; i++)
            {
                var impact = modifierImpactList[i];
                if (impact.Modifier.HasAttribute(character, relatedCharacter))
                {
                    ModifierScaling += GetModifierScaling(impact.Impact);
                }
            }
            return Math.Max(0, ModifierScaling);
        }

        internal static float GetMaxModifierScaling(IList<ModifierImpact> modifierImpactList)
        {
            // Upper bound: it ignores whether modifiers apply and adds only positive scalings, so
            // no clamp is needed. For example, scalings 0.5 and -0.25 give 1.5.
            float ModifierScaling = 1f;
            for (int i = 0; i < modifierImpactList.Count; i++)
            {
                var impact = GetModifierScaling(modifierImpactList[i].Impact);
                if (impact > 0)
                    ModifierScaling += impact;
            }
            return ModifierScaling;
        }

        internal static float GetModifierScaling(ImpactType impactType)
        {
            switch(impactType)
            {
                case ImpactType.MajorPositive:
                    return ImpactMajorPositive;
                case ImpactType.MinorPositive:
                    return ImpactMinorPositive;
                case ImpactType.MajorNegative:
                    return ImpactMajorNegative;
                case ImpactType.MinorNegative:
                    return ImpactMinorNegative;
                // None and any undefined enum value scale by 0.
                default:
                    return 0;
            }
        }

        internal ModifierImpact(IModifier feelingModifier, ImpactType impact)
        {
            Modifier = feelingModifier;
            Impact = impact;
        }

        #region ITextElement implementation

        public LazyText SubText
        {
            get { return Modifier.SubText; }
        }

        public string Text
        {
            get { return Modifier.Text; }
        }

        public IImage Image
        {
            get { return Modifier.Image; }
        }

        public object ContextObject
        {
            get {  return Modifier.ContextObject; }
        }

        #endregion

        public override string ToString()
        {
            // The token name followed by the level as an integer; a MajorNegative impact prints
            // its token and then "-(-2)".
            return Modifier.TokenName + "-(" + ((int)Impact).ToString() + ")";
        }

    }
}
