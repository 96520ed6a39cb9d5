using System.Windows;
using System.Windows.Controls;
using Connecter;

namespace Connecter.Controls
{
    /// <summary>
    /// Button which opens URL stored in <see cref="OpenUrlButton.UrlProperty" />.
    /// </summary>
    public class OpenUrlButton : Button
    {
        /// <summary>
        /// The web URL.
        /// </summary>
        public static readonly DependencyProperty UrlProperty = DependencyProperty.Register(
            "Url", typeof(string), typeof(OpenUrlButton), new PropertyMetadata(null));

        /// <summary>
        /// The web URL.
        /// </summary>
        public string Url
        {
            get { return (string)GetValue(UrlProperty); }
            set { SetValue(UrlProperty, value); }
        }
        

        /// <summary>
        /// Performs the <see cref="OpenUrlButton.Url"/>.
        /// </summary>
        protected override void OnClick()
        {
            // Click and the command run first, so they fire even when no URL is set.
            base.OnClick();

            var url = Url;
            // A null or empty Url makes the click do nothing beyond the base click. Any other
            // value is passed on unchecked.
            if (StringUtil.IsNotNullOrEmpty(url))
            {
                WindowsUtils.TryOpenUrl(url);
            }
        }
    }
}
