/*
 * Defines message objects that describe changes to a material preview, such as the environment
 * map, texture slots, PBR workflow and scene navigation. Each message only stores its constructor
 * arguments behind private setters, so it cannot change after creation and has no behavior of its
 * own.
 */
namespace Connecter.ViewModels.MaterialBuilder
{
    using Connecter.Components.ModelsVisualizer;
    using Connecter.IO;

    class ChangeEnvironmentMap 
    {
        public FilePath FilePath { get; private set; }

        public ChangeEnvironmentMap(FilePath filePath)
        {
            FilePath = filePath;
        }
    }

    /// <summary>
    /// Names the slot by its PbrTextureSlotType value, whereas the inspection and texture messages
    /// carry an IPbrTextureSlot object.
    /// </summary>
    class ChangeTextureStatusMessage
    {
        public PbrTextureSlotType SlotType { get; private set; }
        public bool IsActive { get; private set; }

        public ChangeTextureStatusMessage(PbrTextureSlotType slotType, bool isActive)
        {
            SlotType = slotType;
            IsActive = isActive;
        }
    }

    /// <summary>
    /// InspectTexture holds the requested on or off state for inspecting the given slot's texture.
    /// </summary>
    class ChangeTextureInspectionMode
    {
        public IPbrTextureSlot Slot { get; private set; }
        public bool InspectTexture { get; private set; }

        public ChangeTextureInspectionMode(IPbrTextureSlot slot, bool inspectTexture)
        {
            Slot = slot;
            InspectTexture = inspectTexture;
        }
    }

    /// <summary>
    /// Pairs a slot with the TextureSource that should replace its content.
    /// </summary>
    class ChangeTextureMessage
    {
        public IPbrTextureSlot Slot { get; private set; }
        public TextureSource TextureSource { get; private set; }

        public ChangeTextureMessage(IPbrTextureSlot slot, TextureSource textureSource)
        {
            Slot = slot;
            TextureSource = textureSource;
        }
    }

    class ChangeWorkflowMessage
    {
        public PbrWorkflowType WorkflowType { get; private set; }

        public ChangeWorkflowMessage(PbrWorkflowType workflowType)
        {
            WorkflowType = workflowType;
        }
    }

    /// <summary>
    /// Packages a <see cref="SceneNavigationState"/> in a message.
    /// </summary>
    class SetSceneNavigationStateMessage
    {
        public SceneNavigationState SceneNavigationState { get; private set; }

        public SetSceneNavigationStateMessage(SceneNavigationState sceneNavigationState)
        {
            SceneNavigationState = sceneNavigationState;
        }
    }
}
