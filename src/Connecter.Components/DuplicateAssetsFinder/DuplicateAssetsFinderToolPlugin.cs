/*
 * Runs a duplicate-asset search as a tool plugin. Run shows a settings dialog and, unless the user
 * cancels, starts a stopwatch and a one-second dispatcher timer, opens a loading dialog, and hands
 * the chosen settings and a progress object to the finder. Each timer tick writes the elapsed time
 * into OverallTime, which raises PropertyChanged. The progress callback shows that time, the
 * current asset's file name and its match count in the loading dialog. When the search ends or
 * fails, the dialog is stopped and timing halts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Connecter.Extensibility;
using Connecter.Services;
using sybelio.Diagnostics;

namespace Connecter.Components.DuplicateAssetsFinder
{
	public class DuplicateAssetsFinderToolPlugin : ToolPluginBase, INotifyPropertyChanged
	{
		private readonly IDuplicateAssetsFinder mFinder;
		private readonly ISettingsDialog mSettingsDialog;
		private readonly Stopwatch mStopwatch;
		private readonly DispatcherTimer mTimer;
		private DuplicateAssetsFinderProgress mFinderProgress;
		private readonly ILoadingDialogPresenterService mLoadingDialogPresenterService;
		private string mOverallTime; 
		
		public string OverallTime
		{
			get { return mOverallTime; }
			set
			{
				// The check skips the notification when the value is unchanged, including when
				// both values are null.
				if (string.Equals(mOverallTime, value)) return;

				mOverallTime = value;
				OnPropertyChanged("OverallTime"); 	
			}
		}

		[ImportingConstructor]
		public DuplicateAssetsFinderToolPlugin(IDuplicateAssetsFinder finder, ISettingsDialog settingsDialog, ILoadingDialogPresenterService loadingDialogPresenterService) : base("Duplicate Assets Finder", PluginAvailability.Enabled)
		{
			mFinder = finder;
			mSettingsDialog = settingsDialog;
			mLoadingDialogPresenterService = loadingDialogPresenterService;

			mStopwatch = new Stopwatch();
			mTimer = new DispatcherTimer { IsEnabled = true, Interval = TimeSpan.FromSeconds(1.0) };
			mTimer.Tick += OnTimerTickEventHandler;
			// A do-nothing placeholder lets Run dispose mFinderProgress on its first call without
			// a null check.
			mFinderProgress = new DuplicateAssetsFinderProgress(delegate { });
		}

		private void OnTimerTickEventHandler(object sender, EventArgs e)
		{
			// For example, 75 elapsed seconds give "00:01:15 h"; the hh specifier shows only the
			// hours part, so whole days are not shown.
			OverallTime = mStopwatch.Elapsed.ToString("hh\\:mm\\:ss") + " h";
		}

		public override async void Run()
		{
			try
			{
				var result = await ShowDuplicateAssetsFinderToolSettingsDialogAsync().ConfigureAwait(false);
				if (result.UserChoice != DialogUserChoice.Cancel)
				{
					var settings = result.GetSettings<DuplicateAssetsFinderSettings>();

					mFinderProgress.Dispose();
					mTimer.Start();
					// Reset comes before Start so each run is timed from zero instead of adding to
					// the previous run.
					mStopwatch.Reset();
					mStopwatch.Start();
					
					var loadingDialog = await mLoadingDialogPresenterService.ShowLoadingDialogAsync("Searching duplicate assets...", true).ConfigureAwait(false);
					// For example, "00:00:03 h\nphoto.jpg\n2"; when HasMatches is false the count
					// line is "0".
					mFinderProgress = new DuplicateAssetsFinderProgress(match => loadingDialog.UpdateLoadingMessageAsync(OverallTime + "\n" + match.Asset.FileName + "\n" + (match.HasMatches ?  match.MatchedAssets.Count().ToString() : "0")));

					try
					{
						await mFinder.FindDuplicateAssetsAsync(settings, mFinderProgress, mLoadingDialogPresenterService);
					}
					catch (Exception ex)
					{
						// The search's errors are caught here so the finally block still closes
						// the dialog. Because Run is async void, an exception escaping both
						// catches could not be observed by the caller.
						Log.Error(ex, "Error message");
					}
					finally
					{
						loadingDialog.StopLoadingAsync();
						mTimer.Stop();
						mStopwatch.Stop();
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error while starting duplicate assets finder tool plugin");
			}
		}

		private Task<SettingsDialogResult> ShowDuplicateAssetsFinderToolSettingsDialogAsync()
		{
			var options = new SettingsDialogOptions(new DuplicateAssetsFinderSettings())
			{
				Title = "Duplicate assets finder tool settings",
				OKButtonCaption = "OK",
				CancelButtonCaption = "Cancel"
			};

			return mSettingsDialog.ShowDialogAsync(options);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string propertyName)
		{
			// Copying to a local keeps the null check and the call on the same delegate, even if a
			// handler is removed in between.
			var propertyChanged = PropertyChanged;
			propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
