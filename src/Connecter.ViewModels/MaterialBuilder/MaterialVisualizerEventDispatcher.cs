/*
 * Routes one event object to the material visualizer of the given viewport view model. The event's
 * runtime type is tested against a fixed series of types in order. The first match makes one call
 * and returns, and an object matching none is ignored. Any exception from a branch is logged and
 * not rethrown, so callers never see dispatch failures.
 */
using System;
using sybelio.Diagnostics;
using Connecter.Components.MaterialBuilder;
using Connecter.Components.ModelsVisualizer;
using Connecter.Input;
using Connecter.Model;

namespace Connecter.ViewModels.MaterialBuilder
{
    internal static class MaterialVisualizerEventDispatcher
    {
        public static void DispatchToMaterialBuilder(MaterialBuilderInteractiveViewportViewModel interactiveViewportViewModel, object evnt)
        {
            try
            {
                // Read once before the type tests; a null view model throws here and ends up in
                // the catch below.
                var materialVisualizer = interactiveViewportViewModel.MaterialVisualizer;
                // Input events dispatch themselves against the visualizer rather than being
                // handled here.
                if (evnt is InputEvent)
                {
                    var inputEvent = evnt as InputEvent;
                    inputEvent.Dispatch(materialVisualizer);
                    return;
                }

                if (evnt is ChangeTextureMessage)
                {
                    var msg = evnt as ChangeTextureMessage;
                    // Only the slot's type is passed on, not the slot object.
                    materialVisualizer.ChangeTexture(msg.Slot.SlotType, msg.TextureSource);
                    return;
                }

                if (evnt is ChangeWorkflowMessage)
                {
                    var msg = evnt as ChangeWorkflowMessage;
                    materialVisualizer.ChangeWorkflowType(msg.WorkflowType);
                    return;
                }

                if (evnt is LoadMaterialMessage)
                {
                    var msg = evnt as LoadMaterialMessage;
                    // The only branch that returns data: the result is written onto the message so
                    // the sender can read it after dispatch. If LoadMaterial throws, the result is
                    // left unset.
                    msg.LoadMaterialResult = materialVisualizer.LoadMaterial(msg.MaterialSource, msg.RenderingQuality);
                    return;
                }

                if (evnt is RemoveTexture)
                {
                    var msg = evnt as RemoveTexture;
                    materialVisualizer.RemoveTexture(msg.Slot.SlotType);
                    return;
                }

                // InspectTexture true enters inspection for the message's slot; false exits
                // inspection without using the slot.
                if (evnt is ChangeTextureInspectionMode)
                {
                    var msg = evnt as ChangeTextureInspectionMode;
                    if (msg.InspectTexture)
                    {
                        materialVisualizer.EnterTextureInspectionMode(msg.Slot);
                    }
                    else
                    {
                        materialVisualizer.ExitTextureInspectionMode();
                    }
                    return;
                }

                if (evnt is ChangeTextureStatusMessage)
                {
                    var msg = evnt as ChangeTextureStatusMessage;
                    materialVisualizer.ChangeTextureStatus(msg.SlotType, msg.IsActive);
                    return;
                }

                if (evnt is ChangeEnvironmentMap)
                {
                    var msg = evnt as ChangeEnvironmentMap;
                    materialVisualizer.ChangeEnvironmentMap(msg.FilePath);
                    return;
                }
                if (evnt is SetSceneNavigationStateMessage)
                {
                    var msg = evnt as SetSceneNavigationStateMessage;
                    materialVisualizer.SetNavigationState(msg.SceneNavigationState);
                    return;
                }
                // Checked last; it runs the event's own action and does not use the visualizer.
                if (evnt is InvokeActionEvent)
                {
                    var invokeEvent = evnt as InvokeActionEvent;
                    invokeEvent.Invoke();
                    return;
                }
            }
            catch (Exception ex)
            {
                sybelio.Diagnostics.Log.Error(ex, "Error while dispathing event");
            }
        }
    }
}
