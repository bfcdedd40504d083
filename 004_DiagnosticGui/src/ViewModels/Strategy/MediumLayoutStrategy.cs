/*
 * Lays out the "Medium" profile: its default entry shows a value of "0", every layout it returns
 * is empty, and updates notify listeners with only the first argument cast to an IDataDisplay.
 */
using Diagnostic.Common.Data.Abstract;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DiagnosticGui.ViewModels.Strategy
{
    public class MediumLayoutStrategy : IProfileLayoutStrategy
    {
        private readonly IProfileLayoutStrategy profileLayoutStrategy;

        public event EventHandler<object[]> OnLayoutUpdated;
        public IDataDisplay DefaultValue { get; }
        public string Name { get; } = "Medium";

        public MediumLayoutStrategy(IProfileLayoutStrategy profileLayoutStrategy)
        {
            this.profileLayoutStrategy = profileLayoutStrategy;
            this.DefaultValue = new Menu.LabelValueViewModel() { ItemLabel = "Water", ItemValue = "0", AttributeName = "None" };
        }

        public Task UpdateLayout(params object[] parameters)
        {
            // Only the first argument is used. An empty call throws IndexOutOfRangeException, and
            // a first argument that is not an IDataDisplay throws InvalidCastException, in both
            // cases before any listener is notified.
            var dataDisplay = (IDataDisplay)parameters[0];
            this.OnLayoutUpdated?.Invoke(this, new[] { dataDisplay });
            return Task.CompletedTask;
        }

        public Task<object> GetLayout(params object[] parameters) => Task.FromResult((object)new Dictionary<IDataDisplay, Menu.ValuesViewModel>());
        

    }
}
