/*
 * Defines calculation nodes for the AI's calculation trees. Each node looks up entities in a
 * context dictionary by string key and turns them into one float: a probability, a strength, a
 * distance, a number of years or a 0/1 flag. Constructors fetch the domain objects they need from
 * game.Domains once and store them with the keys, so GetValue only reads the context and hands the
 * entities to those domains, to CombatPrediction, to CombatDom or to StateAnalysis. Nodes with
 * tunable numbers hold CalcParam values passed to AddParams, and some nodes evaluate child nodes
 * and combine their results. GetName builds a readable label from the same keys.
 */
using System;
using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Combat;
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using Context = System.Collections.Generic.Dictionary<string, object>;
namespace Telmetra.StarDynasties.Engine {
  //--------------------------------------------------------------------------------

  internal class Heuristics {

    //--------------------------------------------------------------------------------

    public Heuristics() {
    }

    //--------------------------------------------------------------------------------

    /// <remarks>
    /// Used for making up AI with samey personalities.
    /// </remarks>
    internal class RandomBasedOnCharID : CalculationNode {

      //--------------------------------------------------------------------------------

      public RandomBasedOnCharID(string charKey): base() {
        // Only the key is stored; the character is looked up in the context on every evaluation.
        CharKey = charKey;
      }

      //--------------------------------------------------------------------------------

      public override float GetValue(Context context) {
        // A fresh generator is seeded with the character's ID on each call, so the result depends
        // only on that ID and is the same every time the node is evaluated for the same character.
        var character = context.GetCharacter(CharKey);
        return new System.Random(character.ID).NextFloat();
      }

      //--------------------------------------------------------------------------------

      readonly string CharKey;

    }

    //--------------------------------------------------------------------------------

    internal class ProbFromMTTH: CalculationNode {

      //--------------------------------------------------------------------------------

      public ProbFromMTTH(string name, float mtth, float neverAt, params ICalculationNode[] childList): base(name, childList) {

        // The constructor arguments are copied into CalcParam objects and handed to AddParams, so
        // the node keeps its MTTH and cut-off as named parameters rather than plain fields.
        MTTH.Value = mtth;
        NeverAt.Value = neverAt;

        AddParams(MTTH, NeverAt);

      }

      //--------------------------------------------------------------------------------

      public ProbFromMTTH(string name, float mtth, params ICalculationNode[] childList): this(name, mtth, 100000, childList) {
      }

      //--------------------------------------------------------------------------------

      public ProbFromMTTH(float mtth, float neverAt, params ICalculationNode[] childList): this(null, mtth, neverAt, childList) {
      }

      //--------------------------------------------------------------------------------

      public ProbFromMTTH(float mtth, params ICalculationNode[] childList): this(null, mtth, childList) {
      }

      //--------------------------------------------------------------------------------

      public override float GetValue(Context context) {

        // The base MTTH is multiplied by every child's value in turn. For example, MTTH 10 with
        // children returning 0.5 and 3 gives 10 × 0.5 × 3 = 15.
        var mtth = MTTH.Value;

        for(int childIndex=0; childIndex<ChildList.Count; ++childIndex) {
          mtth *= ChildList[childIndex].GetValue(context);
        }

        // The product is clamped to at least 1, so a child returning zero or a negative value, or
        // a product such as 0.1, is treated as an MTTH of 1, the most likely case.
        if(mtth < 1) { 
          mtth = 1; 
        }

        // At or above NeverAt the node returns float.Epsilon, the smallest positive float, rather
        // than zero, so the result stays strictly positive.
        if(mtth >= NeverAt.Value) { 
          return float.Epsilon;
        }

        // Below the cut-off the combined MTTH is turned into a probability by
        // Probability.FromMTTH, e.g. the 15 from the example above.
        return Probability.FromMTTH(mtth);
      }

      //--------------------------------------------------------------------------------
    
      private readonly CalcParam MTTH = new("MTTH");
      /// <summary>
      /// Cut-off for the combined MTTH; the constructors without a neverAt argument set it to
      /// 100000.
      /// </summary>
      private readonly CalcParam NeverAt = new("NeverAt");

    }

    //--------------------------------------------------------------------------------

    internal class ContactTo: CalculationNode {

      //--------------------------------------------------------------------------------

      public ContactTo(Game game, string charKey, string targetCharKey): base() {
        Relationships = game.Domains.Get<RelationshipsDom>();
        CharKey = charKey;
        TargetCharKey = targetCharKey;
      }

