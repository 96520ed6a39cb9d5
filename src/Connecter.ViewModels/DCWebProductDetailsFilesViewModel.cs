/*
 * Builds the file list for a DC web product and matches it against a directory on disk.
 * InitializeCollection wraps each file that is not user-added, dropping repeated file names within
 * one resource package, then sorts and groups the list by package name. MatchWithPhysicalFiles
 * cancels any running match, then starts a new one through the match manager with a subscription
 * whose callbacks share two counters. The counters are reset when a run starts and added to on
 * each result, and the finished run's summary is shown unless the details window has closed.
 */
using System;
using System.Collections;
using System.Linq;
using Connecter.Components.Lightbox;
using Connecter.Composition;
using Connecter.IO;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Model.BusinessObjects.WebProducts;
using Connecter.Model.WebProducts.DC;
using Connecter.Services;
using sybelio.Diagnostics;
using System.Collections.Generic;
using System.Windows.Data;
using sybelio.IO;


namespace Connecter.ViewModels
{
    internal class DCWebProductDetailsFilesViewModel : WebProductDetailsFilesViewModelBase
    {
        readonly IDCWebProductFilesMatchManager mDCWebProductFilesMatchManager;

        /// <summary>
        /// Subscription for the current match run; it is set to null once the run ends.
        /// </summary>
        SupplySubscription<ProductFilesMatchResult> mFilesMatchingSubscription;

        /// <summary>
        /// Totals for the current run only: zeroed in OnFilesMatchingStarted and summed in
        /// OnFilesMatched.
        /// </summary>
        int mMatchedFilesDuringLastMatchCnt;
        int mUserAddedFilesDuringLastMatchCnt;


