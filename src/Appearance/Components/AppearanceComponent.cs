using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Appearance.Components
{

    /// <summary>
    /// This component holds the data that is used by a simple sprite-rendering algorithm to render the entity's
    /// physical appearance.
    /// </summary>
    [AttachOnCreate(typeof(Character))]
    internal class AppearanceComponent : CharacterComponent, IPersistable, IDebugGetDataFactory, IEntityEventSubscriber<CharacterHouseChangedEventArgs>
    {
        private static readonly RGBColor FallbackHighlightColor = new RGBColor(0.7f, 0.7f, 0.7f, 1f);

        public enum LookDirection
        {
            Default,
            Left,
            Right
        }

        private const float ProbAccessory = 0.8f;

        [PersistableField]
        private CostumeData CostumeData;
        [PersistableProperty("0.9.11.0d6")]
        public LookDirection Direction{ get; private set; }

        [PersistableProperty]
        public SkinData SkinData { get; private set; }
      
        [PersistableField]
        public HairData HairData;
   
        [PersistableField]
        public FacialFeatureData FacialFeatureData;
       
        [PersistableProperty]
        public int AccessoryID { get; private set; }



        /// <summary>
        /// Returns the index identifier of the hairstyle texture this character will use when being rendered.
        /// </summary>
        /// <value>The hairstyle index identifier.</value>
        public int HairID
        {
            get
            {
                if (!Character.IsAdult())
                    return 0;
                
                return HairData.HairID;
            }
        }

        /// <summary>
        /// Returns the base rgb color of the hair, derived from this character's skin and a combination of his parents' hair color (if any).
        /// </summary>
        /// <value>The base rgb color.</value>
        public RGBColor HairColor 
        { 
            get
            {
                return HairData.Color; 
            }
        }

        /// <summary>
        /// Returns the index identifier of the face texture this character will use when being rendered.
        /// </summary>
        /// <value>The face id.</value>
        public int FaceID
        {
            get
            {
                if (!Character.IsAdult())
                    return 0;
                
                return FacialFeatureData.FaceID;
            }
        }

        /// <summary>
        /// Returns the index identifier of the eyes texture this character will use when being rendered.
        /// </summary>
        /// <value>The eyes id.</value>
        public int EyesID
        {
            get
            {
                if (!Character.IsAdult())
                    return 0;
                
                return FacialFeatureData.EyesID;
            }
        }

        public RGBColor IrisColor 
        { 
            get
            {
                return FacialFeatureData.IrisColor; 
            }
        }

        /// <summary>
        /// Returns the index identifier of the eyebrows texture this character will use when being rendered.
        /// </summary>
        /// <value>The eyebrows id.</value>
        public int EyebrowsID
        {
            get
            {
                if (!Character.IsAdult())
                    return 0;
                
                return FacialFeatureData.EyebrowsID;
            }
        }
        /// <summary>
        /// Returns the index identifier of the nose texture this character will use when being rendered.
        /// </summary>
        /// <value>The nose id.</value>
        public int NoseID
        {
            get
            {
                if (!Character.IsAdult())
                    return 0;
                
                return FacialFeatureData.NoseID;
            }
        }
        /// <summary>
        /// Returns the index identifier of the mouth texture this character will use when being rendered.
        /// </summary>
        /// <value>The mouth id.</value>
        public int MouthID
        {
            get
            {
                if (!Character.IsAdult())
                    return 0;
                
                return FacialFeatureData.MouthID;
            }
        }
        
        /// <summary>
        /// Returns the index identifier of the costume texture this character will use when being rendered.
        /// </summary>
        /// <value>The costume id.</value>
        public int CostumeID
        {
            get
            {
                return CostumeData.CostumeID;
            }
        }

        /// <summary>
        /// Returns the base rgb color of the costume, derived from this character's skin and hair.
        /// </summary>
        /// <value>The base rgb color.</value>
        public RGBColor CostumeBaseColor 
        { 
            get
            {
                return CostumeData.PrimaryColor; 
            }
        }

        /// <summary>
        /// Returns the rgb color of the costume lining, derived from the flag of this character's house.
        /// </summary>
        /// <value>The highlight rgb color.</value>
        public RGBColor CostumeHighlightColor
        {
            get
            {
                return MapHouseToColor(Character.House);
            }
        }

        /// <summary>
        /// Skin is built first because hair takes it as input, and costume needs both skin and
        /// hair; the accessory is rolled last because it checks face and hair IDs.
        /// </summary>
        public override void OnCreate()
        {
            // A missing parent passes null down, and each data constructor then mutates from the
            // other parent or rolls fresh.
            var father = Character.Father == null ? null : Character.Father.Get<AppearanceComponent>();
            var mother = Character.Mother == null ? null : Character.Mother.Get<AppearanceComponent>();
            SkinData fatherSkinData = father == null ? null : father.SkinData;
            SkinData motherSkinData = mother == null ? null : mother.SkinData;
            SkinData = new SkinData(Game, fatherSkinData, motherSkinData);
            HairData fatherHairData = father == null ? null : father.HairData;
            HairData motherHairData = mother == null ? null : mother.HairData;
            HairData = new HairData(Game, Character, fatherHairData, motherHairData, SkinData);
            FacialFeatureData fatherFacialFeatureData = father == null ? null : father.FacialFeatureData;
            FacialFeatureData motherFacialFeatureData = mother == null ? null : mother.FacialFeatureData;
            FacialFeatureData = new FacialFeatureData(Game, Character, fatherFacialFeatureData, motherFacialFeatureData);
            CostumeData = new CostumeData(Game, Character, SkinData, HairData);
            ResetAccessory();
        }

        public override void OnStart()
        {
            Character.Get<CharacterHouseChangedEvent>().Subscribe(this);
        }

        #region DebugGet implementation

        public IEnumerable<DebugGetData> GetDebugGetDatas()
        {
            yield return new DebugGetData("Portrait: Show Indices", DebugVisibility.Internal, () =>
            {
                var text = LazyText.Get();
                text.Append("HairID: ", HairID);
                text.Append(Environment.NewLine + "FaceID: ", FaceID);
                text.Append(Environment.NewLine + "EyesID: ", EyesID);
                text.Append(Environment.NewLine + "EyebrowsID: ", EyebrowsID);
                text.Append(Environment.NewLine + "NoseID: ", NoseID);
                text.Append(Environment.NewLine + "MouthID: ", MouthID);
                text.Append(Environment.NewLine + "CostumeID: ", CostumeID);
                text.Append(Environment.NewLine + "AccessoryID: ", AccessoryID);
                return text;
            });
        }

        #endregion
        
        /// <summary>
        /// 80% of characters get an accessory and the rest get -1; for males some accessories are
        /// rerolled when they clash with certain face or hair IDs.
        /// </summary>
        public void ResetAccessory()
        {
            float shareChance = Game.Random.NextFloat();
            if (shareChance < ProbAccessory)
            {
                do {
                    AccessoryID = VariantHelper.GetRandomVariantID(Game, Character, VariantHelper.AppearanceElementType.Accessory);
                    // A male who draws 6 gets one redraw, which can still return 6, so 6 is made
                    // rarer rather than excluded.
                    if (Character.Sex == BiologicalSex.Male && AccessoryID == 6)
                    {
                        AccessoryID = VariantHelper.GetRandomVariantID(Game, Character, VariantHelper.AppearanceElementType.Accessory);
                    }
                } while (Character.Sex == BiologicalSex.Male && (
                        (AccessoryID == 1 || AccessoryID == 4) && (FacialFeatureData.FaceID == 4 || FacialFeatureData.FaceID == 5 || FacialFeatureData.FaceID == 7) || (AccessoryID==11 || AccessoryID==12) && (HairData.HairID == 0 || HairData.HairID == 1 || HairData.HairID == 7 || HairData.HairID == 10)));
            }
            else
            {
                AccessoryID = -1;
            }
        }

        public void CopyFrom(IPortrait portrait)
        {
            // Even portrait IDs face right and odd ones face left.
            Direction = (portrait.ID % 2 == 0) ? LookDirection.Right : LookDirection.Left;
            SkinData.CopyFrom(portrait);
            HairData.CopyFrom(portrait);
            FacialFeatureData.CopyFrom(portrait);
            CostumeData.CopyFrom(portrait);
            AccessoryID = portrait.AccessoryID;
        }
        
        /// <summary>
        /// Rebuilds this parent from an offspring; costume is updated after skin and hair because
        /// it derives from them.
        /// </summary>
        public void DeheritLinearlyFrom(Character offspring)
        {
            var custOffspring = offspring.Get<AppearanceComponent>();
            SkinData.DeheritLinearlyFrom(Game, custOffspring.SkinData);
            HairData.DeheritLinearly(Game, custOffspring.HairData, SkinData);
            FacialFeatureData.DeheritLinearly(Game, Character, custOffspring.FacialFeatureData);
            CostumeData.Update(Character, SkinData, HairData);
            ResetAccessory();
        }

        /// <summary>
        /// Works this parent back as offspring*2 - otherParent per skin value; the accessory is not
        /// inherited and is rolled again.
        /// </summary>
        public void DeheritParents(Character offspring, Character otherParent)
        {
            var custOffspring = offspring.Get<AppearanceComponent>();
            var custOtherParent = otherParent.Get<AppearanceComponent>();
            SkinData.DeheritParents(custOffspring.SkinData, custOtherParent.SkinData);
            HairData.DeheritParents(custOffspring.HairData, custOtherParent.HairData);
            FacialFeatureData.DeheritParents(Game, Character, custOffspring.FacialFeatureData, custOtherParent.FacialFeatureData);
            CostumeData.Update(Character, SkinData, HairData);
            ResetAccessory();
        }
        /// <summary>
        /// Recreates all looks from the current parents, discarding the current values.
        /// </summary>
        public void Reherit()
        {
            OnCreate();
        }

        // In case color changes in-transit
        public RGBColor GetCostumeBaseColor(WorldTime atTime)
        {
            return CostumeData.GetPrimaryColor(atTime);
        }

        public RGBColor GetCostumeHighlightColor(WorldTime atTime)
        {
            return MapHouseToColor(Character.GetHouseAtTime(atTime));
        }

        private RGBColor MapHouseToColor(House house)
        {
            // Characters with no house or no flag fall back to a grey lining.
            var houseFlag = house?.Flag;
            return houseFlag == null ? FallbackHighlightColor : houseFlag.PrimaryColor;
        }

        /// <summary>
        /// A house change can change the costume, so it is recomputed from skin and hair.
        /// </summary>
        public void HandleEvent(Entity entity, CharacterHouseChangedEventArgs eventArgs)
        {
            CostumeData.Update(Character, SkinData, HairData);
        }
    }
}
