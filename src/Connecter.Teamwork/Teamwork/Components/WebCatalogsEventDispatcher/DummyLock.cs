/*
 * A lock handle whose disposal does nothing, releasing no resource.
 */
using System;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    class DummyLock : IDisposable
    {
        public void Dispose() {}
    }
}
