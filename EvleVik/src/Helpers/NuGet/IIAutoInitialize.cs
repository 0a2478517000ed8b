namespace EvleVik.Helpers.NuGet
{
    /// <summary>
    /// Marker: BaseViewModel.Initialize calls AutoInitialize for view models that carry it, so they
    /// take their properties from the navigation parameters.
    /// </summary>
    public interface IIAutoInitialize
    {
    }
}
