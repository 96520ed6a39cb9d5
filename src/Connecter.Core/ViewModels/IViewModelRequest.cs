/*
 * A request a view model raises through an event so the view can react.
 */
using System;
using JetBrains.Annotations;

namespace Connecter.ViewModels
{
    public interface IViewModelRequest
    {
        event EventHandler Raised;
    }
}
