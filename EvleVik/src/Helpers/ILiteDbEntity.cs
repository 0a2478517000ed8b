/*
 * An entity with a settable Id whose key type the implementer picks through TKey.
 */
namespace EvleVik.Helpers
{
    public interface ILiteDbEntity<TKey>
    {
        TKey Id { get; set; }
    }
}
