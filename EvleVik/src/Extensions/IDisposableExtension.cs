/*
 * Adds an IsDisposed flag to IDisposable, so callers can check an object's state before they use
 * it.
 */
using System;

namespace EvleVik.Extensions
{
    public interface IDisposableExtension : IDisposable
    {
        bool IsDisposed { get; }
    }
}
