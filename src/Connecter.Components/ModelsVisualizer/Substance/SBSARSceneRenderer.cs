/*
 * Shows a Substance archive material in a PBR scene: the base class runs the first load, and the
 * material is rebuilt whenever the user changes a preset or an input parameter. The first load
 * stores the material metadata. OnSceneLoaded then uses it to add a preset enum parameter and
 * input parameters to the shared scene parameters, and only after that subscribes to their change
 * event. A change to the preset parameter reloads that preset, and a change to any other parameter
 * reloads with the current inputs. Whether these reloads run synchronously or asynchronously
 * follows whichever initial load path ran last. Each kind of reload cancels the previous one of
 * its kind, and async reloads of both kinds wait on one shared lock.
 */
namespace Connecter.Components.ModelsVisualizer.Substance
{
  using sybelio.Diagnostics;
  using Sybelio.FileFormats.Substance;
  using Model;
  using Threading;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading;
  using System.Threading.Tasks;
  using sybelio;
  using sybelio.IO;
  using IO;
  using Services;
  using PBR;

  internal class SBSARSceneRenderer : PBRSceneRendererBase
  {
    /// <summary>
    /// Kept separately from the base class so LogErrors can post one activity entry per parameter
    /// mapping error.
    /// </summary>
    private readonly IActivityLogger mModelsVisualizerLogger;

    private readonly FilePath mFilePath;

    /// <summary>
    /// Set by each initial load and read by OnSceneLoaded, SceneState and every reload;
    /// DisposeResources clears it.
    /// </summary>
    private SBSMaterialMetadata mMaterialMetadata;

    /// <summary>
    /// Token source for input-driven reloads; each new request cancels and replaces it, so only the
    /// newest input reload can adopt its result.
    /// </summary>
    private CancellationTokenSource mInputsTokenSource;

    /// <summary>
    /// Separate from the inputs source, so a preset reload and an input reload never cancel each
    /// other.
    /// </summary>
    private CancellationTokenSource mPresetsCancellationTokenSource;

    /// <summary>
    /// Shared by LoadWithInputsAsync and LoadPresetAsync, so async rebuilds run one at a time;
    /// waiting for it uses the request's token, so a newer request cancels an older one still
    /// waiting.
    /// </summary>
    private readonly AsyncLock mLoadSceneLock = new AsyncLock();

    private readonly EventCascadeGuard mPresetChangeGuard = new EventCascadeGuard();

    /// <summary>
    /// Builds a new snapshot on every read from the current preset, a Clone of the scene parameters
    /// and the metadata inputs; GetLoadParams reads these back on a later load.
    /// </summary>
    public override ISceneState SceneState => new SBSARSceneState(ModelRenderingSettingsParams.Preset(mModelRenderingSettings), mModelRenderingSettings.SceneParameters.Clone(), mMaterialMetadata.Inputs);

    /// <summary>
    /// True after LoadMaterialAsync and false after LoadMaterial; the change handler uses it to
    /// pick the sync or async reload path.
    /// </summary>
    private bool mIsInAsyncMode;

    public SBSARSceneRenderer(
      IFileSystem fileSystem, 
      IDispatcher dispatcher, 
      IActivityLogger modelsVisualizerLogger, 
      IImagePreviewsGenerator imagePreviewsGenerator, 
      IPopupNotificationsQueue popupNotificationsQueue, 
      IModelVisualizerSettingsProvider settingsProvider,
      FilePath filePath) : base(
        fileSystem, 
        dispatcher, 
        modelsVisualizerLogger, 
        imagePreviewsGenerator, 
        popupNotificationsQueue, 
        settingsProvider, 
        ModelRenderingSettingsParams.SubstanceRendererParamSetGuid,
        false)
    {
      mModelsVisualizerLogger = modelsVisualizerLogger;
      mFilePath = filePath;
    }

