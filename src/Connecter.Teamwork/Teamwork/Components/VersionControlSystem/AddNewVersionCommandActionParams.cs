/*
 * Holds the items and the mode for adding a new version, with Normal as the default mode. Both
 * properties are set only in the constructor.
 */
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.Components.VersionControlSystem {
    internal class AddNewVersionCommandActionParams {
        public IEnumerable<IBaseItem> Items { get; private set; }
        public AddNewVersionCommandActionMode Mode { get; private set; }

        /// <summary>
        /// The item sequence is kept as the given reference.
        /// </summary>
        public AddNewVersionCommandActionParams(IEnumerable<IBaseItem> items, AddNewVersionCommandActionMode mode = AddNewVersionCommandActionMode.Normal) {
            Items = items;
            Mode = mode;
        }
    }
}
