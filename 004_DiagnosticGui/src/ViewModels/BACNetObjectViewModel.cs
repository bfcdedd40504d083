/*
 * Shows objects as columns of read-only attributes, and only while a device connection is up.
 * Attribute names are matched against a regex of the form (obj)(object)(Name|Value)(digits).
 * OnNavigated collects the distinct object parts into objects before it calls the base navigation.
 * GetColumnCount, ConfigureCategory and GetCategoryName all index objects, so objects must be
 * filled first. GetColumnCount pairs each Name attribute with its Value attribute and passes the
 * Value IDs to InitializeAttributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using Diagnostic.Common.Data.Abstract;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.Util;
using DiagnosticGui.ViewModels.Details;
using DiagnosticGui.ViewModels.Menu;
using MaterialDesignThemes.Wpf;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using ReactiveUI;
using clsGlobals = Diagnostic.Common.clsGlobals;

namespace DiagnosticGui.ViewModels
{
    public class BACNetObjectViewModel : PoolingFilteredViewModel<PatternFilteredViewModel>
    {
        private readonly ICommunicationService communicationService;
        /// <summary>
        /// Distinct object parts of the attribute names, in dbMain order; null until OnNavigated
        /// runs with a connection.
        /// </summary>
        private string[] objects = null!;
        private IEnumerable<DataField> attributes = null!;

        protected override string CategoryName => "Object ";

        public BACNetObjectViewModel(IContainerProvider container, IDataService dataService,
            IEventAggregator eventAggregator, ICommunicationService communicationService) : base(container, dataService,
            eventAggregator)
        {
            this.communicationService = communicationService;
        }

        /// <summary>
        /// Joins keys with "|" into one alternation group, so GetPattern("obj", ".+", "Name",
        /// "Value") gives "(obj)(.+)(Name|Value)([0-9]+)"; with no keys the third group is empty.
        /// </summary>
        protected string GetPattern(string typeMarker, string objectMarker, params string[] keys)
        {
            var columnMarker = string.Empty;

            for (var i = 0; i < keys.Length; i++)
            {
                if (i < keys.Length - 1)
                {
                    columnMarker += keys[i] + "|";
                }
                else
                {
                    columnMarker += keys[i];
                }
            }
            return "(" + typeMarker + ")(" + objectMarker + ")(" + columnMarker + ")([0-9]+)";
        }

        protected override async Task OnNavigated(NavigationContext context, CancellationToken token)
        {
            // Without a connection nothing is loaded and the base navigation is not called.
            if (communicationService.Communication.IsConnected)
            {
                attributes = DataService.Database.dbMain.Where(x =>
                        Regex.IsMatch(x.Value.strNameOriginal, GetPattern("obj", ".+", "Name", "Value")))
                    .Select(x => x.Value);

                // The names are joined one per line so that a single Matches call covers them all;
                // "." does not cross a newline, so each match stays within one name.
                var sb = new System.Text.StringBuilder();

                foreach (var attr in attributes)
                {
                    sb.AppendLine(attr.strNameOriginal);
                }

                var matches = Regex.Matches(sb.ToString(), GetPattern("obj", ".+", "Name", "Value"));
                var collectedByRegexMatch = new List<string>();
                foreach (Match match in matches)
                {
                    // Group 2 is the object part: for "objFanValue12" the greedy .+ backs off to
                    // "Fan", leaving "Value" and "12" to groups 3 and 4.
                    collectedByRegexMatch.Add(match.Groups[2].Value);
                }


                // Distinct merges the Name and Value entries of one object, so "objFanName3" and
                // "objFanValue3" give a single entry "Fan".
                objects = collectedByRegexMatch.Distinct().ToArray();

                // One entry per object is set before the base navigation runs; GetColumnCount lays
                // out the Value attributes this many to a column.
                EntriesPerColumns = objects.Length;

                await base.OnNavigated(context, token);
            }
        }

        protected override int GetColumnCount()
        {
            // Only Name attributes pass FilterData.
            var filteredAttributes = DataService.Database.dbMain
                .Where(x => FilterData(x.Value));

            // The base builds the columns 0 to this count, one per object.
            var columnCount = objects.Length - 1;

            if (filteredAttributes.Any())
            {
                var supportAttributes = new List<byte>();

                foreach (var element in filteredAttributes)
                {
                    // Replace changes every "Name" in the string, so "objFanName3" is looked up as
                    // "objFanValue3".
                    var name = element.Value.strNameOriginal.Replace("Name", "Value");

                    // With no match, FirstOrDefault yields a default pair whose Value is null, so
                    // a Name attribute without a Value partner adds no ID.
                    var secondAttr = DataService.Database.dbMain.FirstOrDefault(x => string.Equals(x.Value.strNameOriginal, name)).Value;

                    if (secondAttr is not null)
                    {
                        supportAttributes.Add(secondAttr.cIDList.AttributeID);
                    }
                }

                // Called only when at least one Name attribute exists; the IDs keep dbMain order.
                InitializeAttributes(columnCount, supportAttributes.ToArray());
            }

            return columnCount;
        }

        protected override void ConfigureCategory(PatternFilteredViewModel categoryViewModel, int columnIndex)
        {
            categoryViewModel.TypeMarker = "obj";
            categoryViewModel.NameMarker = "Name";
            // columnIndex picks the object whose Name, Value and Desc attributes this category
            // shows; editing is turned off.
            categoryViewModel.ObjectMarker = objects[columnIndex];
            categoryViewModel.ValueMarker = "Value";
            categoryViewModel.DescriptionMarker = "Desc";
            categoryViewModel.ForceReadOnly = true;
        }

        protected override string GetCategoryName(int columnIndex)
        {
            var secondName = objects[columnIndex];
            // CategoryName already ends in a space, so the column for "Fan" is titled "Object
            // Fan", with two spaces.
            return CategoryName + " " + secondName;
        }

        protected override bool FilterData(DataField dataField)
        {
            // Matches names with "obj", an object part, "Name" and digits, such as "objFanName3";
            // the match is not anchored, so it can sit inside a longer name.
            return Regex.IsMatch(dataField.strNameOriginal, GetPattern("obj", ".+", "Name"));
        }
    }
}