    /// <summary>
    /// Builds the load parameters from the scene state, then loads synchronously; the metadata is
    /// stored before returning so OnSceneLoaded can read it.
    /// </summary>
    protected override PbrMaterialLoadResult LoadMaterial(LoadSceneOptions options, ISceneState sceneState, CancellationToken cancellation)
    {
      mIsInAsyncMode = false;
      var loader = new SBSARMaterialLoader(MaterialLoadOptions.WithFlipImagesVertically());

      var loadParams = GetLoadParams(sceneState);
      var loadResult = loader.Load(mFilePath, GetMaterialOptions(options), loadParams, cancellation);
      mMaterialMetadata = loadResult.SBSMaterialMetadata;
      return loadResult;
    }

    protected override async Task<PbrMaterialLoadResult> LoadMaterialAsync(LoadSceneOptions options, ISceneState sceneState, CancellationToken cancellation)
    {
      mIsInAsyncMode = true;
      var loader = new SBSARMaterialLoader(MaterialLoadOptions.WithFlipImagesVertically());

      var loadParams = GetLoadParams(sceneState);
      SBSARMaterialLoadResult loadResult = await loader.LoadAsync(mFilePath, GetMaterialOptions(options), loadParams, cancellation);
      mMaterialMetadata = loadResult.SBSMaterialMetadata;
      return loadResult;
    }

    /// <summary>
    /// Adds the parameters from metadata only on a first load, applies any preset carried by the
    /// scene state, and attaches the change handler last, after those writes.
    /// </summary>
    protected override void OnSceneLoaded(ISceneState sceneState)
    {
      base.OnSceneLoaded(sceneState);

      if (!AreParametersAlreadyLoaded())
      {
        // first loading right a sbs file - no parameters, no sceneState. We're initializing scene parameters from the file metadata
        if (mMaterialMetadata.Presets.Any())
        {
          // A new enum type lists Default first and then one value per metadata preset label; for
          // presets labeled "Rusty" and "Clean" the values are Default, Rusty, Clean, and the
          // parameter starts at Default.
          var type = new CustomEnumType();
          var presets = mMaterialMetadata.Presets.Select(p => new ModelRenderingPreset(type, p.Label)).ToArray();
          var defaultPreset = ModelRenderingPreset.Default(type);
          type.AddValue(defaultPreset);
          type.AddValues(presets);
          mModelRenderingSettings.SceneParameters.Add(ModelRenderingSettingsParams.PresetDescriptor, defaultPreset);
        }

        if (mMaterialMetadata.Inputs.Any())
        {
          // Mapping errors are only logged, so a bad input value does not stop the scene from
          // loading.
          var errors = SBSARParamMapper.MapInputsToParameters(mMaterialMetadata, mModelRenderingSettings.SceneParameters);
          if (errors.Any())
          {
            LogErrors(errors);
          }
        }
      }

      // Runs even when the parameters already existed, so a preset stored in a restored scene
      // state replaces the current preset value.
      LoadPresetFromSceneStateIntoSettings(sceneState);
      mModelRenderingSettings.SceneParameters.ParamValueChanged += OnMaterialParamValueChangedEventHandler;
    }

    /// <summary>
    /// True when a preset parameter exists for a file with presets (and the set isn't empty), or
    /// when parameters exist for any metadata input; for example, a file with inputs but no presets
    /// whose inputs were already mapped counts as loaded.
    /// </summary>
    private bool AreParametersAlreadyLoaded()
    {

      return mModelRenderingSettings.SceneParameters.ParametersCount > 0 && mMaterialMetadata.Presets.Any() && mModelRenderingSettings.SceneParameters.ContainsParameter(ModelRenderingSettingsParams.PresetDescriptor)
        || mMaterialMetadata.Inputs.Any() && SBSARParamMapper.ContainsParametersForAnyInput(mModelRenderingSettings.SceneParameters, mMaterialMetadata.Inputs);
    }

    private string GetLoadingPresetNotificationText(ModelRenderingPreset modelRenderingPreset)
    {
      if (modelRenderingPreset.IsDefault)
      {
        return "Loading default preset";
      }

      return $"Loading preset '{modelRenderingPreset.Name}'";
    }

