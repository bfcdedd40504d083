using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data.Abstract;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.Util.Abstract;

namespace DiagnosticGui.Service
{
    /// <summary>
    /// Keeps the settings objects added to it and loads or saves them all through the settings
    /// file, each under its own section.
    /// </summary>
    public class DataManager : IDataManager
    {
        private readonly IResourceUtil resourceUtil;
        private readonly List<IStoreValues> items = new List<IStoreValues>();

        public DataManager(IResourceUtil resourceUtil)
        {
            this.resourceUtil = resourceUtil;
        }

        public LoadPriority Priority => LoadPriority.Low;

        public void Add(params object[] parameters)
        {
            lock (items)
            {
                foreach (IStoreValues item in parameters.OfType<IStoreValues>())
                {
                    if (!items.Contains(item))
                    {
                        items.Add(item);
                    }
                }
            }
        }

        public void Remove(params object[] parameters)
        {
            lock (items)
            {
                foreach (IStoreValues item in parameters.OfType<IStoreValues>())
                {
                    items.Remove(item);
                }
            }
        }

        public void Clear()
        {
            lock (items)
            {
                items.Clear();
            }
        }

        public async Task Load(params object[] parameters)
        {
            foreach (IStoreValues item in Snapshot())
            {
                await resourceUtil.LoadSettingAsync(item);
            }
        }

        public async Task Save(params object[] parameters)
        {
            foreach (IStoreValues item in Snapshot())
            {
                await resourceUtil.SaveSettingAsync(item);
            }
        }

        private IStoreValues[] Snapshot()
        {
            lock (items)
            {
                return items.ToArray();
            }
        }
    }
}
