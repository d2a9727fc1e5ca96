/*
 * Star-system flag effect that changes assignment effectiveness by a configured percentage. It
 * acts only on assignments whose house's home system is this system and whose related skill
 * matches the configured role. Instances come from an object pool through the two Get overloads,
 * by config name or by config object. The node class is the story-editor node: it builds the
 * config from an amount and a selected role and creates the effect by its text key.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment
{
  [ModifyInNextMajorRelease]
  internal class EffectivenessInRoleMultiplierOnHomeSystemFlagEffect : SimpleFlagEffect<StarSystem, EffectivenessInRoleMultiplierOnHomeSystemFlagEffect.EffectConfig>, IEffectivenessMultiplierFlagEffect
  {
    /// <summary>
    /// Config adds a role to the amount. The role's name is baked into the description text, for
    /// example "&lt;av&gt;{Amount}%&lt;/av&gt; to Effectiveness in X assignments".
    /// </summary>
    public class EffectConfig : SimpleFlagEffectConfigWithAmount
    {
      public HouseRole Role { get; private set; }

      public EffectConfig( string configName, string reasonScript, float amount, HouseRole role ) : base( configName, $"<av>{{Amount}}%</av> to Effectiveness in {role.ToString()} assignments", reasonScript, amount ) {
        Role = role;
      }

      /// <summary>
      /// Role is added to the text dictionary so that the description and reason scripts can refer
      /// to it by name.
      /// </summary>
      public override void Populate( Dictionary<string, object> textDictionary ) {
        base.Populate( textDictionary );
        textDictionary[nameof( Role )] = Role;
      }
    }

    public static EffectivenessInRoleMultiplierOnHomeSystemFlagEffect Get( Game game, string configName, StarSystem homeSystem ) {
      EffectivenessInRoleMultiplierOnHomeSystemFlagEffect effect = DisposablePooledObject.Get( () => new EffectivenessInRoleMultiplierOnHomeSystemFlagEffect() );
      effect.InitializeSimpleFlagEffect( game, configName, homeSystem );
      return effect;
    }

    public static EffectivenessInRoleMultiplierOnHomeSystemFlagEffect Get( Game game, EffectConfig config, StarSystem homeSystem ) {
      EffectivenessInRoleMultiplierOnHomeSystemFlagEffect effect = DisposablePooledObject.Get( () => new EffectivenessInRoleMultiplierOnHomeSystemFlagEffect() );
      effect.InitializeSimpleFlagEffect( game, config, homeSystem );
      return effect;
    }

    protected EffectivenessInRoleMultiplierOnHomeSystemFlagEffect() {
    }

    /// <summary>
    /// Example: with Amount 15 and matching home system and role this returns 0.15. A mismatch, or
    /// an Amount of 0, returns 0 and writes no working text.
    /// </summary>
    float IEffectivenessMultiplierFlagEffect.CalculateMultiplier( Assignment assignment, Character character, bool isAtLocation, LazyText? working, string tabulation ) {
      float modifier = 0f;

      // Config is used only after PrepConfig.
      PrepConfig();
      if( assignment.House.HomeSystem == Entity && assignment.RelatedSkill == Config.Role && Config.Amount != 0 ) {
        modifier += Config.Amount / 100f;

        if( working != null ) {
          // The working text shows the amount rounded to whole percent with a sign and color, then
          // the parsed reason.
          working.Append( Environment.NewLine + tabulation ).AppendColorCodedSigned( (float)Math.Round( Config.Amount ), 0, "%" ).Append( " " );
          // The pooled dictionary is filled from the effect's own values first, then from the
          // config, and is disposed once the reason script has been parsed into the working text.
          using( PooledDictionary<string,object> dict = PooledDictionary<string,object>.Get() ) {
            Populate( dict );
            Config.Populate( dict );
            this.Game.ParsingManager.AppendParsedText( Config.ReasonScript, dict, working );
          }
        }
      }

      return modifier;
    }
  }

  [UseReadableName( "Effectiveness In Related Assignments (Home System)" )]
  internal class EffectivenessInRoleMultiplierOnHomeSystemFlagEffectNode : SimpleFlagEffectWithAmountNode<StarSystem, EffectivenessInRoleMultiplierOnHomeSystemFlagEffect, EffectivenessInRoleMultiplierOnHomeSystemFlagEffect.EffectConfig>
  {
    private StoryEnumSelectionNode<HouseRole> RoleSelector;

    public EffectivenessInRoleMultiplierOnHomeSystemFlagEffectNode() : base( 0, -100, 100, ModifierType.PercentageModifier ) {
      AddFixedChild( RoleSelector = new StoryEnumSelectionNode<HouseRole>() );
    }

    /// <summary>
    /// The config is named by this node's TextKey and takes the role currently chosen in
    /// RoleSelector.
    /// </summary>
    protected override EffectivenessInRoleMultiplierOnHomeSystemFlagEffect.EffectConfig GetConfig( string reasonDescriptionScript, float amount ) {
      return new EffectivenessInRoleMultiplierOnHomeSystemFlagEffect.EffectConfig( TextKey, reasonDescriptionScript, amount, RoleSelector.GetSelectedItem() );
    }

    /// <summary>
    /// The effect is created by config name (TextKey), so it resolves the config registered under
    /// that key, not a fresh GetConfig result.
    /// </summary>
    public override IFlagEffect Get( StarSystem starSystem ) {
      return EffectivenessInRoleMultiplierOnHomeSystemFlagEffect.Get( this.Game, TextKey, starSystem );
    }
  }
}
