/*
 * Shape for enum-like classes: an integer Id with a name and a description.
 */
namespace EvleVik.Models.Enums.Common
{
    public interface IEnumClass
    {
        int Id { get; }

        string Name { get; }

        string Description { get; }
    }
}
