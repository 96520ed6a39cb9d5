/*
 * Holds one entry of a scene's file-asset table: an identifying GUID, a type string, a file name
 * and a render-output flag. AssetMetaData3 adds a resolved file name, and its ChangeFullPath keeps
 * that name equal to FileName.
 */
using System;

namespace Sybelio.FileFormats.Max
{
    public class AssetMetaData
    {
        public Guid Guid { get; private set; }
        public string Type { get; private set; }
        public string FileName { get; private set; }
        public bool IsRenderOutput { get; set; }

        public AssetMetaData(Guid guid, string type, string fileName, bool isRenderOutput = false)
        {
            Guid          = guid;
            Type          = type;
            FileName      = fileName;
            IsRenderOutput = isRenderOutput;
        }

        /// <summary>
        /// Virtual so that the version 3 subclass can keep its extra path in step. The GUID and
        /// type are never changed here.
        /// </summary>
        public virtual void ChangeFullPath(string newFullPath)
        {
            FileName = newFullPath;
        }
    }

    public class AssetMetaData3 : AssetMetaData
    {
        public string ResolvedFileName { get; private set; }

        public AssetMetaData3(Guid guid, string type, string fileName, bool isRenderOutput = false) 
            : base(guid, type, fileName, isRenderOutput) { } 

        public AssetMetaData3(Guid guid, string type, string fileName, string resolvedFileName, bool isRenderOutput = false) 
            : this(guid, type, fileName, isRenderOutput)
        {
            ResolvedFileName = resolvedFileName;
        }

        /// <summary>
        /// The base call runs first, so ResolvedFileName copies the new FileName. When the entry is
        /// written back, both path strings are then the same.
        /// </summary>
        public override void ChangeFullPath(string newFullPath)
        {
            base.ChangeFullPath(newFullPath);

            ResolvedFileName = FileName;
        }
    }
}
