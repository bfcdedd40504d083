/*
 * Card filter that keeps a data field only when the field's class ID is among the IDs given at
 * construction. Both ID sequences are copied into arrays, so later changes to the source
 * collections do not affect the filter.
 */
using Diagnostic.Common.Data;
using DiagnosticGui.ViewModels.Abstract;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DiagnosticGui.ViewModels.Details
{
    public class ClassCardFilter : ICardFilter
    {
        #region [Properties]
        public string Name { get; }

        public int Count { get; }

        public int[] ClassIds { get; }

        public int[] InstanceIds { get; }

        public ClassCardFilter(string name, int count, IEnumerable<int> classIds, IEnumerable<int> instanceIds)
        {
            this.Name = name;
            this.Count = count;
            this.ClassIds = classIds.ToArray();
            this.InstanceIds = instanceIds.ToArray();
        }

        /// <summary>
        /// Linear scan over ClassIds. InstanceIds and Count play no part in the match.
        /// </summary>
        public bool FilterData(DataField data)
        {
            return ClassIds.Contains(data.cIDList.ClassID);
        }
    }
    #endregion[Properties]
}