      //--------------------------------------------------------------------------------

      public override LazyText GetName(Context context) { 
        
        // The label resolves both keys through GetCharacter, while GetValue reads the same keys
        // with direct casts.
        return LazyText.Get("Contact ",
          context.GetCharacter(CharKey),
          " -> ",
          context.GetCharacter(TargetCharKey)
        ); 
      }

      //--------------------------------------------------------------------------------

      public override float GetValue(Context context) {
        // The context entries are cast directly: a missing key makes the Dictionary indexer throw
        // KeyNotFoundException, and a non-Character value throws InvalidCastException.
        var character = (Character)context[CharKey];
        var target = (Character)context[TargetCharKey];        
        // The value is whatever RelationshipsDom reports as linear contact from the first
        // character towards the second. The direction matters, so swapping the keys can give a
        // different number.
        return Relationships.GetLinearContactTo(character, target);
      }

      //--------------------------------------------------------------------------------
 
      private readonly string CharKey;
      private readonly string TargetCharKey;
      private readonly RelationshipsDom Relationships;

      //--------------------------------------------------------------------------------

    }

    //--------------------------------------------------------------------------------

    internal class GeneticDistance: CalculationNode {

      //--------------------------------------------------------------------------------

      public GeneticDistance(Game game, string charMKey, string otherCharMKey): base() {
        // KinshipDom is fetched once here and reused for every evaluation.
        Kinship = game.Domains.Get<KinshipDom>();
        CharMKey = charMKey;
        OtherCharMKey = otherCharMKey;
      }

      //--------------------------------------------------------------------------------

      public override LazyText GetName(Context context) { 
        return LazyText.Get("Genetic Distance ",
          context.GetCharacter(CharMKey),
          " <-> ",
          context.GetCharacter(OtherCharMKey)
        ); 
      }

      //--------------------------------------------------------------------------------

      public override float GetValue(Context context) {
        var character = context.GetCharacter(CharMKey);
        var otherCharacter = context.GetCharacter(OtherCharMKey);
        // The distance is delegated entirely to KinshipDom for the two characters found under the
        // stored keys.
        return Kinship.GetGeneticDistanceBetween(character, otherCharacter);
      }

      //--------------------------------------------------------------------------------
 
      private readonly string CharMKey;
      private readonly string OtherCharMKey;
      private KinshipDom Kinship;

      //--------------------------------------------------------------------------------

    }

    //--------------------------------------------------------------------------------

    internal class CalcPWCFromHouseStrength: CalculationNode {

      //--------------------------------------------------------------------------------

      public CalcPWCFromHouseStrength(Game game, string attackMKey, string defendMKey, bool useProjectedStrength): base(game) {
        // The game is also passed to the base constructor; GetValue reads it back as Game when it
        // builds projected fleets.
        Military = game.Domains.Get<MilitaryDom>();
        AttackMKey = attackMKey;
        DefendMKey = defendMKey;
        UseProjectedStrength = useProjectedStrength;
      }

      //--------------------------------------------------------------------------------

      public override LazyText GetName(Context context) { 
        return LazyText.Get("Probability ",
          context.GetHouse(AttackMKey),
          " wins a combat against ",
          context.GetHouse(DefendMKey),
          " based on " + (UseProjectedStrength ? "PROJECTED " : "") + "house strength"
        ); 
      }

      //--------------------------------------------------------------------------------

      public override float GetValue(Context context) {
        var attackingHouse = context.GetHouse(AttackMKey);
        var defendingHouse = context.GetHouse(DefendMKey);

        // In projected mode a temporary Fleet is built for each house, both placed at the
        // defender's home system, and their ProjectedStrength values are compared.
        if(UseProjectedStrength) {    
          var attackingFleet = new Fleet(Game, attackingHouse, null, defendingHouse.HomeSystem, false);
          var defendingFleet = new Fleet(Game, defendingHouse, null, defendingHouse.HomeSystem, false);
          return CombatPrediction.EstimateProbWinCombat(attackingFleet.ProjectedStrength, defendingFleet.ProjectedStrength);
        } 
        // Otherwise the current strengths reported by MilitaryDom for the two houses are compared
        // directly, without building fleets.
        return CombatPrediction.EstimateProbWinCombat(Military.GetStrength(attackingHouse), Military.GetStrength(defendingHouse));
      }

