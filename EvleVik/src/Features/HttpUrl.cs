/*
 * Holds the backend base address as one constant for code that builds request addresses.
 */
namespace EvleVik.Features
{
    public static class HttpUrl
    {
        public const string BaseUrl = "https://backend.example";
    }
}
