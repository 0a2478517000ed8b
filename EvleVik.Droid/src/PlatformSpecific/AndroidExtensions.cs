/*
 * Picks which native Android view should carry accessibility settings for a Xamarin.Forms element.
 * Layouts use their renderer's own view. Other elements whose renderer is a view group with
 * children use its first child, and otherwise the renderer view itself.
 */
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;

namespace EvleVik.Droid.PlatformSpecific
{
    public static class AndroidExtensions
    {
        public static View GetViewForAccessibility(this VisualElement visualElement)
        {
            // The null-conditional accesses below make a missing renderer yield null.
            var nativeRenderer = Platform.GetRenderer(visualElement);
            if (visualElement is Layout)
            {
                return nativeRenderer?.View;
            }

            if (nativeRenderer is ViewGroup nativeViewGroup && nativeViewGroup.ChildCount > 0)
            {
                return nativeViewGroup.GetChildAt(0);
            }

            return nativeRenderer?.View;
        }

        public static View GetViewForAccessibility(this VisualElement visualElement, View renderer)
        {
            // Without an explicit renderer view, this falls back to looking up the element's
            // registered renderer.
            if (renderer == null)
            {
                return visualElement.GetViewForAccessibility();
            }

            if (visualElement is Layout)
            {
                return renderer;
            }

            if (renderer is ViewGroup nativeViewGroup && nativeViewGroup.ChildCount > 0)
            {
                return nativeViewGroup.GetChildAt(0);
            }

            return renderer;
        }
    }
}
