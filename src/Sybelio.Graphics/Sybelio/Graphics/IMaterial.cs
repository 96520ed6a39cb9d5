/*
 * Common contract for disposable materials that carry an additional parameter set.
 */
using System;
using System.Drawing;

namespace Sybelio.Graphics
{
    public interface IMaterial : IDisposable
    {
        ParameterSet AdditionalParameters { get; }
    }
}
