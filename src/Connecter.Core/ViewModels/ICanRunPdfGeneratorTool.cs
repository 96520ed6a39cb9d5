/*
 * Reports whether the PDF generator tool can run.
 */
using Connecter.Components;
using JetBrains.Annotations;

namespace Connecter.ViewModels
{
    public interface ICanRunPdfGeneratorTool
    {
        bool CanRun { get; }
    }
}
