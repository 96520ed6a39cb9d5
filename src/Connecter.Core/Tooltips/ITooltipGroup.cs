/*
 * Exposes a set of tooltips together with Start and Stop methods.
 */
using System.Collections.Generic;

namespace Connecter.Tooltips
{
    public interface ITooltipGroup
    {
        IEnumerable<ITooltip> Tooltips { get; }
        void Start();
        void Stop(); 
    }
}
