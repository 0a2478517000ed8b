/*
 * Control kinds passed to IAccessibilityService.SetControlType. Default is 0.
 */
using Xamarin.Forms;

namespace EvleVik.Helpers
{
	public enum ControlType
    {
        Default,

        Button
    }
}
