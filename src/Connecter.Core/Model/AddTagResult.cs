/*
 * Outcome of adding a tag, either canceled with no tag or successful with the tag. The private
 * constructor leaves the two factory methods as the only way to create one.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    public class AddTagResult
    {
        private AddTagResult()
        {
        }

        public static AddTagResult Canceled()
        {
            return new AddTagResult();
        }

        public static AddTagResult Successful(ITag tag)
        {
            return new AddTagResult { Tag = tag };
        }

        public ITag Tag { get; private set; }

        public bool IsCanceled
        {
            get
            {
                // Cancellation is inferred from a null Tag, so Successful(null) also reads as
                // canceled.
                return this.Tag == null;
            }
        }
    }
}
