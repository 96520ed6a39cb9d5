/*
 * Contract for an interactive model viewer. A scene is loaded asynchronously from a file or a
 * directory. Rendered frames are exposed as a WriteableBitmap and announced through
 * CurrentFrameChanged. Raw keyboard and mouse input reaches the viewer through the input methods.
 * Camera controllers are listed, and one is chosen through ActivateCameraController. Separate
 * events show and hide notifications.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Threading.Tasks;
using Connecter.IO;

namespace Connecter.Model
{
  public interface IModelVisualizer
  {
    #region Properties

    Size ViewportSize
    { get; }

    WriteableBitmap CurrentFrame
    { get; }

    IEnumerable<ICameraControllerInfo> CameraControllers
    { get; }

    IModelRenderingSettings RenderingSettings
    { get; }

    #endregion


    #region Events
    
    event EventHandler CurrentFrameChanged;

    event EventHandler<ShowNotificationEventArgs> ShowNotification;

    event EventHandler HideNotification;
    
    #endregion


    #region Methods
    
    Task LoadSceneAsync(FilePath filePath);

    Task LoadSceneAsync(DirectoryPath directoryPath);
    
    BitmapSource GeneratePreview();

    void UnloadScene();

    void ResetCamera();

    void RefreshCurrentFrame();

    void ActivateCameraController(ICameraControllerInfo controller);

    void KeyDown(Key key);

    void KeyUp(Key key);

    void MouseWheel(int delta);

    /// <summary>
    /// Mouse coordinates are passed as doubles, while ViewportSize uses the integer
    /// System.Drawing.Size.
    /// </summary>
    void MouseMove(double x, double y);

    void MouseLeftButtonDown(double x, double y);

    void MouseLeftButtonUp(double x, double y);

    void MouseRightButtonDown(double x, double y);

    void MouseRightButtonUp(double x, double y);

    void MouseMiddleButtonDown(double x, double y);

    void MouseMiddleButtonUp(double x, double y);

    #endregion
  }
}