      //--------------------------------------------------------------------------------
 
      private readonly string AttackMKey;
      private readonly string DefendMKey;
      private readonly bool UseProjectedStrength;
      private MilitaryDom Military;

      //--------------------------------------------------------------------------------

    }

    //--------------------------------------------------------------------------------

    internal class CalcPWCFromFactionStrength: CalculationNode {

      //--------------------------------------------------------------------------------

      public CalcPWCFromFactionStrength(Game game, string attackKey, string defendKey, float scaleBy = 1f, bool useMidStrength = false): base() {
        Military = game.Domains.Get<MilitaryDom>();
        AttackMKey = attackKey;
        DefendMKey = defendKey;
        UseMidStrength = useMidStrength;
        // ScaleBy defaults to 1, which leaves the probability unchanged.
        ScaleBy.Value = scaleBy;
        AddParams(ScaleBy);
      }

      //--------------------------------------------------------------------------------

      public override LazyText GetName(Context context) { 
        return LazyText.Get("Probability ",
          context.GetFaction(AttackMKey),
          " wins a combat against ",
          context.GetFaction(DefendMKey),
          " based on " + (UseMidStrength ? "MEDIUM" : "SHORT") + "-term faction strength"
        ); 
      }

      //--------------------------------------------------------------------------------

      public override float GetValue(Context context) {
        var attackingFaction = context.GetFaction(AttackMKey);
        var defendingFaction = context.GetFaction(DefendMKey);
        // The faction-strength win probability is multiplied by ScaleBy. For example, 0.6 with
        // ScaleBy 1.5 gives 0.9, and with ScaleBy above 1 the result can exceed 1.
        return StateAnalysis.CalcPWCfromFactionStrength(
          Military,
          attackingFaction,
          defendingFaction,
          UseMidStrength                                                                                                                                                                                   
        ) * ScaleBy.Value;
      }

      //--------------------------------------------------------------------------------

      public CalcPWCFromFactionStrength(Game game, string attackKey, string defendKey, bool useMidStrength): this(game, attackKey, defendKey, 1, useMidStrength) {}
 
      /// <summary>
      /// Overload used by callers that only choose the strength horizon; it fixes ScaleBy at 1.
      /// </summary>
      private readonly string AttackMKey;
      private readonly string DefendMKey;
      private readonly bool UseMidStrength;
      private readonly CalcParam ScaleBy = new("ScaleBy");
      private MilitaryDom Military;

      //--------------------------------------------------------------------------------

    }

    //--------------------------------------------------------------------------------

    internal class YearsSinceLastAction: CalculationNode {

      //--------------------------------------------------------------------------------

      /// <remarks>
      /// Maximum 1000.
      /// </remarks>
      public YearsSinceLastAction(string actorMKey, Func<Context, ICharacterAction> actionMap = null, bool usePartialMatch = false): base() {
        // A null or empty actor key falls back to "Actor", so the node reads the acting character
        // by default.
        ActorMKey = string.IsNullOrEmpty(actorMKey) ? "Actor" : actorMKey;
        ActionMap = actionMap;
        UsePartialMatch = usePartialMatch;
      }

      //--------------------------------------------------------------------------------

      /// <remarks>
      /// Maximum 1000.
      /// </remarks>
      public YearsSinceLastAction(Func<Context, ICharacterAction> actionMap = null, bool usePartialMatch = false): this(null, actionMap, usePartialMatch) {}

      //--------------------------------------------------------------------------------

      public override LazyText GetName(Context context) {
        // The label names the action returned by GetAction for this context.
        var name = LazyText.Get("Years since Last Action (", GetAction(context).GetTitle(null, false), ")");
        // The actor is only named in the label when a non-default key was given.
        if(ActorMKey != "Actor") { name.Append(" by ", context.GetCharacter(ActorMKey)); }
        name.Append(" (Match=" + (UsePartialMatch ? "Partial" : "Exact") + ")");
        return name;
      }

      //--------------------------------------------------------------------------------

      public override float GetValue(Context context) {
        // Partial matching asks the actor's CharacterActionHistory for years since any action
        // matched as a subset. Exact matching asks for years since an identical action.
        if(UsePartialMatch) { 
          // Math.Min caps the value at 1000 years; a history result of 2500 becomes 1000.
          return Math.Min(1000, context.GetCharacter(ActorMKey).Get<CharacterActionHistory>().GetYearsSinceSubset(GetAction(context))); 
        }
        return Math.Min(1000, context.GetCharacter(ActorMKey).Get<CharacterActionHistory>().GetYearsSinceExact(GetAction(context)));
      }

