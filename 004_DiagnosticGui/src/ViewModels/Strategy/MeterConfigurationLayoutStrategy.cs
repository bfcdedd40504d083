/*
 * Layout strategy whose default entry is a "None" label with value "0". It returns an empty layout
 * and forwards the first update argument, as an IDataDisplay, to OnLayoutUpdated subscribers.
 */
using Diagnostic.Common.Data.Abstract;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DiagnosticGui.ViewModels.Strategy
{
    public class MeterConfigurationLayoutStrategy : IProfileLayoutStrategy
    {
        public event EventHandler<object[]> OnLayoutUpdated;

        public IDataDisplay DefaultValue { get; }

        /// <summary>
        /// Name can be set and has no initial value, so it stays null until a caller assigns it.
        /// </summary>
        public string Name { get; set; }

        public MeterConfigurationLayoutStrategy()
        {
            this.DefaultValue = new Menu.LabelValueViewModel() { ItemLabel = "None", ItemValue = "0", AttributeName = "None" };
        }

        public Task UpdateLayout(params object[] parameters)
        {
            var dataDisplay = (IDataDisplay)parameters[0];
            this.OnLayoutUpdated?.Invoke(this, new[] { dataDisplay });
            return Task.CompletedTask;
        }

        public Task<object> GetLayout(params object[] parameters) => Task.FromResult((object)new Dictionary<IDataDisplay, Menu.ValuesViewModel>());

    }
}
