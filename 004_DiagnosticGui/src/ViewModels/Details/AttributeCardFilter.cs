using Diagnostic.Common.Data;
using DiagnosticGui.ViewModels.Abstract;
using System.Collections.Generic;
using System.Linq;

namespace DiagnosticGui.ViewModels.Details
{
    /// <summary>
    /// Filters data fields by a given set of attributes: a field passes when its class, instance
    /// and attribute ids are those of one of the attributes. ClassIds and InstanceIds are the
    /// distinct ids of the attributes, in their order.
    /// </summary>
    public class AttributeCardFilter : ICardFilter
    {
        #region [Properties]
        private readonly clsIDList[] ids;

        public string Name { get; }

        public int Count { get; }

        public int[] ClassIds { get; }

        public int[] InstanceIds { get; }

        public AttributeCardFilter(string name, int count, IEnumerable<DataField> attributes)
        {
            this.Name = name;
            this.Count = count;
            // The sequence is read once, so a lazy query is not run again by FilterData.
            this.ids = attributes.Select(x => x.cIDList).ToArray();
            this.ClassIds = ids.Select(x => (int)x.ClassID).Distinct().ToArray();
            this.InstanceIds = ids.Select(x => (int)x.InstanceID).Distinct().ToArray();
        }

        /// <summary>
        /// An empty set of attributes rejects every field.
        /// </summary>
        public bool FilterData(DataField data)
        {
            return ids.Contains(data.cIDList);
        }
        #endregion [Properties]
    }
}
