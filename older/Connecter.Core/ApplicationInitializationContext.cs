/*
 * Owns the startup splash screen for the length of a using block. The constructor loads the splash
 * from a resource name, ShowSplashScreen displays it, and Dispose closes it with a half-second
 * fade.
 */
namespace Connecter
{
    using System;
    using System.Windows;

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
            // The splash neither closes by itself when the app finishes loading nor stays
            // top-most, so it remains until CloseSplashScreen is called.
            mSplashScreen.Show(false, false);
        }

        public void CloseSplashScreen()
        {
            mSplashScreen.Close(TimeSpan.FromSeconds(0.5));
        }

        public void Dispose()
        {
            CloseSplashScreen();
            StopCurrentDiagnosticConcurrencySpan();
        }
    }
}
