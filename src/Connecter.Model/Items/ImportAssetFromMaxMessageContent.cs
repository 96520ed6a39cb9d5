
/*
 * Message content for an asset import. It adds a string AssetType to the fields inherited from
 * AddUpdateMessageContentBase.
 */
namespace Connecter.Model.Items
{
    public class ImportAssetFromMaxMessageContent : AddUpdateMessageContentBase
    {
        //---------------------------------------------------------------------------------------------------------------------
        // Properties
        //---------------------------------------------------------------------------------------------------------------------

        public string AssetType
        {
            get;
            set;
        }
    }
}
