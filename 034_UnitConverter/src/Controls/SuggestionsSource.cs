/*
 * Wraps a list of Conversion objects in a paged VirtualStorage base with pages of 20, which builds
 * SuggestionItem visuals on demand, and adds lookups by item reference or by unit pair. Both
 * lookups scan every index through the indexer.
 */
using System.Collections.Generic;
using System.Linq;
using ToolboxCommon;

namespace UnitConverter.Controls
{
    public class SuggestionsSource: VirtualStorage<Conversion, SuggestionItem>
    {
        public SuggestionsSource(List<Conversion> convs): base(convs, pageSize: 20)
        {
        }
        protected override SuggestionItem createVisual(Conversion conv)
        {
	        // Each visual takes the usage mode of the control that is active at the moment the
	        // visual is created.
	        return new SuggestionItem(conv, MainPanel.ActiveControl.Usage);
        }
        internal IList<Conversion> Data { get { return _data; } }
        public override void cleanup(int pageStart)
        {
            
        }
        public override int IndexOf(SuggestionItem item)
        {
            return getIndexOf(item);
        }
        public override int IndexOf(object item)
        {
            return getIndexOf(item as SuggestionItem);
        }
        /// <summary>
        /// Matches by reference, so only the exact visual instance is found; returns -1 when
        /// nothing matches.
        /// </summary>
        int getIndexOf(SuggestionItem item)
        {
            for (int k = 0; k < Count; k++)
            {
                if (this[k] == item)
                    return k;
            }
            return -1;
        }
        internal SuggestionItem findItem(Unit from, Unit to)
        {
            for (int k = 0; k < Count; k++)
            {
                var item = this[k];
                if (item.Conv.UnitFrom == from && item.Conv.UnitTo == to)
                    return item;
            }
            return null;
        }
    }
}
