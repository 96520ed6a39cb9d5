/*
 * Persisted visualizer preferences: renderer version numbers and a navigation panel flag.
 * Rendering settings are saved from and loaded into an IModelRenderingSettings object. Parameter
 * sets are stored by Guid.
 */
using System;


namespace Connecter.Model.ModelsVisualizer
{
  public interface IModelVisualizerSettingsProvider
  {
    #region Properties 

    int AssimpVisualizerVersion
    { get; set; }


    int SubstanceVisualizerVersion
    { get; set; }


    bool ShowNavigationInfoPanel
    { get; set; }

    #endregion


    #region Methods

    void Initialize();


    void SaveRenderingSettings(IModelRenderingSettings renderingSettings);


    void LoadRenderingSettings(IModelRenderingSettings renderingSettings);

    #endregion


    #region Parameter Set saving

    /// <summary>
    /// Lets callers check for a Guid before calling GetParameterSet.
    /// </summary>
    bool ExistParameterSet(Guid guid);


    void SaveParameterSet(Guid guid, ParameterSet parameterSet);


    ParameterSet GetParameterSet(Guid guid);

    #endregion

  }
}