      //--------------------------------------------------------------------------------

      protected virtual ICharacterAction GetAction(Context context) {
        // When an ActionMap is set it builds the action from the context on each call. Without one
        // the action is null, and subclasses may override this method to supply their own action.
        if(ActionMap != null) { return ActionMap(context); }
        return null;
      }

      //--------------------------------------------------------------------------------

      private readonly string ActorMKey;
      private readonly Func<Context, ICharacterAction> ActionMap;
      private readonly bool UsePartialMatch;

      //--------------------------------------------------------------------------------

    }

    //--------------------------------------------------------------------------------

    internal class AreSexuallyCompatible: CalculationNode {

      //--------------------------------------------------------------------------------

      public AreSexuallyCompatible(Game game, string charKey, string otherCharKey): base() {

        // Both keys are checked when the node is built, not when it is evaluated.
        Error.Assert(!string.IsNullOrEmpty(charKey), "charKey is null or empty");
        Error.Assert(!string.IsNullOrEmpty(otherCharKey), "otherCharKey is null or empty");

        Personal = game.Domains.Get<PersonalDom>();
        CharKey = charKey;
        OtherCharKey = otherCharKey;
      }

      //--------------------------------------------------------------------------------

      public override LazyText GetName(Context context) {     
        return LazyText.Get("Sexual Compatibility ",
          context.GetCharacter(CharKey),
          " <-> ",
          context.GetCharacter(OtherCharKey)
        ); 
      }

      //--------------------------------------------------------------------------------

      public override float GetValue(Context context) {
        var character = (Character)context[CharKey];
        var otherCharacter = (Character)context[OtherCharKey];
        // A null entry for either character yields 0 instead of querying PersonalDom.
        if(character == null || otherCharacter == null) { return 0; }
        
        // Attraction must hold in both directions; if only one character is attracted to the
        // other, the result is 0.
        if(Personal.IsSexuallyAttractedTo(character, otherCharacter) && Personal.IsSexuallyAttractedTo(otherCharacter, character)) {
          return 1;
        }
        return 0;
      }      

      //--------------------------------------------------------------------------------
 
      private readonly string CharKey;
      private readonly string OtherCharKey;
      private PersonalDom Personal;

      //--------------------------------------------------------------------------------

    }

    //--------------------------------------------------------------------------------

    internal class SumEnemyStrength: CalculationNode {

      //--------------------------------------------------------------------------------

      public SumEnemyStrength(Game game, string factionMKey, bool useMidStrength, bool onlyNearbyEnemies): base("Sum of Enemy Strength") {
        Wars = game.Domains.Get<WarDom>();
        Military = game.Domains.Get<MilitaryDom>();
        FactionMKey = factionMKey;
        UseMidStrength = useMidStrength;
        OnlyNearbyEnemies = onlyNearbyEnemies;
      }

      //--------------------------------------------------------------------------------

      public override LazyText GetName(Context context) { 
		    return LazyText.Get("Sum of " + (UseMidStrength ? "MEDIUM" : "SHORT") + "-term Strength of " + (OnlyNearbyEnemies ? "NEARBY " : "") + "Enemies of ",
          context.GetFaction(FactionMKey)
        ); 
      }

      //--------------------------------------------------------------------------------

      public override float GetValue(Context context) {
        var faction = context.GetFaction(FactionMKey);
        // The nearby-only branch keeps just those enemies that the faction's FactionProximity
        // component reports as nearby.
        if(OnlyNearbyEnemies) {
          var factionProx = faction.Get<FactionProximity>();
          return (
            from f in Wars.GetFactionsConsideredAtWarWith(faction)
            where factionProx.IsNearbyTo(f)
            select f
          ).Sum(f => StateAnalysis.CalcStrength(Military, f, UseMidStrength));
        }
        // With no factions at war with this one, Sum over the empty sequence returns 0.
        return Wars.GetFactionsConsideredAtWarWith(faction).Sum(f => StateAnalysis.CalcStrength(Military, f, UseMidStrength));
      }

      //--------------------------------------------------------------------------------
 
      private readonly string FactionMKey;
      private readonly bool UseMidStrength;
      private readonly bool OnlyNearbyEnemies;
      private WarDom Wars;
      private MilitaryDom Military;

