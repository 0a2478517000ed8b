/*
 * Where a transit button appears, numbered from 1: Toolbar 1, Button 2, Hidden 3. A value of 0
 * matches none.
 */
namespace SH.Shared.Transit
{
    public enum TransitButton
    {
        Toolbar = 1,

        Button,

        Hidden
    }
}
