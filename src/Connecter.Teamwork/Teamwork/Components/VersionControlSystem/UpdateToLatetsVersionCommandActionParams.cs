/*
 * Holds the items and mode for an update-to-latest action. Both values are set only in the
 * constructor. Mode defaults to Normal.
 */
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.Model;
using Connecter.Model.Items;
using Connecter.UI.Items;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal class UpdateToLatetsVersionCommandActionParams
    {
        /// <summary>
        /// The sequence is kept as passed, so a lazy query is re-evaluated each time it is
        /// enumerated.
        /// </summary>
        public IEnumerable<IBaseItem> Items { get; private set; }
        public UpdateToLatetsVersionCommandActionMode Mode { get; private set; }

        public UpdateToLatetsVersionCommandActionParams(IEnumerable<IBaseItem> items, UpdateToLatetsVersionCommandActionMode mode = UpdateToLatetsVersionCommandActionMode.Normal)
        {
            Items = items;
            Mode = mode;
        }
    }
}
