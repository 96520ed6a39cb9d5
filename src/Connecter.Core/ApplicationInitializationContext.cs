/*
 * Wraps a WPF SplashScreen built from a resource name and offers diagnostic span hooks for startup
 * code. The splash is shown without auto-close, so it stays up until CloseSplashScreen or Dispose
 * fades it out.
 */
using System;
using System.Windows;

namespace Connecter
{
    public class ApplicationInitializationContext : IDisposable
    {
        private SplashScreen mSplashScreen;

        public ApplicationInitializationContext(string splashScreenResourceName)
        {
            mSplashScreen = new SplashScreen(splashScreenResourceName);
        }

        public void AddDiagnosticsMark(string name)
        {
        }

        public void StartNewDiagnosticConcurrencySpan(string name, int category = 0)
        {
        }

        public void StopCurrentDiagnosticConcurrencySpan()
        {
        }

        public void ShowSplashScreen()
        {
            // autoClose false keeps the splash up until an explicit close, and topMost false lets
            // other windows cover it.
            mSplashScreen.Show(autoClose: false, topMost: false);
        }

        public void CloseSplashScreen()
        {
            // Fades the splash out over half a second instead of hiding it at once.
            mSplashScreen.Close(TimeSpan.FromSeconds(0.5));
        }

        public void Dispose()
        {
            CloseSplashScreen();
            StopCurrentDiagnosticConcurrencySpan();
            GC.SuppressFinalize(this);
        }
    }
}
