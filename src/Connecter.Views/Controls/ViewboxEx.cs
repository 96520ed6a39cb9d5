/*
 * Makes Viewbox's non-public static ComputeScaleFactor callable from outside. The static
 * constructor finds the method once by reflection and binds it to a typed delegate, and each call
 * then goes straight through that delegate.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Connecter.Controls
{
    public class ViewboxEx
    {
        private static Func<Size, Size, Stretch, StretchDirection, Size> mComputeScaleFactorFunc;

        static ViewboxEx()
        {
            MethodInfo method = typeof(Viewbox).GetMethod("ComputeScaleFactor", BindingFlags.Static | BindingFlags.NonPublic);
            // If the method is not found or its signature does not match this Func, CreateDelegate
            // throws and the type fails to initialize.
            mComputeScaleFactorFunc = (Func<Size, Size, Stretch, StretchDirection, Size>) Delegate.CreateDelegate(typeof(Func<Size, Size, Stretch, StretchDirection, Size>), method);
        }

        public static Size ComputeScaleFactor(Size availableSize, Size contentSize, Stretch stretch, StretchDirection stretchDirection)
        {
            return mComputeScaleFactorFunc.Invoke(availableSize, contentSize, stretch, stretchDirection);
        }
    }
}
