/*
 * Builds a navigation page of category columns resolved from the container. It rebuilds them only
 * after the data service reports new data, and otherwise just reloads them. GetColumnCount counts
 * the main-database entries that pass FilterData and splits their attribute ids into runs of
 * EntriesPerColumns in dataMap. OnNavigated then creates one column per run plus a trailing one
 * for any remainder. Subclasses supply CategoryName and ConfigureCategory, which runs on each new
 * column before it is named and loaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Diagnostic.Common.Data;
using Diagnostic.Common.Loading;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.Util;
using Diagnostic.Common.ViewModels;
using Diagnostic.Common.ViewModels.Abstract;
using Prism.Ioc;
using Prism.Regions;

namespace DiagnosticGui.ViewModels.Abstract;

public abstract class NavCategoryViewModel<TCategoryViewModel> : NavigationViewModelBase
    where TCategoryViewModel : ILoader, IDataViewModel
{
    #region Constructor

    protected readonly IContainerProvider Container;
    protected readonly IDataService DataService;
    /// <summary>
    /// Maps a column index to the attribute ids that column shows, filled by InitializeAttributes;
    /// indices whose run was empty get no entry.
    /// </summary>
    protected readonly IDictionary<int, int[]> dataMap;

    public ObservableCollection<TCategoryViewModel> Categories { get; }

    protected NavCategoryViewModel(IContainerProvider container, IDataService dataService)
    {
        Container = container;
        DataService = dataService;
        Categories = new ObservableCollection<TCategoryViewModel>();
        dataMap = new Dictionary<int, int[]>();

        dataService.DataReady += DataReady;
    }

    #endregion

    /// <summary>
    /// Starts true so the first navigation builds the columns; DataReady sets it again, and
    /// OnNavigated clears it before rebuilding.
    /// </summary>
    private bool isRefresh = true;

    protected virtual void DataReady(object sender, EventArgs e)
    {
        isRefresh = true;
    }

    #region Record Viewmodels

    protected int EntriesPerColumns = 2;
    protected abstract string CategoryName { get; }
    protected int ColumnsCount = 1;

    protected override async Task OnNavigated(NavigationContext context, CancellationToken token)
    {
        await base.OnNavigated(context, token);

        if (isRefresh)
        {
            isRefresh = false;
            Clear();

            var count = GetColumnCount();

            // The bound is inclusive, so count + 1 columns are built, the last holding what is
            // left after the full runs, or nothing.
            for (var i = 0; i <= count; i++)
            {
                var category = (TCategoryViewModel) Container.Resolve(typeof(TCategoryViewModel));
                var columnName = GetCategoryName(i);
                Categories.Add(category);
                var attribs = GetAttributeId(i);
                // Configured before Load, so the column loads with what ConfigureCategory set; it
                // is already in Categories by then.
                ConfigureCategory(category, i);
                category.Name = columnName;
                await category.Load();
            }
        }
        else
        {
            Refresh();
        }
    }

    /// <summary>
    /// Loads every existing column again with the ids it was configured with, so its values are
    /// read afresh.
    /// </summary>
    protected virtual void Refresh()
    {
        foreach (var category in Categories)
            category.Load();
    }

    private void Clear()
    {
        if (Categories.Count > 0)
        {
            foreach (var category in Categories)
                if (category is IDisposable disposable)
                    disposable.Dispose();

            Categories.Clear();
        }
    }

    protected virtual string GetCategoryName(int columnIndex)
    {
        return $"{CategoryName} {columnIndex + 1}";
    }

    protected abstract void ConfigureCategory(TCategoryViewModel categoryViewModel, int columnIndex);

    /// <summary>
    /// Columns with no map entry, such as an empty remainder column, get an id that no attribute
    /// has, so they list nothing (an empty array or a leading zero would lift the filter).
    /// </summary>
    protected virtual int[] GetAttributeId(int columnIndex)
    {
        return dataMap.ContainsKey(columnIndex) ? dataMap[columnIndex] : new[] { -1 };
    }

    protected virtual int GetColumnCount()
    {
        var result = DataService.Database.dbMain.Where(x => FilterData(x.Value)).ToArray();
        // The entry count is divided by EntriesPerColumns, truncated, and passed through Clamp
        // with 1 as lower bound: 5 entries at 2 per column give 2.5, so 2. With no match,
        // InitializeAttributes is skipped and dataMap keeps its earlier contents.
        var count = (int) (result.Count() / (float) EntriesPerColumns).Clamp(1, float.MaxValue);
        if (result.Any())
        {
            var attributes = result.Select(x => x.Value.cIDList.AttributeID).ToArray();
            InitializeAttributes(count, attributes);
        }

        return count;
    }

    protected virtual bool FilterData(DataField dataField)
    {
        return true;
    }

    protected void InitializeAttributes(int count, byte[] attributes)
    {
        dataMap.Clear();
        // Trace for 5 ids, 2 per column, count 2: column 0 gets ids 0-1, column 1 gets ids 2-3,
        // and column 2 (i == count) gets id 4. With 4 ids, column 2 would be empty and get no
        // entry.
        for (var i = 0; i <= count; i++)
        {
            var data = new List<int>();
            int end;
            int start;
            if (i < count)
            {
                end = (i + 1) * EntriesPerColumns;
                start = Math.Abs(end - EntriesPerColumns);
            }
            else
            {
                end = attributes.Length;
                start = i * EntriesPerColumns;
            }

            // Clips end so a short list, such as 1 id giving count 1, does not index past its last
            // element.
            if (attributes.Length < end)
                end = attributes.Length;

            for (var j = start; j < end; j++)
                data.Add(attributes[j]);

            if (data.Count > 0)
                dataMap.Add(i, data.ToArray());
        }
    }

    #endregion
}