        public DCWebProductDetailsFilesViewModel(IDCWebProduct webproduct,
                   IMessageMediator messageMediator, WebProductDetailsViewModel containingVM)
            : base(webproduct, messageMediator, containingVM)
        {
            mDCWebProductFilesMatchManager =
                            CompositionCore.Get<IDCWebProductFilesMatchManager>();

            CalcMatchedFilesCounter();
        }
        protected override void InitializeCollection()
        {
            // add files according to their package

            var dcFiles = mWebProduct.ProductFiles.Where(pf => !pf.IsUserAdded).Cast<IDCWebProductFile>();

            // Files are deduplicated by name per package Index, keeping the first. Example:
            // package 1 holding a.txt twice and package 2 holding a.txt once gives two view
            // models.
            var groups = dcFiles.GroupBy(pf => pf.DCResourcePackage.Index);
            HashSet<string> matchedFilenames;

            foreach (var fpg in groups)
            {
                matchedFilenames = new HashSet<string>();

                foreach (var df in fpg)
                {
                    if (matchedFilenames.Add(df.FileName))
                        mFiles.Add(new DCWebProductFileViewModel(df, this));
                }
            }

            // The sort orders items by package name, then by file name, ignoring case. The
            // grouping reads GroupName, which is the package name.
            mFilesCollectionView.CustomSort = new DCFilesComparer();
            mFilesCollectionView.GroupDescriptions.Add(new PropertyGroupDescription("GroupName"));
        }
        protected override void MatchWithPhysicalFiles(DirectoryPath path)
        {
            // The earlier run is cancelled before the field is overwritten, so that run does not
            // keep working once nothing refers to it.
            CancelAnyUnfinishedFilesMatching();

            mFilesMatchingSubscription = new SupplySubscription<ProductFilesMatchResult>(
                                  OnFilesMatched, OnFilesMatchingStarted, OnFilesMatchingEnded,
                                  OnFilesMatchingErrored);

            IsMatchingFiles = true;

            mDCWebProductFilesMatchManager
                .MatchFilesFromFileSystem(mFilesMatchingSubscription,
                                          new[] { mWebProduct }, path);
        }
        void OnFilesMatched(string sid, ProductFilesMatchResult res)
        {
            // The counts accumulate because one run may report several results.
            mMatchedFilesDuringLastMatchCnt += res.MatchedProductFilesCount;
            mUserAddedFilesDuringLastMatchCnt += res.UserAddedFilesCount;

            CalcMatchedFilesCounter();
            OnPropertyChanged("MatchedFilesCountStr");

            // Every item is told to re-raise its match status. The cast holds because
            // InitializeCollection adds only DCWebProductFileViewModel items.
            foreach (var vm in mFiles)
            {
                ((DCWebProductFileViewModel)vm).RefreshIsMatchedProperty();
            }
        }
        void OnFilesMatchingStarted(string sid)
        {
            mMatchedFilesDuringLastMatchCnt = 0;
            mUserAddedFilesDuringLastMatchCnt = 0;
        }
        void OnFilesMatchingEnded(string sid)
        {
            IsMatchingFiles = false;
            mFilesMatchingSubscription = null;

            // The busy flag and the subscription are cleared even when no dialog is shown.
            if (mContainingVM.IsDetailsWindowClosed)
                return;

            string msg = string.Empty;

            // Example: 3 matched with earlier matches present and 1 user file gives "found 3
            // additional files from this product,\nand 1 file was added as a user file". 0 matched
            // with none earlier and 2 user files gives "could not find any files from this
            // product,\nbut 2 files were added as user files".
            if (mMatchedFilesDuringLastMatchCnt == 0)
            {
                if (mAllMatchedFilesCnt == 0)
                    msg = "could not find any files from this product";
                else
                    msg = "could not find any additional files from this product";
            }
            else
            {
                if (mAllMatchedFilesCnt == 0)
                    msg = $"found {mMatchedFilesDuringLastMatchCnt} files from this product";
                else
                    msg = $"found {mMatchedFilesDuringLastMatchCnt} additional files from this product";
            }

            if (mUserAddedFilesDuringLastMatchCnt > 0)
            {
                if (mMatchedFilesDuringLastMatchCnt == 0)
                    msg += ",\nbut ";
                else
                    msg += ",\nand ";

                if (mUserAddedFilesDuringLastMatchCnt == 1)
                    msg += "1 file was added as a user file";
                else
                    msg += $"{mUserAddedFilesDuringLastMatchCnt} files were added as user files";
            }

            mContainingVM.MessageDialog.ShowInfo(msg, "Continue");
        }
        void OnFilesMatchingErrored(string sid, Exception x)
        {
            // The exception is logged even if the window has closed; only the dialog is skipped.
            Log.Error(x, "exception while trying to match with physical files");

            if (mContainingVM.IsDetailsWindowClosed)
                return;

            mContainingVM.MessageDialog.ShowError(
                "Connecter was unable to look for matches\nin that directory",
                "Continue");
        }
        void CancelAnyUnfinishedFilesMatching()
        {
            if (mFilesMatchingSubscription != null)
            {
                // Only a run that has not started or is still working is cancelled; a run in any
                // other state is left as it is.
                if (mFilesMatchingSubscription.State==SubscriptionState.NotStarted ||
                    mFilesMatchingSubscription.State==SubscriptionState.Working)
                    mFilesMatchingSubscription.Cancel();
            }
        }
        void CalcMatchedFilesCounter()
        {
            mAllMatchedFilesCnt = mFiles.Count(fvm => fvm.IsMatchedToPhysicalFile);
        }
        protected override void OnDispose()
        {
            base.OnDispose();
            // Disposing also stops a pending match, so its callbacks do not act on a disposed view
            // model.
            CancelAnyUnfinishedFilesMatching();
        }

        /// <summary>
        /// Both arguments must be DCWebProductFileViewModel, or the casts throw. Package names are
        /// compared first, case-insensitively, and file names only break ties.
        /// </summary>
        internal class DCFilesComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                DCWebProductFileViewModel vm1 = (DCWebProductFileViewModel)x;
                DCWebProductFileViewModel vm2 = (DCWebProductFileViewModel)y;

                string pkgName1 = vm1.DCResourcePackage.Name;
                string pkgName2 = vm2.DCResourcePackage.Name;

                int res = string.Compare(pkgName1, pkgName2, true);
                if (res != 0)
                    return res;

                return string.Compare(vm1.Name, vm2.Name, true);
            }
        }
    }
}
