/*
 * Holds the outcome of loading a 3MF scene, in one of three forms. These are the shared
 * SceneNotAvailable instance, a successful result carrying the scene and its warnings, or an
 * Invalid3mfFile result carrying an error message. Setters are private and the constructor is
 * private, so results can only be built through these members.
 */
using Connecter.Model;
using OpenTK;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Connecter.Components.ModelsVisualizer._3MF;

internal class Load3mfSceneResult
{
	#region Constants   -------------------------------------------------------

	/// <summary>
	/// A single shared instance, returned whenever the archive lacks the model entry; its Scene is
	/// null.
	/// </summary>
	public static readonly Load3mfSceneResult SceneNotAvailable = new Load3mfSceneResult()
	{
		Status = Load3mfSceneStatus.SceneNotAvailable,
		ErrorMessage = ErrorMessages.InteractiveViewer.SceneIsNotAvailable
	};

	#endregion   ////////////////////////////////////////////////////////////
	#region Factory   ---------------------------------------------------------

	/// <summary>
	/// Warnings is taken as given, so passing null here replaces the empty default.
	/// </summary>
	public static Load3mfSceneResult WithScene(IScene scene, IEnumerable<string> warnings)
		=> new Load3mfSceneResult()
		{
			Scene = scene,
			Status = Load3mfSceneStatus.Successful,
			Warnings = warnings
		};

	public static Load3mfSceneResult Invalid3mfFile(string errorMessage)
		=> new Load3mfSceneResult()
		{
			ErrorMessage = errorMessage,
			Status = Load3mfSceneStatus.Invalid3mfFile
		};

	#endregion	////////////////////////////////////////////////////////////
	#region Properties   ------------------------------------------------------

	public IScene Scene { get; private set; }

	public Load3mfSceneStatus Status { get; private set; }

	public string ErrorMessage { get; private set; }

	/// <summary>
	/// HasFailed is true for both SceneNotAvailable and Invalid3mfFile.
	/// </summary>
	public bool IsSuccessful => Status == Load3mfSceneStatus.Successful;

	public bool HasFailed => !IsSuccessful;

	public IEnumerable<string> Warnings { get; private set; }
	
	#endregion	////////////////////////////////////////////////////////////
	#region Constructor   -----------------------------------------------------

	/// <summary>
	/// Starts Warnings as an empty sequence so the failure results never expose null warnings.
	/// </summary>
	private Load3mfSceneResult()
	{
		Warnings = Enumerable.Empty<string>();
	}
	
	#endregion	////////////////////////////////////////////////////////////
}
