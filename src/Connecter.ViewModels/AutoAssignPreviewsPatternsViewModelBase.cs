/*
 * Base for dialogs that hold a match pattern builder and an exclude pattern builder. Each is
 * wrapped in an AutoAssignPreviewsPatternBuilderViewModel built from abstract builder, title and
 * pattern-type members. Applying calls OnApply, which by default runs OnSetMatchPattern and then
 * OnSetExcludePattern, and then asks the window to close.
 */
using sybelio.Presentation.WPF.Commands;
using System.Windows.Input;
using Connecter.Components.AutoAssignPreviews;

namespace Connecter.ViewModels
{
    internal abstract class AutoAssignPreviewsPatternsViewModelBase : AutoAssignPreviewsViewModelBase
    {
        private AutoAssignPreviewsPatternBuilderViewModel mMatchPattern;
        private AutoAssignPreviewsPatternBuilderViewModel mExcludePattern;

        protected abstract IMatchPatternBuilder MatchPatternBuilder { get; }
        protected abstract IMatchPatternBuilder ExcludePatternBuilder { get; }
        protected abstract string MatchPatternTitle { get; }
        protected abstract string ExcludePatternTitle { get; }
        protected abstract PatternType PatternType { get; }
        public abstract string Title { get; }

        protected abstract void OnSetMatchPattern();
        protected abstract void OnSetExcludePattern();

        /// <summary>
        /// Created on first read rather than in the constructor, so the derived builder and title
        /// are read only once the derived object exists. Both wrappers share the same PatternType.
        /// </summary>
        public AutoAssignPreviewsPatternBuilderViewModel MatchPattern
        {
            get
            {
                if (mMatchPattern == null)
                    mMatchPattern = new AutoAssignPreviewsPatternBuilderViewModel(MatchPatternTitle, MatchPatternBuilder, PatternType);
                return mMatchPattern;
            }
        }

        public AutoAssignPreviewsPatternBuilderViewModel ExcludePattern
        {
            get
            {
                if (mExcludePattern == null)
                    mExcludePattern = new AutoAssignPreviewsPatternBuilderViewModel(ExcludePatternTitle, ExcludePatternBuilder, PatternType);
                return mExcludePattern;
            }
        }

        #region Command actions

        public ICommand ApplyCommand => mApplyCommand;

        private readonly DelegateCommand mApplyCommand;

        /// <summary>
        /// The close request is raised after OnApply returns; if OnApply throws, the window is not
        /// asked to close.
        /// </summary>
        private void ApplyAction()
        {
            OnApply();
            RaiseCloseWindowRequest();
        }

        private bool CanApply()
        {
            return true;
        }

        #endregion

        /// <summary>
        /// Overrides can add work, or call the base to keep the match-then-exclude order.
        /// </summary>
        protected virtual void OnApply()
        {
            OnSetMatchPattern();
            OnSetExcludePattern();
        }

        protected AutoAssignPreviewsPatternsViewModelBase()
        {
            mApplyCommand = new DelegateCommand(ApplyAction, CanApply);
        }
    }
}
