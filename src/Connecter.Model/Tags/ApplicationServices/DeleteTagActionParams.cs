/*
 * Carries the tag that a DeleteTagAction removes.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Tags.ApplicationServices
{
	internal class DeleteTagActionParams
	{
		public ITag Tag { get; private set; }

		public DeleteTagActionParams(ITag tag)
		{
			this.Tag = tag;
		}
	}
}
