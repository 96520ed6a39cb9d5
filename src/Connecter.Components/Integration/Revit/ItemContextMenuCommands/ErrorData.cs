/*
 * Pairs an asset with a message describing what went wrong for it. UnexpectedError builds one with
 * a fixed generic message.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Components.Integration.Revit.ItemContextMenuCommands
{
    class ErrorData
    {
        public static ErrorData UnexpectedError(IBaseItem asset)
        {
            return new ErrorData(asset, "Unexpected error occured");
        }

        /// <summary>
        /// Set only through the constructor.
        /// </summary>
        public IBaseItem Asset { get; private set; }
        public string ErrorMessage { get; private set; }

        public ErrorData(IBaseItem asset, string errorMessage)
        {
            Asset = asset;
            ErrorMessage = errorMessage;
        }
    }
}
