/*
 * Provides a "3MF METADATA" section for items recognised as 3MF files: a shared factory, exported
 * through MEF, checks each item and creates a provider bound to that item and a cancellation
 * token. The provider opens the item's file as a zip archive, parses the "3D/3dmodel.model" entry
 * as XML, and turns each top-level metadata element into a display row. Names are split into words
 * and CreationDate values are reformatted as dates. A missing entry or unparsable XML gives an
 * empty property list rather than an error.
 */
using Connecter.Model.BusinessObjects;
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Connecter.UI.Items.DisplayingMetadata._3mf
{
    /// <summary>
    /// The single shared instance hands the same file system to every provider it creates.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IItemDisplayInfoProviderFactory))]
    internal class _3mfitemDisplayInfoFactory : IItemDisplayInfoProviderFactory
    {
        //=============================================================================================================
        private readonly IFileSystem mFileSystem;

        //=============================================================================================================
        public string Title
        {
            get
            {
                return "3MF METADATA";
            }
        }

        //=============================================================================================================
        [ImportingConstructor]
        public _3mfitemDisplayInfoFactory(IFileSystem fileSystem)
        {
            mFileSystem = fileSystem;
        }

        //=============================================================================================================
        public bool SupportsItem(IBaseItem item)
        {
            return item.Is3mfFile();
        }

        //=============================================================================================================
        public IItemDisplayInfoProvider Create(IBaseItem item, CancellationToken cancellation)
        {
            return new _3mfitemDisplayInfoProvider(mFileSystem, item, cancellation);
        }
    }
}


namespace Connecter.UI.Items.DisplayingMetadata._3mf
{
    /// <summary>
    /// Starts with the empty display info and replaces it with the parsed properties once
    /// RunCoreAsync finishes.
    /// </summary>
    internal class _3mfitemDisplayInfoProvider : ItemDisplayInfoProviderBase
    {
        //=============================================================================================================
        private const string CreationDateParamName = "CreationDate";
        

        //=============================================================================================================
        private readonly IFileSystem mFileSystem;
        private readonly IBaseItem mItem;

        //=============================================================================================================
        public _3mfitemDisplayInfoProvider(IFileSystem fileSystem, IBaseItem item, CancellationToken cancellation)
            : base(mEmptyDisplayInfo, cancellation)
        {
            mFileSystem	= fileSystem;
            mItem		= item;
        }

        //=============================================================================================================
        protected async override Task RunCoreAsync()
        {
            var properties  = new List<ItemPropertyDisplayInfo>();

            XDocument document = null;
            // The lambda only captures the parsed document. It returns the still-empty properties
            // list, and the rows are built after the archive call has completed.
            await mFileSystem.OpenZipArchiveForReadingAsync(mItem.FilePath, async (zipArchive) =>
            {
                // The match is exact and case-sensitive against the full entry path, so an entry
                // stored under any other path or casing is ignored.
                var entry = zipArchive.Entries.FirstOrDefault(e => e.FullName == "3D/3dmodel.model");
                if (entry != null)
                {
                    using (var stream = entry.Open())
                    {
                        try
                        {
                            // A parse failure is swallowed and leaves document null, so the item
                            // shows no metadata rows instead of failing.
                            document = XDocument.Load(stream);
                        }
                        catch (Exception) { }
                    }
                }

                return properties;
            }).ConfigureAwait(false);
            
            if (document != null)
            {
                // Only direct children of the root are scanned, and they are matched by local
                // name, so a metadata element is picked up whatever XML namespace it uses.
                foreach (var e in document.Root.Elements().Where(e => e.Name.LocalName == "metadata").ToArray())
                {
                    var name  = e.Attribute("name").Value;
                    var value = e.Value;
                    properties.Add(new ItemPropertyDisplayInfo(FormatMetadataName(name), FormatValue(name, value)));
                }
            }

            DisplayInfo = new ItemDisplayInfo(properties);
        }

        //=============================================================================================================
        private string FormatMetadataName(string name)
        {
            var sb  = new StringBuilder(name[0].ToString());
            for (int i = 1; i < name.Length; ++i)
            {
                var c   = name[i];
                if (c.IsUpperCase())
                {
                    sb.Append(" ");
                }

                sb.Append(c);
            }

            return sb.ToString();
        }

        //=============================================================================================================
        private string FormatValue(string name, string value)
        {
            DateTime dt;
            // Only the CreationDate entry is treated as a date. If TryParse fails, the raw text is
            // shown as it is.
            if (name == CreationDateParamName
                && DateTime.TryParse(value, out dt))
            {
                return dt.ToConnecterDate();
            }

            return value;
        }

        //=============================================================================================================
        private static ItemDisplayInfo mEmptyDisplayInfo	= ItemDisplayInfo.Empty;
    }
}