      //--------------------------------------------------------------------------------

    }

    //--------------------------------------------------------------------------------

    internal class MedianKnownFactionStrength: CalculationNode {

      //--------------------------------------------------------------------------------

      public MedianKnownFactionStrength(Game game, bool useMidStrength): base((useMidStrength ? "MEDIUM" : "SHORT") + "-term") {
        Military = game.Domains.Get<MilitaryDom>();
        UseMidStrength = useMidStrength;
      }

      //--------------------------------------------------------------------------------

      public override float GetValue(Context context) {
        // The character is always read from the fixed "Actor" key; this node takes no key
        // argument.
        var character = (Character)context["Actor"];
        var ownerFaction = character.GetFaction();
        // The factions of all known characters are collected, characters without a faction are
        // dropped, and duplicates are removed, so each faction counts once however many known
        // members it has.
        var knownFactionList = character.KnownCharacterList.Select(c => c.GetFaction()).Where(f => f != null).Distinct().ToList();
        // The actor's own faction is added if no known character belongs to it, so it always takes
        // part in the median.
        if(!knownFactionList.Contains(ownerFaction)) { knownFactionList.Add(ownerFaction); }
        // The median is taken over each faction's short- or medium-term strength from
        // StateAnalysis.CalcStrength.
        return knownFactionList.Median(f => StateAnalysis.CalcStrength(Military, f, UseMidStrength));
      }

      //--------------------------------------------------------------------------------

      private readonly bool UseMidStrength;
      private MilitaryDom Military;

      //--------------------------------------------------------------------------------

    }

    //--------------------------------------------------------------------------------
   
    internal class CalcPWC: CalculationNode {
      
      //--------------------------------------------------------------------------------

      public CalcPWC(ICalculationNode attackerStrengthCalc, ICalculationNode defenderStrengthCalc): base(attackerStrengthCalc, defenderStrengthCalc) {

        // The two child nodes are also passed to the base constructor; these asserts check them
        // before they are stored.
        Error.Assert(attackerStrengthCalc is not null, "'attackStrengthCalc' cannot be null");
        Error.Assert(defenderStrengthCalc is not null, "'defendStrengthCalc' cannot be null");

        AttackerStrengthCalc = attackerStrengthCalc;
        DefenderStrengthCalc = defenderStrengthCalc;
      }

      //--------------------------------------------------------------------------------

      public override float GetValue(Context context) {
        // The attacker is evaluated before the defender, and both use the same context.
        float attackerStrength = AttackerStrengthCalc.GetValue(context);
        float defenderStrength = DefenderStrengthCalc.GetValue(context); 
        // Both results are raw strength numbers, so they go through CombatDom.CalcProbWinContest,
        // not the fleet-based CombatPrediction used by other nodes.
        return CombatDom.CalcProbWinContest(attackerStrength, defenderStrength);  
      }

      //--------------------------------------------------------------------------------
 
      private readonly ICalculationNode AttackerStrengthCalc;
      private readonly ICalculationNode DefenderStrengthCalc;

      //--------------------------------------------------------------------------------

    }

    //--------------------------------------------------------------------------------

    internal class CalcPWCFromFleets: CalculationNode {

      //--------------------------------------------------------------------------------

      public CalcPWCFromFleets(string fleetKey, string targetFleetKey): base("Probability of " + fleetKey + " winning a combat against " + targetFleetKey) {
        // The label is fixed at construction from the key names, not from the fleets found in the
        // context.
        FleetKey = fleetKey;
        TargetFleetKey = targetFleetKey;
      }

      //--------------------------------------------------------------------------------

      public override float GetValue(Context context) {
        // Both entries must already be Fleet objects in the context; the casts throw if they are
        // missing or of another type.
        Fleet attacker = (Fleet)context[FleetKey];
        Fleet defender = (Fleet)context[TargetFleetKey];                
        // Only the ProjectedStrength of each fleet enters the estimate.
        return CombatPrediction.EstimateProbWinCombat(attacker.ProjectedStrength, defender.ProjectedStrength);
      }

      //--------------------------------------------------------------------------------
 
      private readonly string FleetKey;
      private readonly string TargetFleetKey;

      //--------------------------------------------------------------------------------

    }

    //--------------------------------------------------------------------------------

    internal class StrengthByHouseType: CalculationNode {
      
      //--------------------------------------------------------------------------------

