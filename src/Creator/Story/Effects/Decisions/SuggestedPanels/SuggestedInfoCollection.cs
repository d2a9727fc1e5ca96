/*
 * Gathers the suggested info produced by each child node into a list for a decision choice.
 * Children that produce nothing are left out.
 */
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Data;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Update;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions.SuggestedPanels {
  internal class SuggestedInfoCollection : StoryCollectionNode<ISuggestedInfoNode> {
    public SuggestedInfoCollection() : base(null, null) {
      // Children are serialized with the parent in AppendToParent mode, each under the name
      // SuggestedInfo.
      Serialization.Mode = SerializationMode.AppendToParent;
      Serialization.DynamicChildName = "SuggestedInfo";
    }

    public List<SuggestedInfo> GetSuggestedInfoList() {
      List<SuggestedInfo> ret = new List<SuggestedInfo>();
      for (int i = 0; i < NumDynamicChildren; i++) {
        // Null results are dropped, so the list can be shorter than the child count. It is an
        // empty list, never null, when there are no children.
        SuggestedInfo info = (GetDynamicChild(i) as ISuggestedInfoNode).GetSuggestedInfo();
        if (info != null)
          ret.Add(info);
      }
      return ret;
    }
  }
}
