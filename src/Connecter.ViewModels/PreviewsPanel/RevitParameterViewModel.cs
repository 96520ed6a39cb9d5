/*
 * Wraps a RevitParameterInfo for binding and exposes its name, value and parameter group as
 * read-only properties. Each property reads the wrapped object on every get and raises no change
 * notifications of its own.
 */
using Connecter.Model;
using sybelio;

namespace Connecter.ViewModels.PreviewsPanel
{
    internal class RevitParameterViewModel : BaseViewModel
    {
        private readonly RevitParameterInfo mParameterInfo;

        #region Properties

        public string Name
        {
            get { return mParameterInfo.Name; }
        }

        public string Value
        {
            get { return mParameterInfo.Value; }
        }

        public string GroupName
        {
            get { return mParameterInfo.ParameterGroup; }
        }

        #endregion

        #region Ctor

        public RevitParameterViewModel(RevitParameterInfo parameterInfo)
        {
            mParameterInfo = parameterInfo;
        }
        #endregion
    }
}
