/*
 * Disposable proxy that is initialized and reset with untyped parameter lists.
 */
using System;

namespace Diagnostic.Common.Data.Abstract
{
    public interface IProxy : IDisposable
    {
        void Initialize(params object[] parameters);

        void Reset(params object[] parameters);
    }
}
