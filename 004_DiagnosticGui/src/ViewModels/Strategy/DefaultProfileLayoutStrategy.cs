/*
 * Supplies the fallback profile layout: a placeholder default entry labelled "None", an empty
 * layout map, and an update call that passes its arguments unchanged to layout listeners.
 */
using Diagnostic.Common.Data.Abstract;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DiagnosticGui.ViewModels.Strategy
{
    public class DefaultProfileLayoutStrategy : IProfileLayoutStrategy
    {
        public string Name => "Default Profile";

        public event EventHandler<object[]> OnLayoutUpdated;

        public IDataDisplay DefaultValue { get; }

        public DefaultProfileLayoutStrategy()
        {
            this.DefaultValue = new Menu.LabelValueViewModel() { ItemLabel = "None", ItemValue = "None", AttributeName = "None" };
        }

        /// <summary>
        /// Each call builds a new, empty dictionary and returns it as an already completed task, so
        /// callers awaiting it never wait.
        /// </summary>
        public Task<object> GetLayout(params object[] parameters) => Task.FromResult((object)new Dictionary<IDataDisplay, Menu.ValuesViewModel>());

        public Task UpdateLayout(params object[] parameters)
        {
            this.OnLayoutUpdated?.Invoke(this, parameters);
            return Task.CompletedTask;
        }

    }
}
