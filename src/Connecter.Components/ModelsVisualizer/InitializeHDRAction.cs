/*
 * Runs as an exported core initialization action. It points the default PBR rendering settings at
 * environment maps and a shaderball model inside a RenderingSettings folder under the temporary
 * data directory. It then unpacks the bundled zip resource into that folder. The paths are
 * assigned before extraction, so the files exist only once Execute has returned.
 */
using System.ComponentModel.Composition;
using System.IO.Compression;
using Connecter.Components.ModelsVisualizer.PBR;
using Connecter.Extensibility;
using Connecter.IO;
using sybelio.IO;

namespace Connecter.Components.ModelsVisualizer
{
  /// <summary>
  /// NonShared, so each import receives its own instance.
  /// </summary>
  [Export(typeof(ICoreInitializationAction))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  internal class InitializeHDRAction : ICoreInitializationAction, IOrderable
  {
    private const string RenderingSettingsDirectoryName = "RenderingSettings";

    private readonly IFileSystem mFileSystem;
    private readonly ISettingsManager mSettingsManager;

    public double OrderingPriority => double.MaxValue;

    [ImportingConstructor]
    public InitializeHDRAction(IFileSystem fileSystem, ISettingsManager settingsManager)
    {
      mFileSystem = fileSystem;
      mSettingsManager = settingsManager;
    }
    public void Execute()
    {
      DirectoryPath settingsDirectoryPath = mSettingsManager.TemporaryDataDirectory.GetChildDirectoryPath(RenderingSettingsDirectoryName);
      PBR.PBRDefaultRenderingSettings.StudioEnvironmentMapFilePath = settingsDirectoryPath.GetFilePath(@"studio.hdr");
      PBR.PBRDefaultRenderingSettings.BallroomEnvironmentMapFilePath = settingsDirectoryPath.GetFilePath(@"ballroom_xs.exr");
      PBR.PBRDefaultRenderingSettings.GreenwichParkEnvironmentMapFilePath = settingsDirectoryPath.GetFilePath(@"greenwich_park_02_xs.exr");
      PBR.PBRDefaultRenderingSettings.ModernBuildingsNightEnvironmentMapFilePath = settingsDirectoryPath.GetFilePath(@"modern_buildings_night_xs.exr");
      PBR.PBRDefaultRenderingSettings.PiazzaSanMarcoEnvironmentMapFilePath = settingsDirectoryPath.GetFilePath(@"piazza_san_marco_xs.exr");
      PBR.PBRDefaultRenderingSettings.ConnecterShaderballGeometryFilePath = settingsDirectoryPath.GetFilePath(@"connecter_shaderball.obj");
      ExtractResources(settingsDirectoryPath);
    }

    private void ExtractResources(DirectoryPath destDirectoryPath)
    {
      // The embedded archive is read from memory, and both the stream and the archive are disposed
      // once extraction ends.
      using (var ms = Properties.Resources.rendering_resources.ToMemoryStream())
      {
        using (var archive = new ZipArchive(ms))
        {
          archive.ExtractToDirectory(mFileSystem, destDirectoryPath, true);
        }
      }
    }
  }
}
