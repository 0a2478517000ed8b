/*
 * Shows long or short toast messages and dismisses the last one shown.
 */
namespace EvleVik.Helpers
{
    public interface IToast
    {
        void LongAlert(string message);
        void ShortAlert(string message);
        void DismissLastAlert();
    }
}
