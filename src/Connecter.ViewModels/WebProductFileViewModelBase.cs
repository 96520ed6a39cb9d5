/*
 * Wraps one web product file for display, exposing its name, a formatted size and its match
 * status. Model property changes are queued through the containing view model's dispatcher service
 * and re-raised as view-model notifications. The subscription to those changes is removed on
 * dispose.
 */
using Connecter.Model.BusinessObjects.WebProducts;
using sybelio.IO;
using sybelio.Linq;
using System;

namespace Connecter.ViewModels
{
    internal class WebProductFileViewModelBase : BaseViewModel
    {
        protected readonly IWebProductFile mProductFile;
        protected readonly WebProductDetailsFilesViewModelBase mContainingVM;

        string mSize;

        public string Name
        {
            get { return mProductFile.FileName; }
        }
        public string Size
        {
            get
            {
                // The readable size is computed on first read and cached, so later changes to
                // FileSize do not show.
                if (mSize == null)
                    mSize = mProductFile.FileSize.GetSizeReadable();

                return mSize;
            }
        }
        public bool IsMatchedToPhysicalFile
        {
            get { return mProductFile.IsMatchedToPhysicalFile; }
        }
        public WebProductFileViewModelBase(IWebProductFile productfile,
                   WebProductDetailsFilesViewModelBase containingVM)
        {
            mProductFile = productfile;
            mContainingVM = containingVM;

            mProductFile.PropertyChanged += OnProductFilePropertyChanged;
        }
        void OnProductFilePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Notifications are queued through the containing view model's DispatcherService
            // rather than raised directly from the model's event.
            mContainingVM.DispatcherService.BeginInvoke(
                   () => OnProductFilePropertyChanged(e.PropertyName));
        }
        protected virtual void OnProductFilePropertyChanged(string propName)
        {
            // Only IsMatchedToPhysicalFile is forwarded; changes to any other property name are
            // ignored unless a subclass overrides this.
            if (propName.Equals(ExpressionsUtils.GetPropertyName(() =>
                                           mProductFile.IsMatchedToPhysicalFile)))
            {
                OnPropertyChanged(() => IsMatchedToPhysicalFile);
            }
        }
        protected override void OnDispose()
        {
            base.OnDispose();

            mProductFile.PropertyChanged -= OnProductFilePropertyChanged;
        }
    }
}
