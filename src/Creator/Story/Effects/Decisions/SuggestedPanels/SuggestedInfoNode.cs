/*
 * Lets a story attach info panels about one linked entity to a choice. Each entity-type node holds
 * an entity link and a list of panel nodes, and converts them into a SuggestedInfo carrying the
 * entity and the panel types in child order. The panels offered for an entity type come from a
 * factory that scans this assembly by reflection. It picks concrete panel controller classes
 * tagged with CanBeShownFor for that type.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Update;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Data;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions.SuggestedPanels {
  /// <summary>
  /// AllowMultiple lets one panel class be tagged for several entity types.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  internal class CanBeShownFor : Attribute {
    public Type ValidType { get; private set; }
    public CanBeShownFor(Type validType) {
      ValidType = validType;
    }
  }

  internal class SuggestedPanelNodeFactory<T> : StoryChildNodeFactory<SuggestedPanelNode> {
    /// <summary>
    /// Each closed generic factory type has its own copy of this static field, so the assembly's
    /// types are listed once per entity type used.
    /// </summary>
    private static List<Type> AssemblyTypeList = typeof(SuggestedPanelNodeFactory<>).Assembly.GetTypes().ToList();
    public SuggestedPanelNodeFactory()
      : base(true) {
      // Only non-abstract EntitySubPanelSubController types qualify, and attributes are read
      // without inheritance. A panel tagged CanBeShownFor(typeof(House)) is offered only by the
      // House factory.
      foreach (Type derivedType in AssemblyTypeList.Where(type => typeof(EntitySubPanelSubController).IsAssignableFrom(type) 
          && !type.IsAbstract && type.GetCustomAttributes(typeof(CanBeShownFor), false).Any(a => (a as CanBeShownFor).ValidType == typeof(T))))
        AddBlueprint(SuggestedPanelNode.GetBlueprintName(derivedType), SuggestedPanelNode.GetReadableName(derivedType), () => new SuggestedPanelNode(derivedType));
    }
  }

  internal abstract class SuggestedInfoNode<T> : StoryCollectionNode<SuggestedPanelNode>, ISuggestedInfoNode where T : Entity {
    /// <summary>
    /// One factory per entity type is shared by every node of that type.
    /// </summary>
    private static SuggestedPanelNodeFactory<T> ChildFactory = new SuggestedPanelNodeFactory<T>();
    private Link<T> Link;

    public SuggestedInfoNode() : base("Suggested "+typeof(T).Name+" Panels", null) {
      Serialization.DynamicChildFactory = ChildFactory;
      Serialization.DynamicChildName = "SuggestedPanel";
      AddFixedChild(Link = new Link<T>());
    }

    public SuggestedInfo GetSuggestedInfo() {
      T link = Link.Get();
      // No linked entity yields null, which SuggestedInfoCollection then drops. Otherwise the
      // panel types are collected in child order.
      if (link != null) {
        List<Type> typeList = new List<Type>();
        for (int i = 0; i < NumDynamicChildren; i++)
          typeList.Add((GetDynamicChild(i) as SuggestedPanelNode).PanelType);
        return new SuggestedInfo(link, typeList.ToArray());
      }
      return null;
    }

  }


  

  internal class SuggestedCharacterInfo : SuggestedInfoNode<Character> {

  }

  internal class SuggestedHouseInfo : SuggestedInfoNode<House> {

  }

  internal class SuggestedStarSystemInfo : SuggestedInfoNode<StarSystem> {

  }

  internal class SuggestedFactionInfo : SuggestedInfoNode<Faction> {

  }

  internal class SuggestedLeagueInfo : SuggestedInfoNode<Data.Entities.League> {

  }
}
