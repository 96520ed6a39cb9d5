/*
 * Holds the Code Contracts conditions for IResizableBase; its members carry no behaviour beyond
 * those conditions.
 */
using System.Diagnostics.Contracts;

namespace Connecter.Controls
{
    [ContractClassFor(typeof(IResizableBase))]
    internal abstract class IResizableBaseContracts : IResizableBase
    {
        public bool IsResized
        {
            get
            {
                // The condition reduces to this: the result is false, or ResizingInfo is non-null
                // when the result is true.
                Contract.Ensures(
                    !Contract.Result<bool>() || (Contract.Result<bool>() && ResizingInfo != null),
                    "ResizingInfo is allocated only if resized is true");
                return default(bool);
            }
        }

        public void BeginResize()
        {
        }

        public void EndResize()
        {
        }

        public void TryUpdateRect(RectResingInfo resizingInfo)
        {
        }
    }
}
