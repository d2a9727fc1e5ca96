/*
 * Decides a character's six facial features (face, eyes, iris colour, eyebrows, nose and mouth)
 * and stores them as persistable properties. The constructor takes up to two parents' data. With
 * both parents, each feature comes from one parent at random or is rerolled, with a small chance.
 * With one parent, each feature is copied or rerolled, with a higher chance. With none, every
 * feature is rolled: shape IDs come from VariantHelper for the given character, and iris colour
 * comes from the weighted IrisColorList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Appearance;

namespace Telmetra.StarDynasties.Engine.Appearance
{
    internal class FacialFeatureData : IPersistable
    {
        /// <summary>
        /// Per-feature reroll chance when both parents are known. Each of the six features tests it
        /// with its own NextFloat draw.
        /// </summary>
        private const float ProbRandomMutation = 0.05f;
        /// <summary>
        /// Higher per-feature reroll chance, used by SetInheritedFeatures. That covers both the
        /// one-parent constructor path and DeheritLinearly.
        /// </summary>
        private const float ProbRandomMutationSingleParent = 0.1f;

        [PersistableProperty]
        public int FaceID { get; private set; }

        [PersistableProperty]
        public int EyesID { get; private set; }

        [PersistableProperty]
        public RGBColor IrisColor { get; private set; }

        [PersistableProperty]
        public int EyebrowsID { get; private set; }

        [PersistableProperty]
        public int NoseID { get; private set; }

        [PersistableProperty]
        public int MouthID { get; private set; }

        /// <summary>
        /// Palette for rolled iris colours. Every entry has weight 1, so all ten are weighted
        /// equally. It is a public mutable static, so a change made elsewhere affects every later
        /// roll.
        /// </summary>
        public static List<Weighted<RGBColor>> IrisColorList;

        static FacialFeatureData()
        {
            IrisColorList = new List<Weighted<RGBColor>>(new[]
            {
                new Weighted<RGBColor>(1f, new RGBColor(144, 188, 194, 255)),
                new Weighted<RGBColor>(1f, new RGBColor(74, 165, 210, 255)),
                new Weighted<RGBColor>(1f, new RGBColor(69, 94, 171, 255)),
                new Weighted<RGBColor>(1f, new RGBColor(160, 147, 72, 255)),
                new Weighted<RGBColor>(1f, new RGBColor(105, 78, 43, 255)),
                new Weighted<RGBColor>(1f, new RGBColor(63, 42, 20, 255)),
                new Weighted<RGBColor>(1f, new RGBColor(113, 147, 58, 255)),
                new Weighted<RGBColor>(1f, new RGBColor(70, 99, 18, 255)),
                new Weighted<RGBColor>(1f, new RGBColor(123, 125, 80, 255)),
                new Weighted<RGBColor>(1f, new RGBColor(83, 83, 52, 255))
            });
        }

        /// <summary>
        /// Either parent may be null, and the branches below choose the rule by which parents are
        /// present. Draws from game.Random happen in a fixed feature order, so reordering the
        /// blocks changes what a given random sequence produces.
        /// </summary>
        public FacialFeatureData(Game game, Character character, FacialFeatureData fatherData, FacialFeatureData motherData)
        {
            if (fatherData != null && motherData != null)
            {
                // A NextFloat below 0.05 rerolls the feature. Otherwise Next(2) picks the father
                // on 0 and the mother on 1, so a feature copies the father with chance 0.95 × 0.5
                // = 0.475.
                if (game.Random.NextFloat() < ProbRandomMutation)
                    FaceID = VariantHelper.GetRandomVariantID(game, character, VariantHelper.AppearanceElementType.Face);
                else
                    FaceID = game.Random.Next(2) == 0 ? fatherData.FaceID : motherData.FaceID;

                if (game.Random.NextFloat() < ProbRandomMutation)
                    EyesID = VariantHelper.GetRandomVariantID(game, character, VariantHelper.AppearanceElementType.Eyes);
                else
                    EyesID = game.Random.Next(2) == 0 ? fatherData.EyesID : motherData.EyesID;

                // Weights are projected in list order, so the index returned by WeightedOutcome
                // lines up with IrisColorList.
                if (game.Random.NextFloat() < ProbRandomMutation)
                    IrisColor = IrisColorList[game.Probability.WeightedOutcome(IrisColorList.Select(c => c.Weight).ToList())].Item;
                else
                    IrisColor = game.Random.Next(2) == 0 ? fatherData.IrisColor : motherData.IrisColor;

                if (game.Random.NextFloat() < ProbRandomMutation)
                    EyebrowsID = VariantHelper.GetRandomVariantID(game, character, VariantHelper.AppearanceElementType.Eyebrows);
                else
                    EyebrowsID = game.Random.Next(2) == 0 ? fatherData.EyebrowsID : motherData.EyebrowsID;

                if (game.Random.NextFloat() < ProbRandomMutation)
                    NoseID = VariantHelper.GetRandomVariantID(game, character, VariantHelper.AppearanceElementType.Nose);
                else
                    NoseID = game.Random.Next(2) == 0 ? fatherData.NoseID : motherData.NoseID;

                if (game.Random.NextFloat() < ProbRandomMutation)
                    MouthID = VariantHelper.GetRandomVariantID(game, character, VariantHelper.AppearanceElementType.Mouth);
                else
                    MouthID = game.Random.Next(2) == 0 ? fatherData.MouthID : motherData.MouthID;
            }
            else if (fatherData != null)
                SetInheritedFeatures(game, character, fatherData);
            else if (motherData != null)
                SetInheritedFeatures(game, character, motherData);
            else
            {
                // With no parent data, every feature is rolled outright and no mutation test is
                // made.
                FaceID = VariantHelper.GetRandomVariantID(game, character, VariantHelper.AppearanceElementType.Face);
                EyesID = VariantHelper.GetRandomVariantID(game, character, VariantHelper.AppearanceElementType.Eyes);
                IrisColor = IrisColorList[game.Probability.WeightedOutcome(IrisColorList.Select(c => c.Weight).ToList())].Item;
                EyebrowsID = VariantHelper.GetRandomVariantID(game, character, VariantHelper.AppearanceElementType.Eyebrows);
                NoseID = VariantHelper.GetRandomVariantID(game, character, VariantHelper.AppearanceElementType.Nose);
                MouthID = VariantHelper.GetRandomVariantID(game, character, VariantHelper.AppearanceElementType.Mouth);
            }
        }

        /// <summary>
        /// Overwrites all six features from a portrait with no random draws. Hair values are loaded
        /// separately by HairData.CopyFrom.
        /// </summary>
        public void CopyFrom(IPortrait portrait)
        {
            FaceID = portrait.FaceID;
            EyesID = portrait.EyesID;
            IrisColor = portrait.IrisColor;
            EyebrowsID = portrait.EyebrowsID;
            NoseID = portrait.NoseID;
            MouthID = portrait.MouthID;
        }

        /// <summary>
        /// Builds this data from an offspring using the single-parent rule. Each feature takes the
        /// offspring's value except on a 0.1 reroll.
        /// </summary>
        public void DeheritLinearly(Game game, Character character, FacialFeatureData offspring)
        {
            SetInheritedFeatures(game, character, offspring);
        }

        /// <summary>
        /// Builds this data from an offspring and a given parent. Each feature the offspring shares
        /// with that parent is rerolled, and each one that differs is copied from the offspring.
        /// For example, offspring NoseID 3 with parent NoseID 3 gives a random nose, while parent
        /// NoseID 5 gives 3. Both arguments are dereferenced unchecked, so neither may be null.
        /// </summary>
        public void DeheritParents(Game game, Character character, FacialFeatureData offspring, FacialFeatureData parent)
        {
            if (offspring.FaceID == parent.FaceID)
                FaceID = VariantHelper.GetRandomVariantID(game, character, VariantHelper.AppearanceElementType.Face);
            else
                FaceID = offspring.FaceID;

            if (offspring.EyesID == parent.EyesID)
                EyesID = VariantHelper.GetRandomVariantID(game, character, VariantHelper.AppearanceElementType.Eyes);
            else
                EyesID = offspring.EyesID;

            if (offspring.IrisColor == parent.IrisColor)
                IrisColor = IrisColorList[game.Probability.WeightedOutcome(IrisColorList.Select(c => c.Weight).ToList())].Item;
            else
                IrisColor = offspring.IrisColor;

            if (offspring.EyebrowsID == parent.EyebrowsID)
                EyebrowsID = VariantHelper.GetRandomVariantID(game, character, VariantHelper.AppearanceElementType.Eyebrows);
            else
                EyebrowsID = offspring.EyebrowsID;

            if (offspring.NoseID == parent.NoseID)
                NoseID = VariantHelper.GetRandomVariantID(game, character, VariantHelper.AppearanceElementType.Nose);
            else
                NoseID = offspring.NoseID;

            if (offspring.MouthID == parent.MouthID)
                MouthID = VariantHelper.GetRandomVariantID(game, character, VariantHelper.AppearanceElementType.Mouth);
            else
                MouthID = offspring.MouthID;
        }

        /// <summary>
        /// Each feature is rerolled on a draw below 0.1 and copied otherwise. So all six come
        /// through unchanged with chance 0.9^6 ≈ 0.53.
        /// </summary>
        private void SetInheritedFeatures(Game game, Character character, FacialFeatureData parentData)
        {
            if (game.Random.NextFloat() < ProbRandomMutationSingleParent)
                FaceID = VariantHelper.GetRandomVariantID(game, character, VariantHelper.AppearanceElementType.Face);
            else
                FaceID = parentData.FaceID;

            if (game.Random.NextFloat() < ProbRandomMutationSingleParent)
                EyesID = VariantHelper.GetRandomVariantID(game, character, VariantHelper.AppearanceElementType.Eyes);
            else
                EyesID = parentData.EyesID;

            if (game.Random.NextFloat() < ProbRandomMutationSingleParent)
                IrisColor = IrisColorList[game.Probability.WeightedOutcome(IrisColorList.Select(c => c.Weight).ToList())].Item;
            else
                IrisColor = parentData.IrisColor;

            if (game.Random.NextFloat() < ProbRandomMutationSingleParent)
                EyebrowsID = VariantHelper.GetRandomVariantID(game, character, VariantHelper.AppearanceElementType.Eyebrows);
            else
                EyebrowsID = parentData.EyebrowsID;

            if (game.Random.NextFloat() < ProbRandomMutationSingleParent)
                NoseID = VariantHelper.GetRandomVariantID(game, character, VariantHelper.AppearanceElementType.Nose);
            else
                NoseID = parentData.NoseID;

            if (game.Random.NextFloat() < ProbRandomMutationSingleParent)
                MouthID = VariantHelper.GetRandomVariantID(game, character, VariantHelper.AppearanceElementType.Mouth);
            else
                MouthID = parentData.MouthID;
        }
    }
}
