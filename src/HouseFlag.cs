/*
 * Holds a flag's primary and secondary colors and an emblem name. Only the six 0–255 channel ints
 * and EmblemID carry PersistableProperty. The RGBColor properties are rebuilt from those ints by
 * OnRetrieved and by most constructors. A flag can be the fixed grey default, built from one color
 * and an emblem index, or randomised from a supplied Random. Emblem names come from
 * config/emblems.txt.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Utility;
namespace Telmetra.StarDynasties.Engine
{
    public class HouseFlag : IPersistable, IRetrievedHandler
    {
        public RGBColor PrimaryColor { get; private set; }
        public RGBColor SecondaryColor { get; private set; }
        [PersistableProperty]
        public string EmblemID { get; private set; }
        [PersistableProperty]
        public int RPrimary { get; private set; }
        [PersistableProperty]
        public int GPrimary { get; private set; }
        [PersistableProperty]
        public int BPrimary { get; private set; }
        [PersistableProperty]
        public int RSecondary { get; private set; }
        [PersistableProperty]
        public int GSecondary { get; private set; }
        [PersistableProperty]
        public int BSecondary { get; private set; }
        /// <summary>
        /// Both are derived on every read from PrimaryColor scaled by 0.5; the highlight then adds
        /// 0.5 to that result.
        /// </summary>
        public RGBColor PrimaryColorBackground
        {
            get
            {
                return PrimaryColor * 0.5f;
            }
        }
        public RGBColor PrimaryColorHighlight
        {
            get
            {
                return PrimaryColor * 0.5f + 0.5f;
            }
        }
        public HouseFlag()
        {
            RPrimary = 64;
            GPrimary = 64;
            BPrimary = 64;
            RSecondary = 96;
            GSecondary = 96;
            BSecondary = 96;
            PrimaryColor = new RGBColor(RPrimary, GPrimary, BPrimary, 255);
            SecondaryColor = new RGBColor(RSecondary, GSecondary, BSecondary, 255);
            EmblemID = "ankh";
        }
        public HouseFlag(RGBColor primaryColor, int emblemID)
        {
            PrimaryColor = primaryColor;
            // Each component is scaled by 255 and rounded to even: a component of 0.5 gives 127.5,
            // stored as 128. Only the primary channels are set by this constructor.
            RPrimary = (int)Math.Round(PrimaryColor.Red * 255f);
            GPrimary = (int)Math.Round(PrimaryColor.Green * 255f);
            BPrimary = (int)Math.Round(PrimaryColor.Blue * 255f);
            // The index is clamped into the list, so -3 picks the first emblem and any index past
            // the end picks the last.
            EmblemID = _EmblemIDList[Math.Max(0, Math.Min(_EmblemIDList.Count - 1, emblemID))];
        }
        internal HouseFlag(Random randomNumberGenerator)
        {
            do
            {
                // Next(255) returns 0 to 254. The loop redraws until the pairwise channel
                // differences sum to at least 100, which rejects near-grey colors. For example,
                // (200,100,100) gives 100+100+0=200 and passes, while (90,100,110) gives
                // 10+20+10=40 and is redrawn.
                RPrimary = randomNumberGenerator.Next(255);
                GPrimary = randomNumberGenerator.Next(255);
                BPrimary = randomNumberGenerator.Next(255);
            } while (Math.Abs(RPrimary - GPrimary) + Math.Abs(RPrimary - BPrimary)
                + Math.Abs(GPrimary - BPrimary) < 100);
            do
            {
                RSecondary = randomNumberGenerator.Next(255);
                GSecondary = randomNumberGenerator.Next(255);
                BSecondary = randomNumberGenerator.Next(255);
            } while (Math.Abs(RSecondary - GSecondary) + Math.Abs(RSecondary - BSecondary)
                + Math.Abs(GSecondary - BSecondary) < 100);
            PrimaryColor = new RGBColor(RPrimary, GPrimary, BPrimary, 255);
            SecondaryColor = new RGBColor(RSecondary, GSecondary, BSecondary, 255);
            EmblemID = _EmblemIDList[randomNumberGenerator.Next(_EmblemIDList.Count)];
        }
        private HouseFlag(HouseFlag flag)
        {
            RPrimary = flag.RPrimary;
            GPrimary = flag.GPrimary;
            BPrimary = flag.BPrimary;
            RSecondary = flag.RSecondary;
            GSecondary = flag.GSecondary;
            BSecondary = flag.BSecondary;
            PrimaryColor = new RGBColor(RPrimary, GPrimary, BPrimary, 255);
            SecondaryColor = new RGBColor(RSecondary, GSecondary, BSecondary, 255);
            EmblemID = flag.EmblemID;
        }
        /// <summary>
        /// Only the int channels are persistable properties, so both colors are recomputed here
        /// once the object has been retrieved.
        /// </summary>
        public void OnRetrieved()
        {
            PrimaryColor = new RGBColor(RPrimary, GPrimary, BPrimary, 255);
            SecondaryColor = new RGBColor(RSecondary, GSecondary, BSecondary, 255);
        }
        /// <summary>
        /// Static initialisers run in text order, so _EmblemIDList is loaded before EmblemIDList
        /// wraps it in a read-only view. Default uses the constructor that never touches the list.
        /// </summary>
        private static readonly List<string> _EmblemIDList = Parameters.LoadStringList("config/emblems.txt");
        public static readonly IList<string> EmblemIDList = _EmblemIDList.AsReadOnly();
        public static readonly HouseFlag Default = new HouseFlag();
    }
}