    /// <summary>
    /// Maps the scene option to the loader's flags; LoadSelectedGeometry asks for both the icon and
    /// the parameter metadata, and any other option asks for neither.
    /// </summary>
    private SBSMaterialOptions GetMaterialOptions(LoadSceneOptions options)
    {
      switch (options)
      {
        case LoadSceneOptions.GenerateThumbnails:
          return SBSMaterialOptions.GenerateIcon;
        case LoadSceneOptions.LoadOriginalMaterial:
          return SBSMaterialOptions.GenerateParamsMetadata;
        case LoadSceneOptions.LoadSelectedGeometry:
          return SBSMaterialOptions.GenerateIcon | SBSMaterialOptions.GenerateParamsMetadata;
        default:
          return SBSMaterialOptions.None;
      }
    }

    /// <summary>
    /// This method is used when parameters are changed in the UI by user. So the session is considered synchronous.
    /// </summary>
    private void LoadWithInputs()
    {
      // Builds the inputs from the parameter values as they are now, so the load includes the edit
      // that triggered it.
      var loadParams = GetLoadParamsFromModelRenderingSettings();
      LoadWithInputs(loadParams);
    }

    /// <summary>
    /// Does nothing until the scene has loaded. Load failures are logged rather than thrown, and
    /// cancellation is ignored. The finally block hides the notification and ends the long-running
    /// operation even when the load fails.
    /// </summary>
    private void LoadWithInputs(SBSARMaterialLoadParams loadParams)
    {
      if (!mIsSceneLoaded)
      {
        return;
      }

      // Cancels any input reload still running before this one starts.
      CancellationToken cancellationToken = CancelAndCreateNewInputsCancellation();
      try
      {
        RaiseLongRunningOperationStarted();
        try
        {
          SBSARMaterialLoader loader;
          BeginLoadWithInputs(out loader);

          var loadResult = loader.Load(mFilePath, mMaterialMetadata, loadParams, cancellationToken);

          FinishLoadWithInputs(loadResult, cancellationToken);
        }
        catch (OperationCanceledException)
        {
          // Noop
        }
        catch (Exception e)
        {
          Log.Error(e, "Error while loading preset");
        }
        finally
        {
          RaiseHideNotification();
          RaiseLongRunningOperationFinished();
        }
      }
      catch (OperationCanceledException)
      {
        // do nothing here.
      }
    }

    private async Task LoadWithInputsAsync()
    {
      var loadParams = GetLoadParamsFromModelRenderingSettings();
      await LoadWithInputsAsync(loadParams);
    }

    /// <summary>
    /// Same flow as the synchronous overload, but it first waits on the shared lock. If a newer
    /// request cancels this one while it waits, the outer catch swallows the cancellation before
    /// any notification is shown.
    /// </summary>
    private async Task LoadWithInputsAsync(SBSARMaterialLoadParams loadParams)
    {
      if (!mIsSceneLoaded)
      {
        return;
      }

      CancellationToken cancellationToken = CancelAndCreateNewInputsCancellation();
      try
      {
        using (await mLoadSceneLock.AcquireLockAsync(cancellationToken))
        {
          RaiseLongRunningOperationStarted();
          try
          {
            SBSARMaterialLoader loader;
            BeginLoadWithInputs(out loader);

            var loadResult = await loader.LoadAsync(mFilePath, mMaterialMetadata, loadParams, cancellationToken);

            FinishLoadWithInputs(loadResult, cancellationToken);
          }
          catch (OperationCanceledException)
          {
            // Noop
          }
          catch (Exception e)
          {
            Log.Error(e, "Error while loading preset");
          }
          finally
          {
            RaiseHideNotification();
            RaiseLongRunningOperationFinished();
          }
        }
      }
      catch (OperationCanceledException)
      {
        // do nothing here.
      }
    }

    /// <summary>
    /// The notification shown here is hidden by the finally block of whichever method called this.
    /// </summary>
    private void BeginLoadWithInputs(out SBSARMaterialLoader materialLoader)
    {
      RaiseShowNotification("Rebuilding material");

      materialLoader = new SBSARMaterialLoader(MaterialLoadOptions.WithFlipImagesVertically());
    }

