/*
 * Loads a 3MF zip archive into a renderable scene. It finds the model entry, parses it as XML, and
 * lets LoadModelAction build the nodes, which appends warnings to mWarnings and registers objects
 * in mObjectDisposerInCaseOfError. The nodes go under a root rotated -90 degrees about X, the
 * camera is fitted to the viewport and scene bounds, and a camera-locked directional light is
 * added. On success the holder is cleared; on any exception it is disposed, and XML errors become
 * an Invalid3mfFile result. The warnings list is never reset, so a second run on the same instance
 * would carry earlier warnings over.
 */
using System;
using System.Xml;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using Connecter.IO;
using Connecter.Model;
using Connecter.Components.ModelsVisualizer.Gltf;
using OpenTK;
using OpenTK.Graphics;
using sybelio.IO;
using System.Threading;
using Sybelio.Graphics;
using System.IO.Compression;
using System.Threading.Tasks;

namespace Connecter.Components.ModelsVisualizer._3MF;

internal class _3mfSceneLoader
{
	#region Private members ---------------------------------------------------

	/// <summary>
	/// Matched with == on FullName, so the path must match exactly, including case.
	/// </summary>
	private const string EntryModelPath = "3D/3dmodel.model";

	private readonly IFileSystem mFileSystem;
	private readonly IActivityLogger mActivityLogger;
	private readonly IImagePreviewsGenerator mImagePreviewsGenerator;
	private readonly Load3mfParams mParams;
	private CancellationToken Cancellation => mParams.Cancellation;
	#endregion ////////////////////////////////////////////////////////////
	#region Constructor -------------------------------------------------------

	/// <summary>
	/// Uses NullActivityLodder.Instance as the activity logger.
	/// </summary>
	public _3mfSceneLoader(IFileSystem fileSystem, IImagePreviewsGenerator imagePreviewsGenerator, Load3mfParams prms)
		: this(fileSystem, NullActivityLodder.Instance, imagePreviewsGenerator, prms)
	{ }

	public _3mfSceneLoader(IFileSystem fileSystem, IActivityLogger activityLogger, IImagePreviewsGenerator imagePreviewsGenerator, Load3mfParams prms)
	{
		mFileSystem = fileSystem;
		mActivityLogger = activityLogger;
		mImagePreviewsGenerator = imagePreviewsGenerator;
		mParams = prms;
	}

	#endregion ////////////////////////////////////////////////////////////
	#region Methods -----------------------------------------------------------

	private readonly List<string> mWarnings = new List<string>();

	/// <summary>
	/// Cleared just before a successful result is returned and disposed in both catch blocks, so
	/// what it holds is only disposed when loading throws.
	/// </summary>
	private readonly ObjectHolder mObjectDisposerInCaseOfError = new ObjectHolder(ObjectHolderDisposeSequenceMode.Reverse);

	/// <summary>
	/// Cancellation is checked before the entry lookup, after parsing, and after scene creation. A
	/// missing entry returns SceneNotAvailable before anything is loaded.
	/// </summary>
	public Load3mfSceneResult Run()
	{
		try
		{
			return mFileSystem.OpenZipArchiveForReading(mParams.FilePath, (zipArchive) =>
			{
				Cancellation.ThrowIfCancellationRequested();

				var modelEntry = zipArchive.Entries.FirstOrDefault(e => e.FullName == EntryModelPath);
				if (modelEntry == null)
					return Load3mfSceneResult.SceneNotAvailable;

				// SetBaseUri keeps the base URI on the parsed nodes, and PreserveWhitespace keeps
				// whitespace text nodes.
				var document = modelEntry.LoadToXDocument(LoadOptions.PreserveWhitespace | LoadOptions.SetBaseUri);

				Cancellation.ThrowIfCancellationRequested();

				var nodes = mActivityLogger.Measure("Load models", () => LoadModel(zipArchive, document));

				var scene = CreateScene(nodes);

				Cancellation.ThrowIfCancellationRequested();

				// Done after the last cancellation check, so a cancellation at that point still
				// disposes the loaded objects.
				mObjectDisposerInCaseOfError.Clear();
				return Load3mfSceneResult.WithScene(scene, mWarnings);
			});
		}
		catch (XmlException ex)
		{
			// A malformed model document is logged and reported as a result instead of being
			// thrown.
			mActivityLogger.AddActivity("Error while parsing the 3mf scene file. {0}", ex.Message);
			mObjectDisposerInCaseOfError.Dispose();
			return Load3mfSceneResult.Invalid3mfFile("The 3mf file is invalid");
		}
		catch (Exception)
		{
			// Other exceptions, including the OperationCanceledException from
			// ThrowIfCancellationRequested, dispose the partially loaded objects and are rethrown.
			mObjectDisposerInCaseOfError.Dispose();
			throw;
		}
	}

