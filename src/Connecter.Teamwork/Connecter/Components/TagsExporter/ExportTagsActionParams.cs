/*
 * Carries the three inputs of one tag export: the target file, the top-level tags and the token
 * that cancels it, all set once by the constructor.
 */
using System.Collections.Generic;
using System.Threading;
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Components.TagsExporter
{
    class ExportTagsActionParams
    {
        public FilePath FilePath { get; private set; }
        public IEnumerable<ITag> RootTags { get; private set; }
        public CancellationToken CancellationToken { get; private set; }

        public ExportTagsActionParams(FilePath filePath, IEnumerable<ITag> rootTags, CancellationToken cancellationToken)
        {
            FilePath = filePath;
            RootTags = rootTags;
            CancellationToken = cancellationToken;
        }
    }
}
