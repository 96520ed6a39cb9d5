
/*
 * Declares an empty marker type that can be passed wherever an IMessage is expected.
 */
namespace Connecter
{
    public class HideInternalFeaturesMessage : IMessage
    {
    }
}
