using System.Collections.Generic;
using Connecter.IO;
using Connecter.Model.ItemsTypeSystem;

namespace Connecter.Model.ItemsTypeSystem
{
    abstract class ExtensionsUpdate //Intent: Describes an update
    {
        #region Properties
        protected abstract string Extensions { get; } //Intent: Extensions to add to global active extensions list
        public abstract int Version { get; }//Intent: Current update version        
        #endregion

        #region Public methods
        /// <summary>
        /// Custom settings are changed before the global list is rebuilt, so a subclass override
        /// runs first.
        /// </summary>
        public void Apply(IComponentSettingsProvider settingsProvider) //Intent: Applies this update to settings
        {
            UpdateCustomExtensions(settingsProvider);
            UpdateGlobalFileTytesList(settingsProvider); //Intent: Updates the global file types list with extensions from this update, removes duplicates
        }        
        #endregion

        #region Virtual methods
        protected virtual void UpdateCustomExtensions(IComponentSettingsProvider settingsProvider)
        {

        } //Intent: Allow entities to update custom settings before updating global file types list        
        #endregion

        #region Private methods
        /// <summary>
        /// The list is loaded into a HashSet so repeated entries collapse. Set order is not
        /// guaranteed, so the saved string may be reordered.
        /// </summary>
        private void UpdateGlobalFileTytesList(IComponentSettingsProvider settingsProvider)
        {
            var activeExtensionsString = settingsProvider.GetStringValue(ItemTypeSystemSettingsKeys.ActiveExtensions);
            var activeExtensionsArray = StringUtil.ToStringArray(activeExtensionsString, ';');
            var activeExtensions = new HashSet<string>(activeExtensionsArray);

            var extensionsArray = StringUtil.ToStringArray(Extensions, ';');
            foreach (var extension in extensionsArray)
            {
                // Entries are stored in "*ext" form, so "glb" and "*glb" become the same entry. An
                // empty entry would throw here.
                if (extension[0] == '*')
                {
                    activeExtensions.Add(extension);
                }
                else
                {
                    activeExtensions.Add("*" + extension);
                }
            }

            var resultString = StringUtil.ToString(activeExtensions, ';');
            settingsProvider.SetStringValue(ItemTypeSystemSettingsKeys.ActiveExtensions, resultString);
        }        
        #endregion
    }
}
