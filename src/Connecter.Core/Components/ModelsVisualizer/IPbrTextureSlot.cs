/*
 * Read-only view of one PBR texture slot, whose changes are reported through
 * INotifyPropertyChanged.
 */
namespace Connecter.Components.ModelsVisualizer
{
    using System.ComponentModel;

    public interface IPbrTextureSlot : INotifyPropertyChanged
    {
        bool IsActive { get; }

        PbrTextureSlotType SlotType { get; }

        TextureSource TextureSource { get; }
    }
}
