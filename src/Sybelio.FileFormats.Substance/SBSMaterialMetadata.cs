using System.Collections.Generic;

namespace Sybelio.FileFormats.Substance
{
    /// <summary>
    /// One material of a Substance archive: its outputs, inputs and presets as the native library
    /// reads them. FilePath is the archive it was read from (null when read from bytes).
    /// </summary>
    public class SBSMaterialMetadata
    {
        public string FilePath { get; private set; }
        public string Label { get; private set; }
        public string PackageUrl { get; private set; }
        public IEnumerable<SBSMaterialOutputMetadata> Outputs { get; private set; }
        public IEnumerable<SBSMaterialInputMetadata> Inputs { get; private set; }
        public IEnumerable<SBSMaterialPreset> Presets { get; internal set; }

        public SBSMaterialMetadata(string filePath, string label, string packageUrl, IEnumerable<SBSMaterialOutputMetadata> outputs, IEnumerable<SBSMaterialInputMetadata> inputs)
        {
            FilePath = filePath;
            Label = label;
            PackageUrl = packageUrl;
            Outputs = outputs;
            Inputs = inputs;
            Presets = new SBSMaterialPreset[0];
        }

        public override string ToString()
        {
            return Label;
        }
    }

    public class SBSMaterialOutputMetadata
    {
        public uint ID { get; private set; }
        public SBSOutputType Type { get; private set; }

        public SBSMaterialOutputMetadata(uint id, SBSOutputType type)
        {
            ID = id;
            Type = type;
        }

        public override string ToString()
        {
            return Type.ToString();
        }
    }
}