    private SBSARMaterialLoadParams GetLoadParamsFromModelRenderingSettings()
    {
      // Unlike GetLoadParams, this uses the workflow type of the current Material rather than a
      // fixed one, plus inputs built from the current parameter values.
      var loadParams = new SBSARMaterialLoadParams(mSceneSettings.SBSOutputSize, Material.GetSBSWorkflowType(), SBSImageGenerationOptions.Images)
      {
        Inputs = SBSARParamMapper.CreateInputs(mModelRenderingSettings.SceneParameters, mMaterialMetadata.Inputs)
      };
      return loadParams;
    }

    private void FinishLoadWithInputs(SBSARMaterialLoadResult loadResult, CancellationToken token)
    {
      // A result is adopted only if the load succeeded and no newer request cancelled it;
      // otherwise its material, if any, is disposed, since nothing else holds it.
      if (loadResult.IsSuccessful && !token.IsCancellationRequested)
      {
        Material = loadResult.Material;
        RaiseRequiresRefresh();
        if (loadResult.ModifiedInputs.Any())
        {
          // Copies back the inputs the loader reports as modified, so the scene parameters match
          // the material that was built.
          SBSARParamMapper.UpdateParams(mModelRenderingSettings.SceneParameters, loadResult.ModifiedInputs);
        }
      }
      else
      {
        loadResult.Material?.Dispose();
      }
    }

    /// <summary>
    /// Cancels and disposes the previous source before creating a new one, so the token of an
    /// earlier request is left cancelled.
    /// </summary>
    private CancellationToken CancelAndCreateNewInputsCancellation()
    {
      if (mInputsTokenSource != null)
      {
        mInputsTokenSource.Cancel();
        mInputsTokenSource.Dispose();
      }

      mInputsTokenSource = new CancellationTokenSource();

      return mInputsTokenSource.Token;
    }

    /// <summary>
    /// Sets the preset parameter if it exists and adds it otherwise. Both writes run inside the
    /// preset guard's activation. An exception is logged on a background task and not rethrown.
    /// </summary>
    private void LoadPresetFromSceneStateIntoSettings(ISceneState sceneState)
    {
      try
      {
        if (sceneState is SBSARSceneState sbsarSceneState && sbsarSceneState.Preset != null)
        {
          mPresetChangeGuard.ActivateFor(() =>
          {
            if (mModelRenderingSettings.SceneParameters.ContainsParameter(ModelRenderingSettingsParams.PresetDescriptor))
            {
              mModelRenderingSettings.SceneParameters.SetValue(ModelRenderingSettingsParams.PresetDescriptor, sbsarSceneState.Preset);
            }
            else
            {
              mModelRenderingSettings.SceneParameters.Add(ModelRenderingSettingsParams.PresetDescriptor, sbsarSceneState.Preset);
            }
          });
        }
      }
      catch (Exception exception)
      {
        Task.Run(() => Log.Error(exception, "Error while loading preset"));
      }
    }

    /// <summary>
    /// Does nothing until the scene has loaded. Unlike LoadWithInputs, exceptions from the load
    /// pass through the inner finally and are then caught outside it, so cancellation and errors
    /// are handled only after the notification is hidden.
    /// </summary>
    private void LoadPreset(ModelRenderingPreset modelRenderingPreset)
    {
      if (!mIsSceneLoaded)
      {
        return;
      }
      try
      {
        CancellationToken cancellationToken = CancelAndCreateNewPresetCancellation();
        RaiseLongRunningOperationStarted();
        try
        {
          SBSARMaterialLoader materialLoader;
          SBSARMaterialLoadParams loadParams;
          BeginLoadPreset(modelRenderingPreset, out materialLoader, out loadParams);

          var loadResult = materialLoader.Load(mFilePath, mMaterialMetadata, loadParams, cancellationToken);

          FinishLoadPreset(loadResult, cancellationToken);
        }
        finally
        {
          RaiseHideNotification();
          RaiseLongRunningOperationFinished();
        }
      }
      catch (OperationCanceledException)
      {
        // do nothing here.
        return;
      }
      catch (Exception e)
      {
        Log.Error(e, "Error while loading preset");
      }
    }

