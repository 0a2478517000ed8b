/*
 * Exposes a read-only identifier string for the phone.
 */
namespace EvleVik.Helpers
{
    public interface IPhoneIdentifier
    {
        string Id { get; }
    }
}
