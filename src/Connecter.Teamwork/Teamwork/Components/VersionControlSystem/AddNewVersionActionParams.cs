/*
 * Bundles every input needed to add a new version into one object that is set once through the
 * constructor and read through get-only public properties. The item being versioned is not stored
 * separately but read from the target, so the target and the item always agree.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem
{
    using Connecter.Model;
    using Connecter.Model.BusinessObjects;
    using Connecter.Model.Items;
    using System;
    using System.Collections.Generic;

    internal class AddNewVersionActionParams
    {
        /// <summary>
        /// Each argument is stored as given, with no null or empty checks; the customPreviewSource
        /// argument becomes the plural CustomPreviewSources property.
        /// </summary>
        public AddNewVersionActionParams(AddNewVersionTarget target, string description, IEnumerable<Status> statuses, IEnumerable<CustomVersionPreviewSource> customPreviewSource, string comment, VersionPublisher publisher, AddNewVersionContentSource contentSource, IProgress<StoreFileContentProgressData> uploadProgress)
        {
            Target = target;
            Description = description;
            Statuses = statuses;
            CustomPreviewSources = customPreviewSource;
            Comment = comment;
            Publisher = publisher;
            UploadProgress = uploadProgress;
            ContentSource = contentSource;
        }

        /// <summary>
        /// Derived on every read from Target, so a null target makes this getter throw
        /// NullReferenceException.
        /// </summary>
        public BaseItem Item
        {
            get { return this.Target.Item; }
        }

        /// <summary>
        /// Setters are private, so values can change only inside this class after construction.
        /// </summary>
        public AddNewVersionTarget Target { get; private set; }

        public string Description { get; private set; }

        public IEnumerable<Status> Statuses { get; private set; }
        
        public IEnumerable<CustomVersionPreviewSource> CustomPreviewSources { get; private set; }

        public string Comment { get; private set; }

        public VersionPublisher Publisher { get; private set; }
        
        public AddNewVersionContentSource ContentSource { get; private set; }

        public IProgress<StoreFileContentProgressData> UploadProgress { get; private set; }
    }
}