    /// <summary>
    /// Async counterpart of LoadPreset: it waits on the shared lock with the new preset token, so
    /// the wait is cancelled if another preset request arrives.
    /// </summary>
    private async Task LoadPresetAsync(ModelRenderingPreset modelRenderingPreset)
    {
      if (!mIsSceneLoaded)
      {
        return;
      }

      try
      {
        CancellationToken cancellationToken = CancelAndCreateNewPresetCancellation();
        using (await mLoadSceneLock.AcquireLockAsync(cancellationToken))
        {
          RaiseLongRunningOperationStarted();
          try
          {
            SBSARMaterialLoader materialLoader;
            SBSARMaterialLoadParams loadParams;
            BeginLoadPreset(modelRenderingPreset, out materialLoader, out loadParams);

            var loadResult = await materialLoader.LoadAsync(mFilePath, mMaterialMetadata, loadParams, cancellationToken);

            FinishLoadPreset(loadResult, cancellationToken);
          }
          finally
          {
            RaiseHideNotification();
            RaiseLongRunningOperationFinished();
          }
        }
      }
      catch (OperationCanceledException)
      {
        // do nothing here.
      }
      catch (Exception e)
      {
        Log.Error(e, "Error while loading preset");
      }
    }

    private void BeginLoadPreset(ModelRenderingPreset modelRenderingPreset, out SBSARMaterialLoader materialLoader, out SBSARMaterialLoadParams loadParams)
    {
      RaiseShowNotification(GetLoadingPresetNotificationText(modelRenderingPreset));

      // Matches the chosen preset to metadata by label; when no label matches, Preset stays null
      // and the material is built without a preset.
      var preset = mMaterialMetadata.Presets.FirstOrDefault(p => p.Label == modelRenderingPreset.Name);

      materialLoader = new SBSARMaterialLoader(MaterialLoadOptions.WithFlipImagesVertically());

      loadParams = new SBSARMaterialLoadParams(mSceneSettings.SBSOutputSize, Material.GetSBSWorkflowType(), SBSImageGenerationOptions.Images)
      {
        Preset = preset == null ? null : new SBSMaterialPresetInfo(preset.Label),
        ReturnModifiedInputs = true
      };
    }

    /// <summary>
    /// Follows the same rules as FinishLoadWithInputs: adopt only a successful, uncancelled result,
    /// and dispose the material otherwise.
    /// </summary>
    private void FinishLoadPreset(SBSARMaterialLoadResult loadResult, CancellationToken token)
    {
      if (loadResult.IsSuccessful && !token.IsCancellationRequested)
      {
        Material = loadResult.Material;
        RaiseRequiresRefresh();
        if (loadResult.ModifiedInputs.Any())
        {
          SBSARParamMapper.UpdateParams(mModelRenderingSettings.SceneParameters, loadResult.ModifiedInputs);
        }
      }
      else
      {
        loadResult.Material?.Dispose();
      }
    }

    private SBSARMaterialLoadParams GetLoadParams(ISceneState sceneState)
    {
      // The initial load always uses the SpecularGlossiness workflow. Inputs are added only when
      // the state has both a parameter set and inputs, and the preset is passed by name.
      var loadParams = new SBSARMaterialLoadParams(mSceneSettings.SBSOutputSize, SBSWorkflowType.SpecularGlossiness, SBSImageGenerationOptions.Images);

      if (sceneState is SBSARSceneState sbsarSceneState)
      {
        if (sbsarSceneState.ParameterSet != null && sbsarSceneState.Inputs.Any())
        {
          loadParams.Inputs = SBSARParamMapper.CreateInputs(sbsarSceneState.ParameterSet, sbsarSceneState.Inputs);
        }

        if (sbsarSceneState.Preset != null)
        {
          loadParams.Preset = new SBSMaterialPresetInfo(sbsarSceneState.Preset.Name);
        }
      }

      return loadParams;
    }

