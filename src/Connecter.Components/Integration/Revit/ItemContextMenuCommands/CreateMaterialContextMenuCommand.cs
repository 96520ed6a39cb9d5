/*
 * Offers a context-menu command that turns a selection of JPG/JPEG or PNG textures into Revit
 * materials and writes them into one new material library. On execution it asks for a library name
 * and places the library next to the first selected file, at the path the file system returns. The
 * PBR service then chooses base-color and height candidates. Each candidate is grouped under its
 * file name with the texture token removed, and these names are compared case-insensitively. One
 * settings dialog per material follows, and all materials go to the Revit families manager in a
 * single call, with the outcome shown as a popup.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Services;
using sybelio.IO;
using sybelio.Diagnostics;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Components.FilenameAnalizer;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;


namespace Connecter.Components.Integration.Revit.ItemContextMenuCommands
{
  [Export(typeof(IItemsContextMenuCommand))]
  internal class CreateMaterialContextMenuCommand : ItemsContextMenuCommandBase
  {
    #region MEF constructor
    [ImportingConstructor]
    public CreateMaterialContextMenuCommand(
      IFileSystem fileSystem,
      ISettingsDialog settingsDialog,
      ITextInputDialog textInputDialog,
      IFilenameAnalizer filenameAnalizer,
      IRevitFamiliesManager revitFamiliesManager,
      IPopupNotificationsQueue popupNotificationsQueue)
    {
      mFileSystem = fileSystem;
      mSettingsDialog = settingsDialog;
      mTextInputDialog = textInputDialog;
      mFilenameAnalizer = filenameAnalizer;
      mRevitFamiliesManager = revitFamiliesManager;
      mPopupNotificationsQueue = popupNotificationsQueue;
    }
    #endregion


    #region implementation

    public sealed override string ID
    {
      // Returns the runtime type's name, and derived classes cannot override it.
      get { return GetType().Name; }
    }

    public override double OrderingPriority
    {
      get { return 195d; }
    }

    public override ItemsContextMenuCommandType CommandType
    {
      get { return ItemsContextMenuCommandType.ExternalOperations; }
    }


    public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
    {
      // All returns true for an empty selection, so the command is still enabled then; OnExecute
      // stops at the Any check, after the name prompt.
      if(ctx.SelectedItems.All(
        i => i.Result.Extension.IsJpgOrJpeg() || i.Result.Extension.IsPNG()))
      {
        return CommandStatus.Enabled("Create Material in Revit");
      }

      return CommandStatus.NotAvailable;
    }
    
    
    async protected override void OnExecute(ItemsContextMenuCommandContext ctx)
    {
      var nameRes = await mTextInputDialog.ShowDialogAsync(
        "Enter material library name")
        .ConfigureAwait(false);

      // An empty name ends the command even when the user pressed OK.
      if(nameRes.Text.IsNullOrEmpty() || nameRes.UserChoice == DialogUserChoice.Cancel)
        return;

      var inputtedLibName = nameRes.Text;

      if(!ctx.EnumerateSelectedItems().Any())
        return;

      // For example, if the first item is in folder C:\tex and the name is Walls, the target is
      // Walls with the RFA extension in C:\tex.
      var saveAsPath = ctx
        .EnumerateSelectedItems()
        .First()
        .FilePath
        .ChangeFileName(FileName.Create(inputtedLibName, FileExtensions.RFA));

      // The returned path, not saveAsPath, is the one the library is written to.
      var path = await mFileSystem.GetNextAvailableFilePathAsync(saveAsPath)
        .ConfigureAwait(false);
      
      var materialLibraryPath = path;
      

      try
      {
        var pbrCandidates = ctx
          .EnumerateSelectedItems()
          .Select(i => PbrTextureCandidate.FromFilePath(i.FilePath))            
          .ToArray();
        
        var pbrService = new PbrWorkflowService(pbrCandidates);

        // Only these two slots are requested, so selected textures of other kinds add nothing to
        // any material.
        var selectRes = pbrService.SelectCandidatesForSlots(
          PbrTextureSlotType.BaseColor, PbrTextureSlotType.Height);
    
        var dict = selectRes.Candidates;

        // Keys are material names, and because matching ignores case, Brick and brick share one
        // entry.
        var allParams = new Dictionary<string, MaterialNameParamsPair>(StringComparer.OrdinalIgnoreCase); 
        
        // basecolor
        var candidates = dict[PbrTextureSlotType.BaseColor]; 
        foreach(var candidate in candidates)
        {
          // This is the fallback when no texture token is found, so every such file lands in the
          // same material entry.
          var createName = "My New Shiny Custom Material";
                          
        var tokens = mFilenameAnalizer.Analize(candidate.FileName, 
          AnalizeFilenameOptions.Default());


        var textureToken = tokens.FindTextureToken();

        if(textureToken != null)
        {
          // Stripping the token gives a base color map and a height map of the same material the
          // same key.
          createName = textureToken.RemoveFromText(candidate.FileName.NameWithoutExtension);
        }

        MaterialNameParamsPair prms = null;

        if(!allParams.TryGetValue(createName, out prms))
        {
         prms = new MaterialNameParamsPair(createName);
         allParams.Add(createName, prms);
        }

          // Parameters is replaced on each match, so if two base-color files share a name, the
          // later one wins.
          prms.Parameters = 
            new CreateMaterialInRevitParams(createName, candidate.GetTextureSourceFilePath(), FilePath.Empty);
        }
      
        //heightmap
        
        candidates = dict[PbrTextureSlotType.Height]; 
        // This loop must run after the base-color loop, because that loop replaces Parameters
        // wholesale and would discard a bump path set earlier.
        foreach(var candidate in candidates)
        {
          var createName = "My New Shiny Custom Material";
                          
        var tokens = mFilenameAnalizer.Analize(candidate.FileName, 
          AnalizeFilenameOptions.Default());


        var textureToken = tokens.FindTextureToken();

        if(textureToken != null)
        {
          createName = textureToken.RemoveFromText(candidate.FileName.NameWithoutExtension);
        }
        
        MaterialNameParamsPair prms = null;
        
        // A height map whose name has no base-color match still yields a material, created with an
        // empty base-color path.
        if(!allParams.TryGetValue(createName, out prms))
        {
          prms = new MaterialNameParamsPair(createName);
          prms.Parameters =
            new CreateMaterialInRevitParams(createName, FilePath.Empty, FilePath.Empty);
          allParams.Add(createName, prms);
        }  
            // For a name already known, only the bump texture path is added to the existing
            // params.
            prms.Parameters.BumpMapParams.TextureFilePath = candidate.GetTextureSourceFilePath();
        }
       
        
        // Dialogs are awaited one after another, so only one is open at a time. Each dialog gets
        // the params object itself; cancelling one creates no material and writes no library.
        foreach(var kv in allParams)
        {
          // The first cancelled dialog ends the command.
          if(!await GetMaterialParams(kv.Key, kv.Value.Parameters).ConfigureAwait(false))
            return;
        }

        // All materials are passed in one call to the single library path.
        await CreateMaterialsAsync(
          materialLibraryPath,
          allParams.Values.Select(v => v.Parameters).ToArray())
          .ConfigureAwait(false);
      }
      catch(Exception)
      {
        // This catches failures in grouping and in the dialogs; failures in creating materials are
        // handled inside CreateMaterialsAsync.
        mPopupNotificationsQueue.PushUnexpectedErrorOccured();
        return;
      }
      
    }


    async Task<bool> GetMaterialParams(string name, CreateMaterialInRevitParams prms)
    {
        var opts = new SettingsDialogOptions(
          string.Format("Material {0} Settings", name),
          "MaterialFilesFilterIconGeometry",
          prms) 
        {
          OKButtonCaption = "Create"
        };
    
        var res = await mSettingsDialog.ShowDialogAsync(opts)
          .ConfigureAwait(false);
        // Any choice other than Cancel counts as confirmation.
        return res.UserChoice != DialogUserChoice.Cancel;
    }

    async Task CreateMaterialsAsync(
      FilePath materialLibraryFilePath,
      IEnumerable<CreateMaterialInRevitParams> materialParamsList)
    {
      try
      {
        var opRes = await mRevitFamiliesManager
          .CreateMaterialAsync(materialLibraryFilePath, materialParamsList)
          .ConfigureAwait(false);

        // Statuses other than Successful and Failed show no notification.
        switch (opRes.ActionStatus)
        {
          case RevitFileActionStatus.Successful:
            mPopupNotificationsQueue.PushNotification("Materials created");
            break;

          case RevitFileActionStatus.Failed:
            mPopupNotificationsQueue.PushErrorNotification(opRes.Error.Message);
            break;
        }
      }
      catch (Exception ex)
      {
        // The exception is logged before its message is shown to the user.
        Log.Error(ex, "Error while creating mterials");
        mPopupNotificationsQueue.PushErrorNotification(ex.Message);
      }
    }
    
    #endregion
    
    private readonly IFileSystem mFileSystem;
    private readonly ISettingsDialog mSettingsDialog;
    private readonly ITextInputDialog mTextInputDialog;
    private readonly IFilenameAnalizer mFilenameAnalizer;
    private readonly IRevitFamiliesManager mRevitFamiliesManager;
    private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
    
  }
}
