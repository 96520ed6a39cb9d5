/*
 * Presents one folder repository as a node in a WPF repositories tree. It mirrors the node's name,
 * path, flags, color and dates from the wrapped IRepository, and it holds that repository's child
 * nodes. The repository's PropertyChanged events are looked up in a static map keyed by property
 * name. Each matching handler queues its work on the static DispatcherService at idle priority, so
 * that static must be assigned before any node receives such a change. Child view models are built
 * lazily from the repository's elements and shown through a sorted, filtered collection view.
 * Renaming, drag and drop, highlighting, marking and color inheritance are passed along parent and
 * child links.
 */
using Connecter;
using Connecter.IO;
using Connecter.UI;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Repositories;
using Connecter.Services;
using sybelio.Collections;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;
using System.Collections.Immutable;
using System.Windows.Threading;
using sybelio.IO;
using Connecter.ViewModels;
using sybelio;
using sybelio.ComponentModel;




using IO=System.IO;
using Drawing=System.Drawing;
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Connecter.ViewModels
{
 /// <summary>
 /// Abstract base for repository tree nodes. Subclasses supply IsUserRoot and IsCloudFolder, and
 /// they can override LoadChildReposWhenCreated to defer loading children.
 /// </summary>
 public abstract class RepositoriesTreeNodeViewModelBase:NavigatableTreeNodeViewModelBase<IRepository>,IRepositoriesTreeNodeViewModel,IRepositoryTreeNodeView,IMarkable
 {
  /// <summary>
  /// Backing delegate for ChildrenLoaded. The custom accessors change it without a lock, and
  /// RaiseChildrenLoaded reads it.
  /// </summary>
  private EventHandler ChildrenLoadedEvent;
  /// <summary>
  /// Raised by Focus() and exposed through FocusRequest, so the view can move keyboard focus to
  /// this node.
  /// </summary>
  private readonly ViewModelRequest mFocusRequest;
  /// <summary>
  /// Built in the constructor with CompleteDropAction as execute and CanCompleteDrop as
  /// can-execute.
  /// </summary>
  readonly DelegateCommand<DataObject> mCompleteDropCommand;
  /// <summary>
  /// Displayed name. The Name setter changes it before the file-system rename finishes, and
  /// SyncNameWithRepository restores it from the repository afterwards.
  /// </summary>
  protected string mName;
  /// <summary>
  /// Starts from the raw child count. RefreshHasChildrenValue later replaces it with the count of
  /// children that pass the filter.
  /// </summary>
  private bool mHasChildren;

  private bool mIsDeletingRepository;
  private bool mIsFocused;
  private bool mIsInEditMode;
  private SolidColorBrush mIconBrush;
  protected bool mIsHighlighted;
  protected bool mIsMarked;
  /// <summary>
  /// Keeps the displayed name in line with the repository, then tells the parent so it can refresh
  /// its filtered and sorted view of children. The parent is cast to this base type.
  /// </summary>
  private static void OnNameChanged(RepositoriesTreeNodeViewModelBase vm)
  {
   DispatcherService.BeginInvoke(()=>
   {
    vm.SyncNameWithRepository();
    if(vm.Parent != null)
    {
     ((RepositoriesTreeNodeViewModelBase)vm.Parent).OnChildNameChanged(vm);
    }
   },Priority);
  }

  /// <summary>
  /// Only FullPath depends on the directory path here, so only that notification is raised.
  /// </summary>
  private static void OnPathChanged(RepositoriesTreeNodeViewModelBase vm)
  {
   DispatcherService.BeginInvoke(()=> {vm.OnPropertyChanged(()=>vm.FullPath);},Priority);
  }

  private static void OnIsMissingInFSChanged(RepositoriesTreeNodeViewModelBase vm)
  {
   DispatcherService.BeginInvoke(()=> {vm.OnPropertyChanged(()=>vm.IsMissingInFS);},Priority);
  }

  /// <summary>
  /// Raises the binding notification first, then the virtual hook, which does nothing in this
  /// class.
  /// </summary>
  private static void OnIsStarredChanged(RepositoriesTreeNodeViewModelBase vm)
  {
   DispatcherService.BeginInvoke(()=>
   {
    vm.OnPropertyChanged(()=>vm.IsStarred);
    vm.OnIsStarredChanged();
   },Priority);
  }

  /// <summary>
  /// Raises IsHidden, then lets OnIsHiddenChanged re-filter the parent or the tree.
  /// </summary>
  private static void OnIsHiddenChanged(RepositoriesTreeNodeViewModelBase vm)
  {
   DispatcherService.BeginInvoke(()=>
   {
    vm.OnPropertyChanged(()=>vm.IsHidden);
    vm.OnIsHiddenChanged();
   },Priority);
  }

  private static void OnShowFilesInSubfoldersChanged(RepositoriesTreeNodeViewModelBase vm)
  {
        DispatcherService.BeginInvoke(() => { vm.OnShowFilesInSubfoldersChanged(); }, Priority);
    }

  /// <summary>
  /// Rebuilds this node's brush, then passes the repository's own color down. Each child decides
  /// through OnParentColorChanged whether it should adopt it.
  /// </summary>
  private static void OnColorChanged(RepositoriesTreeNodeViewModelBase vm)
  {
   DispatcherService.BeginInvoke(()=>
   {
    vm.SyncColorWithRepository();
    vm.NotifyChildrenForColorChange(vm.mWrappedObject.Color);
   },Priority);
  }

  private static void OnIsCloudFolderChanged(RepositoriesTreeNodeViewModelBase vm)
  {
   DispatcherService.BeginInvoke(()=> {vm.OnPropertyChanged(()=>vm.IsCloudFolder);},Priority);
  }

  /// <summary>
  /// Only matters when the tree sorts by creation date. A child node re-sorts its parent's
  /// collection view, and a root node makes the whole tree refresh, because no parent view holds
  /// it.
  /// </summary>
  private static void OnDateCreatedChanged(RepositoriesTreeNodeViewModelBase vm)
  {
   DispatcherService.BeginInvoke(()=>
   {
    if(vm.ContainerTree.SortMode == RepositoriesSortMode.ByDateCreatedAscending ||
       vm.ContainerTree.SortMode == RepositoriesSortMode.ByDateCreatedDescending)
    {
     if (vm.Parent!=null)
     {
      ((RepositoriesTreeNodeViewModelBase)vm.Parent).RefreshChildrenCollectionView();
     }else
     {
      vm.ContainerTree.RefreshTreeView(true);
     }
    }
   },Priority);
  }

  /// <summary>
  /// Same rule as the creation-date handler, applied to the two modified-date sort modes.
  /// </summary>
  private static void OnDateModifiedChanged(RepositoriesTreeNodeViewModelBase vm)
  {
   DispatcherService.BeginInvoke(()=>
   {
    if (vm.ContainerTree.SortMode == RepositoriesSortMode.ByDateModifiedAscending ||
        vm.ContainerTree.SortMode == RepositoriesSortMode.ByDateModifiedDecending)
    {
     if (vm.Parent != null)
     {
      ((RepositoriesTreeNodeViewModelBase)vm.Parent).RefreshChildrenCollectionView();
     }
     else
     {
      vm.ContainerTree.RefreshTreeView(true);
     }
    }
   }, Priority);
  }

  #region properties

  /// <summary>
  /// Determines wether this node's wrapped object is a root of a virtual repo
  /// hirarchy.
  /// </summary>
  public abstract bool IsUserRoot { get; }

  public abstract bool IsCloudFolder { get; }

  #region helper properties

  /// <summary>
  /// These helper properties all reach shared services through the container tree, so they work
  /// only while ContainerTree is not null.
  /// </summary>
  protected IDispatcherService Dispatcher
  {
   get
   {
    return ContainerTree.Dispatcher;
   }
  }

  protected IMessageDialog MessageDialog
  {
   get
   {
    return ContainerTree.MessageDialog;
   }
  }

  protected IMessageMediator MessageMediator
  {
   get
   {
    return ContainerTree.MessageMediator;
   }
  }

  protected IRepositoriesManager RepositoriesManager
  {
   get
   {
    return ContainerTree.RepositoriesManager;
   }
  }

  protected ICurrentStateService CurrentStateService
  {
   get
   {
    return ContainerTree.CurrentStateService;
   }
  }

  protected IDragDropDataObjectManager DragDropObjectManager
  {
   get
   {
    return ContainerTree.DragDropDataObjectManager;
   }
  }

  /// <summary>
  /// Casts the base class's container. The result is null when the container is not a
  /// RepositoriesTreeViewModel.
  /// </summary>
  protected RepositoriesTreeViewModel ContainerTree
  {
   get
   {
    return mContainerTree as RepositoriesTreeViewModel;
   }
  }
  #endregion
  /// <summary>
  /// When this returns false, the constructor neither subscribes to child add and remove events nor
  /// starts loading children.
  /// </summary>
  protected virtual bool LoadChildReposWhenCreated
  {
   get
   {
    return true;
   }
  }

  /// <summary>
  /// Tells whether the repository's own children have been fetched. This is separate from
  /// AreChildrenLoaded, which tells whether child view models exist.
  /// </summary>
  protected internal bool AreWrappedObjectChildrenLoaded
  {
   get;
   protected set;
  }

  /// <summary>
  /// Children are drawn highlighted when this node is highlighted, or when it is selected and its
  /// repository also supplies the content of child repositories. For example, a selected node whose
  /// repository includes subfolders highlights every loaded descendant.
  /// </summary>
  protected bool AreChildrenHighlighted
  {
   get
   {
    return
     IsHighlighted ||
     IsSelected && WrappedObject.ShouldIncludeChildRepositoriesWhenSupplying();
   }
  }

  /// <summary>
  /// The add and remove accessors read the current delegate, build the combined or reduced
  /// delegate, and swap it in with CompareExchange only if nobody changed it meanwhile. Otherwise
  /// they retry, so concurrent subscribers are never lost.
  /// </summary>
  internal event EventHandler ChildrenLoaded
  {
   add
   {
    EventHandler handler = ChildrenLoadedEvent;
    EventHandler mutlicast = null;
    do
    {
     mutlicast = handler;
     EventHandler newValue = (EventHandler)Delegate.Combine(mutlicast,value);
     handler = Interlocked.CompareExchange(ref ChildrenLoadedEvent,newValue,mutlicast);
    }while(handler != mutlicast);

   }

   remove
   {
    EventHandler handler = ChildrenLoadedEvent;
    EventHandler mutlicast = null;
    do
    {
     mutlicast = handler;
     EventHandler newValue = (EventHandler) Delegate.Remove(mutlicast,value);
     handler = Interlocked.CompareExchange(ref ChildrenLoadedEvent,newValue,mutlicast);
    }while(handler != mutlicast);
   }
  }

  /// <summary>
  /// Walks from this node up through its ancestors and returns the first one flagged IsRoot. First
  /// throws if no node in that chain is a root.
  /// </summary>
  internal RepositoriesTreeNodeViewModelBase Root
  {
   get
   {
    return RepositoriesTreeNodeViewModelBaseTreeExtensions.AncestorsAndSelf(this).First(n=>n.IsRoot);
   }
  }

  /// <summary>
  /// Null when the node has no parent or the parent is not of this type.
  /// </summary>
  internal RepositoriesTreeNodeViewModelBase TypedParent
  {
   get
   {
    return mParent as RepositoriesTreeNodeViewModelBase;
   }
  }
  #endregion

  #region Functions

  /// <summary>
  /// Builds the handler map once for all instances. Keys must match the property names the
  /// repository raises. Some are written as literal strings, and others use nameof on view-model
  /// properties with the same name. Changes to any other property are ignored.
  /// </summary>
  static RepositoriesTreeNodeViewModelBase()
  {
   Action<RepositoriesTreeNodeViewModelBase> onNameChanged = OnNameChanged;
   Action<RepositoriesTreeNodeViewModelBase> onPathChanged = OnPathChanged;
   Action<RepositoriesTreeNodeViewModelBase> onIsMissingInFSChanged = OnIsMissingInFSChanged;

   Action<RepositoriesTreeNodeViewModelBase> onIsStarredChanged = OnIsStarredChanged;
   Action<RepositoriesTreeNodeViewModelBase> onIsHiddenChanged = OnIsHiddenChanged;
   Action<RepositoriesTreeNodeViewModelBase> onShowFilesInSubfoldersChanged = OnShowFilesInSubfoldersChanged;
   Action<RepositoriesTreeNodeViewModelBase> onColorChanged = OnColorChanged;
   Action<RepositoriesTreeNodeViewModelBase> onDateCreatedChanged = OnDateCreatedChanged;
   Action<RepositoriesTreeNodeViewModelBase> onDateModifiedChanged = OnDateModifiedChanged;
   Action<RepositoriesTreeNodeViewModelBase> onIsCloudFolderChanged = OnIsCloudFolderChanged;

   ImmutableDictionary<string,Action<RepositoriesTreeNodeViewModelBase>>.Builder builder
    = ImmutableDictionary.CreateBuilder<string,Action<RepositoriesTreeNodeViewModelBase>>();
   builder.Add(nameof(RepositoriesTreeNodeViewModelBase.Name),onNameChanged);
   builder.Add("DirectoryPath",onPathChanged);
   builder.Add(nameof(RepositoriesTreeNodeViewModelBase.IsMissingInFS),onIsMissingInFSChanged);
   builder.Add(nameof(RepositoriesTreeNodeViewModelBase.IsStarred),onIsStarredChanged);
   builder.Add(nameof(RepositoriesTreeNodeViewModelBase.IsHidden),onIsHiddenChanged);
   builder.Add("ShowFilesInSubfolders",onShowFilesInSubfoldersChanged);
   builder.Add("Color",onColorChanged);
   builder.Add("DateCreated",onDateCreatedChanged);
   builder.Add("DateModified",onDateModifiedChanged);
   builder.Add(nameof(RepositoriesTreeNodeViewModelBase.IsCloudFolder),onIsCloudFolderChanged);

   PropertyChangeHanlerMap = builder.ToImmutable();
  }

  protected RepositoriesTreeNodeViewModelBase(RepositoriesTreeViewModel containerTree,
                                              RepositoriesTreeNodeViewModelBase parent,
                                              IRepository repo,
                                              ITreeAdapter<IRepository> wrappedObjectTreeAdapter)
   :base(containerTree,parent,repo,wrappedObjectTreeAdapter)
  {
   // Unfiltered for now. Hidden or ignored children are only discounted once
   // RefreshHasChildrenValue runs.
   mHasChildren = repo.ChildrenCount > 0;
   // GetIconBrush reaches RepositoriesManager through ContainerTree, so it can only run after the
   // base constructor has stored the container.
   mIconBrush = GetIconBrush();

   mWrappedObject.PropertyChanged += OnRepositoryPropertyChangedEventHandler;
   containerTree.SettingsManager.SettingChanged += OnSettingsManagerSettingChangedEventHandler;

   mCompleteDropCommand = new DelegateCommand<DataObject>(CompleteDropAction,CanCompleteDrop);
   mName = mWrappedObject.Name.Value;

   if(LoadChildReposWhenCreated)
   {
    mWrappedObject.ChildrenAdded  += OnRepositoryChildrenAddedEventHandler;
    mWrappedObject.ChildenRemoved += OnRepositoryChildrenRemovedEventHandler;

    // Not awaited. LoadChildenAsync catches and logs its own exceptions, so the constructor cannot
    // see a failure.
    LoadChildenAsync();//Fire and forget2.
   }
   mFocusRequest = new ViewModelRequest(this);
  }

  /// <summary>
  /// Looks up the changed property name in the static map and runs the handler found. Each handler
  /// queues its work on the dispatcher, so the thread that raised the event does not matter to
  /// them.
  /// </summary>
  void OnRepositoryPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
  {
   Action<RepositoriesTreeNodeViewModelBase> updateAction = null;
   if(PropertyChangeHanlerMap.TryGetValue(e.PropertyName, out updateAction))
   {
    updateAction.Invoke(this);
   }
  }

  /// <summary>
  /// Takes one of three paths. If children are already known, it only builds the view models. If
  /// the repository already holds children, it marks them known and builds the view models.
  /// Otherwise it asks the manager to load them. A load that yields no children marks them known
  /// and raises ChildrenLoaded. A load that yields children sets neither here, and their view
  /// models are built later, for example on expansion.
  /// </summary>
  internal async Task LoadChildenAsync()
  {
   if(AreWrappedObjectChildrenLoaded)
   {
    LoadChildRepositoiresIntoVMs();
    return;
   }

   if(mWrappedObject.ChildrenCount > 0)
   {
    AreWrappedObjectChildrenLoaded = true;
    LoadChildRepositoiresIntoVMs();
    return;
   }

   try
   {
    await
     RepositoriesManager.LoadChildRepositoriesAsync(mWrappedObject);
    if(mWrappedObject.ChildrenCount == 0)
    {
     AreWrappedObjectChildrenLoaded = true;
     RaiseChildrenLoaded();
    }
   }
   catch(Exception ex)
   {
    // Logging runs on the thread pool and the exception is swallowed, so nothing surfaces to the
    // fire-and-forget caller.
    Task.Run(()=> {Log.Error(ex,"exception during supply of child repos of: {0}",mWrappedObject);});
   }
  }

  /// <summary>
  /// The repository may raise this from a worker, so the change is applied on the tree's dispatcher
  /// before it touches the children collection.
  /// </summary>
  void OnRepositoryChildrenAddedEventHandler(object sender, SingleValueEventArgs<IEnumerable<IRepository>> e)
  {
   Dispatcher.BeginInvoke(()=>OnRepositoryChildrenAdded(e.Value));
  }

  void OnRepositoryChildrenRemovedEventHandler(object sender, SingleValueEventArgs<IEnumerable<IRepository>> e)
  {
   Dispatcher.BeginInvoke(()=> OnRepositoryChildrenRemoved(e.Value));
  }

  /// <summary>
  /// Only these two settings change what FilterChildRepo lets through. If a child that is selected
  /// disappears from the refreshed view, the global selection is cleared, because a filtered node
  /// cannot remain selected.
  /// </summary>
  void OnSettingsManagerSettingChangedEventHandler(object sender,SettingChangedEventArgs e)
  {
   if(e.Value == SettingsKeys.ShowHiddenFolders || e.Value == SettingsKeys.GlobalFolderNamesIgnoreList)
   {
    RefreshHasChildrenValue();
    if(AreChildrenLoaded)
    {
	 mChildrenCollectionView.Refresh();
	 //sync nodes with collectionview. A filtered node is
	 //no valid selection target therefore caused by filtering the node has to be deselected as well.
	 foreach(var child in mChildren)
	 {
	  if(child.IsSelected && !mChildrenCollectionView.Contains(child))
	  {
       CurrentStateService.SelectedRepository = null;
	  }
	 }
    }
   }
  }

  /// <summary>
  /// Detaches every handler the constructor attached, so the repository and the settings manager no
  /// longer reference this node. It also empties the children and resets AreChildrenLoaded, so a
  /// later load would rebuild them.
  /// </summary>
  protected override void OnDispose()
  {
   base.OnDispose();

   ContainerTree.SettingsManager.SettingChanged -= OnSettingsManagerSettingChangedEventHandler;
   mWrappedObject.PropertyChanged -= OnRepositoryPropertyChangedEventHandler;
   mWrappedObject.ChildrenAdded -= OnRepositoryChildrenAddedEventHandler;
   mWrappedObject.ChildenRemoved -= OnRepositoryChildrenRemovedEventHandler;
   mChildren.Clear();
   AreChildrenLoaded = false;
  }

  /// <summary>
  /// Busy and enabled are always set as opposites: a busy node is disabled.
  /// </summary>
  public void SetIsBusy(bool value)
  {
   if(value)
   {
   IsEnabled = false;
   IsBusy = true;
   }else
   {
    IsEnabled = true;
    IsBusy = false;
   }
  }

  /// <summary>
  /// Recurses through child view models that are already loaded. Repositories that have no view
  /// model yet are not reached.
  /// </summary>
  public void SetIsDeleting(bool value,bool includeChildren)
  {
   IsDeletingRepository = value;
   if(includeChildren)
   {
    IEnumerable<RepositoriesTreeNodeViewModelBase> children = GetTypedChildren();

    foreach (RepositoriesTreeNodeViewModelBase child in children)
    {
     child.SetIsDeleting(value, includeChildren);
    }
   }
  }

  /// <summary>
  /// In Select mode a context command acts only on this node. In any other mode it acts on all
  /// nodes the tree currently has marked.
  /// </summary>
  public IReadOnlyList<IRepositoriesTreeNodeViewModel> GetContextCommandCommandTargets()
  {
   if(ContainerTree.SelectionMode == SelectionHolderSelectionMode.Select)
    return new RepositoriesTreeNodeViewModelBase[] {this};
   return ContainerTree.MarkedNodes;
  }


  /// <summary>
  /// Compares the repository's name with the cached name. If they differ, it copies the
  /// repository's name and notifies bindings. After a failed rename this undoes the early change
  /// made by the Name setter.
  /// </summary>
  void SyncNameWithRepository()
  {
   if(WrappedObject.Name.Equals(mName))
   {
    return;
   }
   mName = WrappedObject.Name.Value;
   OnPropertyChanged(()=>Name);
  }

  void SyncColorWithRepository()
  {
   IconBrush =  GetIconBrush();
  }

  /// <summary>
  /// Filter callback for the children collection view. Every item is expected to be a node of this
  /// type.
  /// </summary>
  bool FilterChild(object repovm)
  {
   IRepository vm = ((RepositoriesTreeNodeViewModelBase) repovm).WrappedObject;
   return FilterChildRepo(vm);
  }

  /// <summary>
  /// A hidden repository is rejected unless the tree shows hidden folders. Any other repository is
  /// rejected only if its name is in the tree's exclude-folders filter. For example, a hidden
  /// folder with the setting off returns false whatever its name.
  /// </summary>
  internal bool FilterChildRepo(IRepository repo)
  {
   if(!ContainerTree.ShowHiddenFolders && repo.IsHidden)
   {
    return false;
   }

   return !ContainerTree.ExludeFoldersFilter.ContainsFolder(repo.Name.Value);
  }

  /// <summary>
  /// Sets HasChildren to false when all wrapped
  /// repository object's children are excluded (hidden)....or because of the expresion
  /// evaluation inside the filter routine setting.
  /// </summary>
  void RefreshHasChildrenValue()
  {
   // Counts the repository's elements, not the view models, so it is correct before children have
   // been loaded into view models.
   bool hasChildren = WrappedObject.Elements().Any((r) => FilterChildRepo(r));
   SetHasChildren(hasChildren);
  }

  public void CreateNewRepositoryInFS()
  {
   ContainerTree.BeginAddNewRepository(this);
  }

  /// <summary>
  /// Renames the repository in the file system.
  /// </summary>
  /// <param name="newName">The new name</param>
  async void RenameRepositoryInFS(DirectoryName newName)
  {
   // The log delegate is created only on the first failure. On a failed result or an exception,
   // the displayed name is restored from the repository and an error dialog is shown, using the
   // manager's message when one exists. A successful rename needs nothing here, because the new
   // name arrives through the repository's Name change.
   Action log = null;
   try
   {
    var result = await
              RepositoriesManager.RenameRepositoryInFSAsync(mWrappedObject, newName);

    if(result.HasFailed)
    {
     if(log == null)
     {
      log = ()=>{Log.Error("Error while renaming repository {0}",result.ErrorMessage);};
     }
     Task.Run(log);
     SyncNameWithRepository();
     MessageDialog.ShowErrorAsync(result.ErrorMessage.IsNotNullOrEmpty() ? result.ErrorMessage : "Cloud not rename folder\nSomething went very wrong...");

    }
   }catch(Exception ex)
   {
    Task.Run(()=> Log.Error(ex,"Error while renaming repository"));
    SyncNameWithRepository();
    MessageDialog.ShowErrorAsync(ex,"Cloud not rename folder\nSomething went very wrong...");
   }
  }

  /// <summary>
  /// Does nothing when the view models already exist. Otherwise it creates one unfiltered child per
  /// repository element, since the collection view does the filtering. It installs the collection
  /// before setting AreChildrenLoaded, then connects each child to this node and to the tree, and
  /// finally raises ChildrenLoaded.
  /// </summary>
  private void LoadChildRepositoiresIntoVMs()
  {
   if(AreChildrenLoaded)
   {
    return;
   }

   // Only the first child equal to the globally selected repository is built with canBeSelected
   // set. The search flag is then cleared so later elements skip the comparison.
   IRepository childRepoToBeSelected = CurrentStateService.SelectedRepository;
   bool findChildRepositoryToBeSelected = childRepoToBeSelected != null;

   ObservableCollectionEx<TreeNodeBaseViewModel<IRepository>> childrenVMCollection =
     new ObservableCollectionEx<TreeNodeBaseViewModel<IRepository>>();

   // Read once, so every new child starts with the same highlight state.
   bool childrenAreHighlighted = AreChildrenHighlighted;

   foreach(IRepository childRepository in mWrappedObject.Elements())
   {
    bool canBeSelected = false;
    if(findChildRepositoryToBeSelected && childRepoToBeSelected.Equals(childRepository))
    {
     canBeSelected  = true;
     findChildRepositoryToBeSelected = false;
    }

    RepositoriesTreeNodeViewModel childRepoVM =
     new RepositoriesTreeNodeViewModel(ContainerTree, this, childRepository, mWrappedObjectTreeAdapter,canBeSelected, childrenAreHighlighted);
    childrenVMCollection.Add(childRepoVM);
   }

   SetChildrenCollection(childrenVMCollection);
   AreChildrenLoaded = true;

   foreach(TreeNodeBaseViewModel<IRepository> child in mChildren)
   {
    ConnectChildNode(child);
    mContainerTree.ConnectMe(child);
   }
   RaiseChildrenLoaded();
  }

  internal void Focus()
  {
   mFocusRequest.Raise();
  }

  /// <summary>
  /// Two siblings return their shared parent. Nodes under different roots return null. Otherwise
  /// the code strips the root path from both paths and keeps the leading names that match as file
  /// names. For example, root C:\a with C:\a\b\c and C:\a\b\d gives C:\a\b, and the node for that
  /// path is then searched below the root. If the common path is the root itself, the root is
  /// returned.
  /// </summary>
  internal RepositoriesTreeNodeViewModelBase FindCommonParent(RepositoriesTreeNodeViewModelBase other)
  {
   if(Parent == other.Parent)
   {
    return TypedParent;
   }

   RepositoriesTreeNodeViewModelBase currentRoot = this.Root;

   if(currentRoot != other.Root)
   {
    return null;
   }
   DirectoryPath rootPath = currentRoot.Repository.DirectoryPath;
   DirectoryPath currentPath = this.Repository.DirectoryPath;
   DirectoryPath otherPath = other.Repository.DirectoryPath;

   int rootPos = rootPath.FullPathEnc.Length;
   string thisSubPath = currentPath.FullPathEnc.Substring(rootPos);
   string otherSubPath = otherPath.FullPathEnc.Substring(rootPos);

   string[] subpaths1 = PathUtil.GetNamesInPath(thisSubPath);
   string[] subpaths2 = PathUtil.GetNamesInPath(otherSubPath);

   int arrayExecRange = subpaths1.Length > subpaths2.Length ? subpaths2.Length : subpaths1.Length;

   string result = rootPath.FullPath;
   for(int i = 0; i < arrayExecRange;++ i)
   {
    if(!FileUtils.EqualFileNames(subpaths1[i],subpaths2[i]))
    {
    break;
    }
    result = System.IO.Path.Combine(result,subpaths1[i]);
   }
   if(!currentRoot.Repository.DirectoryPath.Equals(result))
   {
    return currentRoot.FindChildByFullPath(result,true);
   }

   return currentRoot;
  }

  /// <summary>
  /// Checks the direct children first, then searches each child's subtree in order and returns the
  /// first match. Only children already loaded as view models are searched, so unloaded branches
  /// yield null.
  /// </summary>
  internal RepositoriesTreeNodeViewModelBase FindChildByFullPath(string fullPath,bool includeChildren)
  {
   RepositoriesTreeNodeViewModelBase repositoryVM  =
    GetTypedChildren().FirstOrDefault((n)=> {return n.Repository.DirectoryPath.Equals(fullPath);});
   if(repositoryVM == null)
   {
    if(includeChildren)
    {
     foreach(RepositoriesTreeNodeViewModelBase child in GetTypedChildren())
     {
      repositoryVM = child.FindChildByFullPath(fullPath,includeChildren);
      if(repositoryVM != null)
      {
       break;
      }
     }
    }
   }

   return repositoryVM;
  }

  /// <summary>
  /// Searches direct children only and returns the first whose directory equals the given path or
  /// contains it.
  /// </summary>
  internal RepositoriesTreeNodeViewModelBase FindChildWithDirectoryPathOrParentOf(DirectoryPath directoryPath)
  {
   return GetTypedChildren().FirstOrDefault((n)=>n.WrappedObject.DirectoryPath.IsEqualToOrParentOf(directoryPath));
  }

  /// <summary>
  /// The view exists only after SetupChildrenCollectionView has run, so unloaded nodes skip the
  /// refresh.
  /// </summary>
  internal void RefreshChildrenCollectionView()
  {
   if(mChildrenCollectionView != null)
    mChildrenCollectionView.Refresh();
  }

  /// <summary>
  /// The placeholder is added as a real child so it appears in the tree for editing. The
  /// HasChildren notification makes bindings re-read whether the node can expand.
  /// </summary>
  internal void EnterAddNewChildRepositryMode(NewRepositoryPlaceholderTreeNodeViewModel vm)
  {
   mChildren.Add(vm);
   vm.EnsureVisible();
   OnPropertyChanged(()=>HasChildren);
  }

  /// <summary>
  /// Removes the placeholder once adding has ended. The real child arrives through the repository's
  /// ChildrenAdded event instead.
  /// </summary>
  internal void EndAddNewRepository(NewRepositoryPlaceholderTreeNodeViewModel vm)
  {
   mChildren.Remove(vm);
   OnPropertyChanged(()=>HasChildren);
  }

  /// <summary>
  /// Does the same as EndAddNewRepository: removes the placeholder and re-notifies HasChildren.
  /// </summary>
  internal void AddingNewRepositoryFailed(NewRepositoryPlaceholderTreeNodeViewModel vm)
  {
   mChildren.Remove(vm);
   OnPropertyChanged(()=>HasChildren);
  }

  /// <summary>
  /// Returns the child nodes typed as repository tree node viewmodels.
  /// </summary>
  /// <returns></returns>
  internal IEnumerable<RepositoriesTreeNodeViewModelBase> GetTypedChildren()
  {
   // Cast is lazy, so a child of another type only fails when the sequence is enumerated.
   return mChildren.Cast<RepositoriesTreeNodeViewModelBase>();
  }

  /// <summary>
  /// Converts a repository.Color to a SolidColorBrush.
  /// </summary>
  /// <returns></returns>
  private SolidColorBrush GetIconBrush()
  {
   // Precedence goes from the repository's own color, to the color from
   // GetParentColorWithApplyOnSuboflders, to the manager's default color.
   Color color = RepositoriesManager.DefaultRepositoryColor;

   if(mWrappedObject.Color != null)
   {
    color = mWrappedObject.Color.Color;
   }
   else
   {
    RepositoryColor colorToBeApliedFromRoot = mWrappedObject.GetParentColorWithApplyOnSuboflders();

    if(colorToBeApliedFromRoot != null)
    {
     color = colorToBeApliedFromRoot.Color;
    }
   }

   return new SolidColorBrush(color);
  }

  /// <summary>
  /// Notifies only children that are already loaded as view models.
  /// </summary>
  private void NotifyChildrenForColorChange(RepositoryColor color)
  {
   foreach(var child in GetTypedChildren())
   {
    child.OnParentColorChanged(color);
   }
  }

  #region NodeSpare Events
  /// <summary>
  /// When our parent's color is changed we will subsequently change
  /// the repositories inherited color and notify our children
  /// in turn that they should adopt the repository's color when suitable.
  /// </summary>
  /// <param name="newColor"></param>
  private void OnParentColorChanged(RepositoryColor newColor)
  {
   // A child without its own color re-derives its brush and passes the change on. A child whose
   // own color does not apply to subfolders keeps its brush but still passes the change on,
   // because its descendants inherit from higher up. A child whose color applies to subfolders
   // stops the change there.
   if(mWrappedObject.Color == null)
   {
    SyncColorWithRepository();
    NotifyChildrenForColorChange(newColor);
   }
   else if(!mWrappedObject.Color.ApplyOnSubfolders)
   {
    NotifyChildrenForColorChange(newColor);
   }
  }
  #endregion

  /// <summary>
  /// When this repository's own setting is not enabled, its shown value can follow the parent, so
  /// it is re-notified. The change is then passed on recursively.
  /// </summary>
  private void OnParentShowFilesInSubfoldersChanged(RepositoriesTreeNodeViewModelBase parent)
  {
   if(!Repository.ShowFilesInSubfolders.IsEnabled)
   {
    OnPropertyChanged(()=>IsShowingFilesInSubfolders);
   }

   foreach(RepositoriesTreeNodeViewModel child in mChildren)
   {
    child.OnParentShowFilesInSubfoldersChanged(parent);
   }
  }

  /// <summary>
  /// Every expand or collapse starts a file-system sync without awaiting it. Only expanding builds
  /// child view models. The base handling runs next and the tree is told last.
  /// </summary>
  protected override void OnIsExpandedChanged()
  {
   RepositoriesManager.SyncRepositoryWithFSAsync(mWrappedObject,RepositorySyncOptions.UpdateTree);

   if(mIsExpanded)//true == Expanded... obviously the ckecker was lazy :-)
   {
    LoadChildRepositoiresIntoVMs();
   }

   base.OnIsExpandedChanged();
   ContainerTree.OnNodeIsExpandedChanged(this);
  }

  /// <summary>
  /// Empty hook, run after IsStarred is notified.
  /// </summary>
  protected virtual void OnIsStarredChanged()
  {
  }

  /// <summary>
  /// Applies the repository's IsHidden setting on the
  /// repositories tree node viewmodels.
  /// </summary>
  protected virtual void OnIsHiddenChanged()
  {
   // A child node makes its parent re-filter. A root node has no parent view, so the tree handles
   // it.
   if(Parent != null)
   {
    ((RepositoriesTreeNodeViewModelBase)Parent).OnChildIsHiddenChanged(this);
    return;
   }
   ContainerTree.OnRootNodeIsHiddenChanged(this);
  }

  /// <summary>
  /// After the base selection handling, the highlight of the whole loaded subtree is recomputed,
  /// because selection is one input to AreChildrenHighlighted.
  /// </summary>
  protected override void OnIsSelectedChanged(bool newValue)
  {
   base.OnIsSelectedChanged(newValue);
   PropagateIsHighLightedToChildren(AreChildrenHighlighted);
  }

  /// <summary>
  /// Notifies this node, walks the new setting down to the children, then recomputes highlighting,
  /// which depends on the same setting.
  /// </summary>
  protected virtual void OnShowFilesInSubfoldersChanged()
  {
   OnPropertyChanged(()=>IsShowingFilesInSubfolders);
   PropagateIsShowingFilesInSubfoldersChangedToChildren();
   PropagateIsHighLightedToChildren(AreChildrenHighlighted);
  }

  /// <summary>
  /// HasChildren is always refreshed. View models are added only if they already exist, since
  /// otherwise they will be built on load. The tree is told about every added repository, but a
  /// child whose directory path already matches an existing node gets no second view model.
  /// </summary>
  protected virtual void OnRepositoryChildrenAdded(IEnumerable<IRepository> children)
  {
   RefreshHasChildrenValue();

   if(AreChildrenLoaded)
   {
    foreach(IRepository child in children)
    {
     ContainerTree.RepositoryAdded(this,child);
     if(!mChildren.Any(c=>child.DirectoryPath == c.WrappedObject.DirectoryPath))
     {
	  var newChild =
	    new RepositoriesTreeNodeViewModel(ContainerTree,
		                                this,
	 	                                child,
		                                mWrappedObjectTreeAdapter,false, AreChildrenHighlighted);
	  mChildren.Add(newChild);
	  ConnectChildNode(newChild);
	  mContainerTree.ConnectMe(newChild);
     }
	}
   }
  }

  /// <summary>
  /// Matches the removed repositories to child nodes by directory path, and disconnects each node
  /// from this node and from the tree before removing it.
  /// </summary>
  protected virtual void OnRepositoryChildrenRemoved(IEnumerable<IRepository> children)
  {
   RefreshHasChildrenValue();

   if(AreChildrenLoaded)
   {
    foreach (var child in children)
    {
     var childNodeVM = mChildren.FirstOrDefault(vm => vm.WrappedObject.DirectoryPath == child.DirectoryPath);
     if (childNodeVM != null)
     {
      DisconnectChildNode(childNodeVM);
      mContainerTree.DisconnectMe(childNodeVM);
      mChildren.Remove(childNodeVM);
     }
    }
   }
  }

  protected void OnChildNameChanged(RepositoriesTreeNodeViewModelBase vm)
  {
   OnChildNameOrIsHIddenChanged(vm);
  }

  internal void OnChildIsHiddenChanged(RepositoriesTreeNodeViewModelBase vm)
  {
   OnChildNameOrIsHIddenChanged(vm);
  }

  /// <summary>
  /// Re-runs the filter and sort. A renamed or hidden child can still be selected from outside the
  /// tree, so the selection is cleared if that child is now filtered out.
  /// </summary>
  private void OnChildNameOrIsHIddenChanged(RepositoriesTreeNodeViewModelBase vm)
  {
   RefreshHasChildrenValue();
   mChildrenCollectionView.Refresh();

   //sync nodes with collectionview.
   //A filtered child node can still be selected (externally from the repository tree context itself.
   //To prevent this we have to deselect the child before it get's removed.
   if(vm.IsSelected && !mChildrenCollectionView.Contains(vm))
   {
    CurrentStateService.SelectedRepository = null;
   }
  }

  internal void RefreshAfterSelection()
  {
   OnPropertyChanged(()=>IsShowingFilesInSubfolders);
  }

  /// <summary>
  /// Copies the delegate to a local first, so a concurrent unsubscribe cannot null it between the
  /// check and the call.
  /// </summary>
  private void RaiseChildrenLoaded()
  {
   EventHandler temp = ChildrenLoadedEvent;
   if(temp != null)
   {
    temp(this,EventArgs.Empty);
   }
  }

  /// <summary>
  /// Each loaded node re-reads the tree-wide selection mode, recursively.
  /// </summary>
  internal void RefreshIsInMarkOnlyModeInHierarchy()
  {
   OnPropertyChanged(()=>IsInMarkOnlyMode);
   foreach (var child in GetTypedChildren())
   {
    child.RefreshIsInMarkOnlyModeInHierarchy();
   }
  }

  /// <summary>
  /// Sets the same value on every RepositoriesTreeNodeViewModel in the loaded subtree. Children of
  /// other types are skipped along with their descendants.
  /// </summary>
  private void PropagateIsHighLightedToChildren(bool value)
  {
   foreach(var child in mChildren.OfType<RepositoriesTreeNodeViewModel>())
   {
	child.IsHighlighted = value;
    child.PropagateIsHighLightedToChildren(value);
   }
  }

  private void PropagateIsShowingFilesInSubfoldersChangedToChildren()
  {
   foreach(RepositoriesTreeNodeViewModel child in mChildren)
   {
    child.OnParentShowFilesInSubfoldersChanged(this);
   }
  }

  /// <summary>
  /// Selection goes through CurrentStateService so every view of the current repository follows,
  /// and then this node requests focus.
  /// </summary>
  protected override void SelectAndFocus()
  {
   ContainerTree.CurrentStateService.SelectedRepository = WrappedObject;
   Focus();
  }

  /// <summary>
  /// Applies the tree's comparer and this node's filter after the base has created the view.
  /// </summary>
  protected override void SetupChildrenCollectionView()
  {
   base.SetupChildrenCollectionView();
   mChildrenCollectionView.CustomSort = ContainerTree.Comparer;
   mChildrenCollectionView.Filter = FilterChild;
  }

  #endregion

  #region properties
  /// <summary>
  /// Shared by all nodes. Every handler in PropertyChangeHanlerMap queues its work through it.
  /// </summary>
  internal static IDispatcherService DispatcherService { get; set; }

  /// <summary>
  /// SystemIdle makes queued updates run only after all higher-priority dispatcher work, such as
  /// input and rendering.
  /// </summary>
  internal static readonly DispatcherPriority Priority = DispatcherPriority.SystemIdle;

  /// <summary>
  /// Assigned once by the static constructor and then only read.
  /// </summary>
  internal static ImmutableDictionary<string,Action<RepositoriesTreeNodeViewModelBase>> PropertyChangeHanlerMap;
  #endregion


  #region ITreeNodeViewModel members

  #region IRepositoryTreeNodeView members

  public Connecter.Model.BusinessObjects.IRepository Repository
  {
   get
   {
    return mWrappedObject;
   }
  }

  public IViewModelRequest FocusRequest
  {
   get
   {
    return mFocusRequest;
   }
  }

  #endregion

  #region IRepositoriesTreeNodeViewModel members

  public virtual string Name
  {
   get
   {
    return mName;
   }

   // Checks rename permission first, then trims the name. Invalid characters produce an error. An
   // empty name, or one equal to the current repository name, is ignored. Otherwise the displayed
   // name changes at once and the rename runs asynchronously. For example, " Docs " on a
   // repository named Docs trims to Docs and does nothing.
   set
   {
    if(!ContainerTree.CheckPermissionsAndNotifyUserIfNot(RepositoryPermissions.RenameRepositoryInFS))
    {
     return;
    }

    string currVmString = value.Trim();

    if(FileSystemPathValidator.HasInvalidCharsInName(currVmString))
    {
     MessageDialog.ShowErrorAsync("New folder name contains invalid characters");
     return;
    }


    if(StringUtil.IsNullOrEmpty(currVmString) || mWrappedObject.Name.Equals(currVmString))
    {
     return;
    }

    mName = currVmString;

    RenameRepositoryInFS(StringUtil.ToDirectoryName(currVmString));
   }
  }

  /// <summary>
  /// Follows the filtered HasChildren, so a folder whose children are all hidden shows no expander.
  /// </summary>
  public override bool CanExpand
  {
   get
   {
    return HasChildren;
   }
  }


  public string FullPath
  {
        get
        {
            return mWrappedObject.DirectoryPath.FullPath;
        }
  }

  public override bool HasChildren
  {
   get
   {
    return mHasChildren;
   }
  }

  /// <summary>
  /// Notifies only on a real change, so repeated refreshes do not disturb bindings.
  /// </summary>
  private void SetHasChildren(bool value)
  {
   if(mHasChildren == value)
   {
    return;
   }
   mHasChildren = value;
   OnPropertyChanged(()=>HasChildren);
  }

  public bool IsMissingInFS
  {
   get
   {
    return this.mWrappedObject.IsMissingInFS;
   }
  }

  /// <summary>
  /// Notifies CanBeSelected together with IsMissingInFS.
  /// </summary>
  protected virtual void OnIsMissingInFSChanged()
  {
   OnPropertyChanged(()=>IsMissingInFS);
   OnPropertyChanged(()=>CanBeSelected);
  }

  public bool IsDeletingRepository
  {
   get
   {
    return mIsDeletingRepository;
   }

   set
   {
    if(mIsDeletingRepository == value)
    {
     return;
    }
    mIsDeletingRepository = value;
    OnPropertyChanged(()=>IsDeletingRepository);
   }
  }

  public bool IsStarred
  {
   get
   {
    return mWrappedObject.IsStarred;
   }
  }

    public bool IsFocused
    {
        get { return mIsFocused; }
        set
        {
            if (mIsFocused == value) return;
            mIsFocused = value;
            OnPropertyChanged(()=>IsFocused);
        }
    }

  public bool IsHidden
  {
   get
   {
    return mWrappedObject.IsHidden;
   }
  }

  public virtual bool IsOnNetwork
  {
   get
   {
    return mWrappedObject.IsNetworkPath;
   }
  }

  /// <summary>
  /// Depends only on edit mode. A node being renamed cannot be selected.
  /// </summary>
  public override bool CanBeSelected
  {
   get
   {
     return !IsInEditMode;
  }
  }

  public bool IsInEditMode
  {
   get
   {
    return mIsInEditMode;
   }
   // Rename permission is checked even when leaving edit mode. Bindings are notified, dragging is
   // blocked by OnIsInEditModeChanged, and the tree's flag is set to this node's latest value.
   set
   {
    if (!ContainerTree.CheckPermissionsAndNotifyUserIfNot(RepositoryPermissions.RenameRepositoryInFS))
    {
        return;
    }
    if(mIsInEditMode == value)
    {
     return;
    }

    mIsInEditMode = value;
    OnPropertyChanged(()=>IsInEditMode);
    OnPropertyChanged(()=>CanBeSelected);
    OnIsInEditModeChanged();
    ContainerTree.IsInEditMode = mIsInEditMode;
   }
  }

  protected virtual void OnIsInEditModeChanged()
  {
   // Dragging is turned off while the name is being edited.
   CanStartDrag = !IsInEditMode;
  }

  #region DropStuff

  private bool mCanStartDrag = true;

  /// <summary>
  /// Public used by drop manager to identify pending
  /// drag actions by the user.
  /// </summary>
  public bool CanStartDrag
  {
   get
   {
    return mCanStartDrag;
   }
   set
   {
    if(mCanStartDrag == value)
    {
     return;
    }
    mCanStartDrag = value;
    OnPropertyChanged(()=>CanStartDrag);
   }
  }
  #endregion
  public SolidColorBrush IconBrush
  {
   get
   {
    return mIconBrush;
   }

   set
   {
    // Null-safe comparison, so assigning an equal brush raises no notification.
    if(mIconBrush == null ? value == null : mIconBrush.Equals(value))
    {
     return;
    }

    mIconBrush = value;
    OnPropertyChanged(()=>IconBrush);
   }
  }

  public bool IsHighlighted
  {
   get
   {
    return mIsHighlighted;
   }

   set
   {
    if(mIsHighlighted == value)
    {
     return;
    }

    mIsHighlighted = value;
    OnPropertyChanged(()=>IsHighlighted);
   }
  }

  public bool IsMarked
  {
   get
   {
    return mIsMarked;
   }
   // After notifying bindings, the tree is told so it can update its set of marked nodes.
   set
   {
    if (mIsMarked == value)
    {
        return;
    }
    mIsMarked = value;
    OnPropertyChanged(()=>IsMarked);
    ContainerTree.OnNodeIsMarkedChanged(this);
   }
  }

  public bool IsInMarkOnlyMode
  {
   get
   {
    // Read live from the tree. RefreshIsInMarkOnlyModeInHierarchy re-notifies it when the mode
    // changes.
    return ContainerTree.SelectionMode == SelectionHolderSelectionMode.MarkOnly;
   }
  }

  public bool IsShowingFilesInSubfolders
  {
   get
   {
    // Same rule that AreChildrenHighlighted uses for selected nodes.
    return mWrappedObject.ShouldIncludeChildRepositoriesWhenSupplying();
   }
  }

  public ICommand CompleteDropCommand
  {
   get {return mCompleteDropCommand;}
  }

  /// <summary>
  /// Runs the can-drop check again, so calling Execute directly cannot skip the rule. The drop
  /// action targets this repository's directory.
  /// </summary>
  protected void CompleteDropAction(DataObject data)
  {
   bool canDrop = CanCompleteDrop(data);

   if(canDrop)
   {
    CompleteDropInRepositoryNodeAction completeDropInRepositoryNodeAction =
     new CompleteDropInRepositoryNodeAction(ContainerTree.DragDropDataObjectManager,
                                            ContainerTree.ArchivesApplicationService,
                                            ContainerTree.CopyMoveFilesApplicationService,
                                            new CompleteDropInRepositoryNodeActionParams(
                                             data,this.Repository.DirectoryPath));
    completeDropInRepositoryNodeAction.Exedute();
   }
  }

  /// <summary>
  /// A dragged repository is accepted only if the validator allows moving it here. For other drags
  /// that are not material: files, archive entries or more than one directory are always accepted.
  /// A single directory is checked like a repository move. Anything else, including an empty drop
  /// list, is refused.
  /// </summary>
  protected bool CanCompleteDrop(DataObject data)
  {
   if(DataObjectService.ContainsRepository(data))
   {
    var draggedRepo = DataObjectService.GetRepositoryFromDataObject(data);
    return
     RepositoriesOperationsValidator.CanMoveRepository(draggedRepo.DirectoryPath,this.Repository.DirectoryPath);
   }

   IDropList dropList = null;
   if(!DragDropObjectManager.IsDraggingMaterial(data) &&
      DragDropObjectManager.TryGetDropList(data,out dropList))
   {
    if(dropList.ContainsFiles || dropList.ContainsArchiveEntries || dropList.Directories.Count() > 1)
    {
     return true;
    }

    DirectoryPath path = dropList.Directories.FirstOrDefault();
    if(path != null)
    {
     return
      RepositoriesOperationsValidator.CanMoveRepository(path,this.Repository.DirectoryPath);
    }

   }
   return false;
  }

  #endregion

  #endregion

  #region Overrides of Object

  /// <summary>
  /// Used in log output, for example by the child-loading error message.
  /// </summary>
  public override string ToString()
  {
   return "treenodevm for repository: " +this.mWrappedObject.DirectoryPath;
  }
  #endregion
 }
}