    /// <summary>
    /// Same cancel, dispose and replace pattern as for input reloads, applied to the preset token
    /// source.
    /// </summary>
    private CancellationToken CancelAndCreateNewPresetCancellation()
    {
      if (mPresetsCancellationTokenSource != null)
      {
        mPresetsCancellationTokenSource.Cancel();
        mPresetsCancellationTokenSource.Dispose();
      }
      mPresetsCancellationTokenSource = new CancellationTokenSource();
      return mPresetsCancellationTokenSource.Token;
    }

    /// <summary>
    /// Default scene settings for this renderer: a built-in studio environment and a built-in
    /// sphere, with both custom file paths null.
    /// </summary>
    protected override IEnumerable<KeyValuePair<ParameterDescriptor, object>> GetAddionalParameters()
    {
      return new[]
      {
        new KeyValuePair<ParameterDescriptor, object>(ModelRenderingSettingsParams.EnvironmentTypeDescriptor, EnvironmentType.BuildIn),
        new KeyValuePair<ParameterDescriptor, object>(ModelRenderingSettingsParams.CustomEnvironmentMapFilePathDescriptor, null),
        new KeyValuePair<ParameterDescriptor, object>(ModelRenderingSettingsParams.GeometrySourceTypeDescriptor, GeometrySourceType.BuildIn),
        new KeyValuePair<ParameterDescriptor, object>(ModelRenderingSettingsParams.CustomGeometryFilePathDescriptor, null),
        new KeyValuePair<ParameterDescriptor, object>(ModelRenderingSettingsParams.BuildInGeometryTypeDescriptor, BuildInGeometryType.Sphere),
        new KeyValuePair<ParameterDescriptor, object>(ModelRenderingSettingsParams.BuiltInEnvironmentTypeDescriptor, BuildInEnvironmentType.Studio)
      };
    }

    /// <summary>
    /// Posts one activity message per error, naming the input label, its value as a string and the
    /// exception message; AddActivityAsync is not awaited.
    /// </summary>
    private void LogErrors(IEnumerable<ParameterMapError> errors)
    {
      foreach (var error in errors)
      {
        var message = $"Error while processing parameter Name: {error.Input.Label} Value: {error.Input.ValueAsString}. Error: {error.Exception.Message}";
        mModelsVisualizerLogger.AddActivityAsync(message);
      }
    }

    /// <summary>
    /// A change to the preset parameter reloads by preset; a change to any other parameter rebuilds
    /// from the current inputs. Preset loads run inside the guard's activation, while input
    /// rebuilds go through Guard.
    /// </summary>
    private void OnMaterialParamValueChangedEventHandler(object sender, ParamValueChangedEventArgs e)
    {
      if (e.ParamDescriptor == ModelRenderingSettingsParams.PresetDescriptor)
      {
        if (mIsInAsyncMode)
        {
          // The async path runs LoadPresetAsync with the preset value read at the moment the guard
          // invokes it.
          mPresetChangeGuard.ActivateForAsync(async () => await LoadPresetAsync(ModelRenderingSettingsParams.Preset(mModelRenderingSettings)), true);
        }
        else
        {
          mPresetChangeGuard.ActivateFor(() => LoadPreset(ModelRenderingSettingsParams.Preset(mModelRenderingSettings)));
        }
      }
      else
      {
        if (mIsInAsyncMode)
        {
          // The rebuild starts through LoadWithInputsAsync, which reads the current parameter
          // values itself.
          mPresetChangeGuard.GuardAsync(async () => { LoadWithInputsAsync(); }, true);
        }
        else
        {
          mPresetChangeGuard.Guard(LoadWithInputs);
        }
      }
    }

    /// <summary>
    /// Detaches the change handler first so no reload starts during teardown, then cancels any
    /// pending preset reload after the base class has released its resources.
    /// </summary>
    protected override void DisposeResources()
    {
      mModelRenderingSettings.SceneParameters.ParamValueChanged -= OnMaterialParamValueChangedEventHandler;

      base.DisposeResources();
      if (mPresetsCancellationTokenSource != null)
      {
        mPresetsCancellationTokenSource.Cancel();
        mPresetsCancellationTokenSource = null;
      }
      mMaterialMetadata = null;
    }
  }
}
