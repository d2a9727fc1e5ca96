/*
 * Pooled group of icon text elements with an optional shared tooltip. Instances come from Get and
 * are cleared when released to the pool, so a reused group starts empty.
 */
using System.Collections.Generic;

using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Actions
{
    public class IconGroup : DisposablePooledObject
    {
        public static IconGroup Get()
        {
            // The constructor is protected, so this pooled factory is the way to obtain a group.
            return Get(() => new IconGroup(), 128);
        }

        /// <summary>
        /// Returns a read-only view of the list; icons are added through AddIcon.
        /// </summary>
        public IList<ITextElement> IconList { get { return _IconList.AsReadOnly(); } }
        public LazyText CollectiveTooltip { get; set; }

        private PooledEnumeratorList<ITextElement> _IconList =
            new PooledEnumeratorList<ITextElement>();

        protected IconGroup()
        {
        }

        /// <summary>
        /// Disposes the tooltip and sets it to null, so the next user of the instance starts
        /// without one.
        /// </summary>
        protected override void OnRelease()
        {
            _IconList.Clear();

            if (CollectiveTooltip != null)
            {
                CollectiveTooltip.Dispose();
            }

            CollectiveTooltip = null;
        }

        public void AddIcon(ITextElement icon)
        {
            _IconList.Add(icon);
        }
    }
}
