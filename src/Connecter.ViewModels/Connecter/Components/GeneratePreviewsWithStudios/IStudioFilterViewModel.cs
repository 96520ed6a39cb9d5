/*
 * Contract for a studio filter: it reports whether it is active, raises RequiredRefresh, can be
 * reset or refreshed from studio view models, and tests each one through PassesFilter.
 */
using System;
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
  internal interface IStudioFilterViewModel
  {
    bool IsActive { get; }
    event EventHandler RequiredRefresh;
    void Reset();
    void Refresh(IEnumerable<StudioViewModel> studioViewModels);
    bool PassesFilter(StudioViewModel studioViewModel);
  }
}