	/// <summary>
	/// Follows Run but has no explicit cancellation checks of its own; the token still reaches
	/// LoadModelAction.
	/// </summary>
	public async Task<Load3mfSceneResult> RunAsync()
	{
		try
		{
			return await mFileSystem.OpenZipArchiveForReadingAsync(mParams.FilePath, async (zipArchive) =>
			{
				var modelEntry = zipArchive.Entries.FirstOrDefault(e => e.FullName == EntryModelPath);
				if (modelEntry == null)
					return Load3mfSceneResult.SceneNotAvailable;

				var document = await modelEntry.LoadToXDocumentAsync(LoadOptions.PreserveWhitespace | LoadOptions.SetBaseUri);

				var nodes = await mActivityLogger.MeasureAsync("Load models", () => LoadModelAsync(zipArchive, document));

				var scene = CreateScene(nodes);

				mObjectDisposerInCaseOfError.Clear();
				return Load3mfSceneResult.WithScene(scene, mWarnings);
			});
		}
		catch (XmlException ex)
		{
			mActivityLogger.AddActivity("Error while parsing the 3mf scene file. {0}", ex.Message);
			mObjectDisposerInCaseOfError.Dispose();
			return Load3mfSceneResult.Invalid3mfFile("The 3mf file is invalid");
		}
		catch (Exception)
		{
			mObjectDisposerInCaseOfError.Dispose();
			throw;
		}
	}

	/// <summary>
	/// The action shares this loader's warnings list and disposal holder, so its warnings and
	/// registered objects flow into the result and the error cleanup.
	/// </summary>
	private IEnumerable<_3mfNode> LoadModel(ZipArchive zipArchive, XDocument document)
	{
		var action = new LoadModelAction(mActivityLogger, mImagePreviewsGenerator, mObjectDisposerInCaseOfError, mWarnings, zipArchive, document, Cancellation);
		return action.Execute();
	}

	private async Task<IEnumerable<_3mfNode>> LoadModelAsync(ZipArchive zipArchive, XDocument document)
	{
		var action = new LoadModelAction(mActivityLogger, mImagePreviewsGenerator, mObjectDisposerInCaseOfError, mWarnings, zipArchive, document, Cancellation);
		return await action.ExecuteAsync();
	}

	private _3mfScene CreateScene(IEnumerable<_3mfNode> nodes)
	{
		// The root node has no content of its own and turns the whole model by -90 degrees about
		// X.
		var rootNode = new _3mfNode(null, Matrix4.CreateRotationX((float)Angle.InRadianceFromDegrees(-90)));
		rootNode.AddChildren(nodes);
		var scene = new _3mfScene(rootNode);

		// Read after the children are attached, so the bounds cover the rotated model that the
		// camera and light are fitted to.
		var boundingBox = scene.BoundingBox;
		scene.Camera = CameraInitializer.CreateCamera(mParams.Viewport, boundingBox);
		scene.ChangeMainLight(CreateLight(boundingBox, scene.Camera));
		return scene;
	}

	private LightGL CreateLight(AxisAlignedBoundingBox sceneBoundingBox, ICamera camera)
	{
		var darkAmbientColor = Color4.DarkGray;

		var useSpotlight = false;
		var lightType = useSpotlight ? LightType.Spot : LightType.Directional;
		var mainLight = new LightGL(lightType);
		mainLight.IsLockedToCamera = true;

		// Gives a grey diffuse of 0.8, a weak specular of 0.1 and a DarkGray ambient, each at full
		// alpha.
		float diffuse = 0.8f;
		float specular = 0.1f;
		mainLight.ColorDiffuse = new Color4 (diffuse, diffuse, diffuse, 1);
		mainLight.ColorSpecular = new Color4(specular, specular, specular, 1);
		mainLight.ColorAmbient = darkAmbientColor;

		if (useSpotlight)
		{
			mainLight.Direction = sceneBoundingBox.FrontBottomRight - sceneBoundingBox.Center;
			mainLight.Direction.Normalize();
		}
		else
		{
			// Places the light at the camera position mirrored through the origin, then turns it
			// 15 degrees about Y and 10 degrees about X, both negative.
			mainLight.Position = -camera.Position;
			mainLight.Rotate(Axis.Y, Angle.InRadianceFromDegrees(-15));
			mainLight.Rotate(Axis.X, Angle.InRadianceFromDegrees(-10));
		}

		// With constant attenuation 1 and the linear and quadratic terms at 0, brightness does not
		// fall off with distance.
		mainLight.Attenuation = 1f;
		mainLight.AttenuationLinear = 0f;
		mainLight.AttenuationQuadratic = 0f;
		return mainLight;
	}

	#endregion ////////////////////////////////////////////////////////////
}
