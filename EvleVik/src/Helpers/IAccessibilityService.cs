/*
 * Screen-reader support: reports whether VoiceOver is running, moves focus, sets an element's
 * control type, and makes announcements, with ForcedAnnouncement as a second variant.
 */
using Xamarin.Forms;

namespace EvleVik.Helpers
{
    public interface IAccessibilityService
    {
        bool IsVoiceOverRunning { get; }

        void SetFocus(VisualElement element);

        void SetControlType(VisualElement element, ControlType controlType);

        void Announcement(string text);

        void ForcedAnnouncement(string text);
    }
}