      public StrengthByHouseType(Game game, string key, bool useMidStrength): base("Hierarchy strength of " + key) {
        
        Error.Assert(key is not null, "'key' cannot be null");

        Military = game.Domains.Get<MilitaryDom>();
        Key = key;
        UseMidStrength = useMidStrength;
      }

      //--------------------------------------------------------------------------------

      public override float GetValue(Context context) {

        // The entity under Key is resolved to a house in order: a House is used as is, a Faction
        // gives its leading house, and otherwise the entity is read as a Character and its House
        // is taken.
        House house = null;
        object entity = context[Key];

        house = entity as House;
        if(house is null) {
          var faction = entity as Faction;
          if(faction is not null) { 
            house = faction.GetLeadingHouse(); 
          }
        }

        if(house is null) { house = (entity as Character).House; }
        // The assert reports a house that is still null after resolution, naming the key.
        Error.Assert(house != null, "Could not identify house from key '" + Key + "'");          

        // StateAnalysis gives a leading house the strength of its whole faction and any other
        // house only its own strength.
        return StateAnalysis.CalcStrengthByType(Military, house, UseMidStrength);
      }

      //--------------------------------------------------------------------------------
 
      private readonly string Key;
      private readonly bool UseMidStrength;
      private MilitaryDom Military;

      //--------------------------------------------------------------------------------

    }

    //--------------------------------------------------------------------------------

    internal class ProbWinCombat: CalculationNode {

      //--------------------------------------------------------------------------------

      public ProbWinCombat(Game game, string attFactionMKey, string defFactionMKey, string starMKey): base(game, "Probability of " + attFactionMKey + " winning against " + defFactionMKey + " in a combat around " + starMKey) {
        AttFactionMKey = attFactionMKey;
        DefFactionMKey = defFactionMKey;
        StarMKey = starMKey;
      }
  
      //--------------------------------------------------------------------------------

      public override float GetValue(Context context) {
        Faction attFaction = context.GetFaction(AttFactionMKey);
        Faction defFaction = context.GetFaction(DefFactionMKey);
        // Both fleets are gathered at the same star system from the context; the attacker's call
        // passes true and the defender's false.
        Fleet attFleet = FleetHelper.FromFaction(Game, attFaction, context.GetStarSystem(StarMKey), true);
        Fleet defFleet = FleetHelper.FromFaction(Game, defFaction, context.GetStarSystem(StarMKey), false);
        // An estimate is only made when FleetHelper returns a fleet for both sides; otherwise the
        // node returns an even 0.5.
        if(attFleet != null && defFleet != null) { return CombatPrediction.EstimateProbWinCombat(attFleet.ProjectedStrength, defFleet.ProjectedStrength); }
        return 0.5f;
      }

      //--------------------------------------------------------------------------------
 
      private readonly string AttFactionMKey;
      private readonly string DefFactionMKey;
      private readonly string StarMKey;

      //--------------------------------------------------------------------------------

    }

    //--------------------------------------------------------------------------------

    internal class PopularityAcrossFactionRulers: CalculationNode {

     //--------------------------------------------------------------------------------

      public PopularityAcrossFactionRulers(Game game, string characterKey): base("Popularity of " + characterKey + " amongst the current rulers of their faction") {
        Relationships = game.Domains.Get<RelationshipsDom>();
        CharacterKey = characterKey;
      }

      //--------------------------------------------------------------------------------

      public override float GetValue(Context context) {
        var ctxCharacter = (Character)context[CharacterKey];
        // The character is excluded from the rulers so its own approval is not counted. Where is
        // lazy, so the rulers are enumerated by Any and again by Select.
        var rulers = ctxCharacter.GetFaction().GetCurrentRulers().Where(r => r != ctxCharacter);
        if(rulers.Any()) {
          // The result is the median approval of the other current rulers towards the character,
          // so one outlier ruler moves it less than a mean would.
          return rulers.Select(r => Relationships.GetApprovalTowards(r, ctxCharacter)).Median();
        }
        // With no other ruler, for example when the character is the faction's only ruler, the
        // node returns 0.
        return 0;
      }

      //--------------------------------------------------------------------------------
 
      private readonly string CharacterKey;
      private RelationshipsDom Relationships;
      
      //--------------------------------------------------------------------------------

    }

    //--------------------------------------------------------------------------------

  }

  //--------------------------------------------------------------------------------

}
