/*
 * Edits an attribute holding a list of strings, shown as a list of ignored-entry view models. The
 * list is loaded from mAccessor at construction and again whenever the attribute changes. Entries
 * are added through AddNewEntryToIgnoredListCommand and removed through each entry's
 * RemoveEntryCommand. In UpdateOnChange mode each edit calls UpdateValue inside mUpdateValueGuard.
 * UpdateValueCore writes the names back through mAccessor, either delayed or at once depending on
 * Control.UpdateWithDelay.
 */
using System.Collections.ObjectModel;
using System.Linq;
using sybelio;
using sybelio.Collections;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.Views
{
  internal class DynamicAttributeTextEntryList : DynamicAttribute
  {
    private readonly DelayedOperationHelper mDelayedOperationHelper;
    private bool mIsDropDownOpen;
    
    public string Name { get; private set; }
    public string IconID { get; private set; }

    public bool IsDropDownOpen
    {
      get { return mIsDropDownOpen; }
      set
      {
        if (mIsDropDownOpen == value) { return; }

        mIsDropDownOpen = value;
        OnPropertyChanged("IsDropDownOpen");
      }
    }

    protected readonly ObservableCollection<IgnoredEntryViewModel> mIgnoreList;
    protected readonly System.Windows.Data.ListCollectionView mIgnoreListCollectionView;

    /// <summary>
    /// The value counts as set whenever the list holds at least one entry; an empty list counts as
    /// unset.
    /// </summary>
    internal override bool IsValueSetInUIControl
    {
      get
      {
        return mIgnoreList.Any();
      }
    }

    public System.ComponentModel.ICollectionView IgnoreList
    {
      get { return mIgnoreListCollectionView; }
    }

    private string mNewEntryValueForIgnoring;

    public string NewEntryValueForIgnoring
    {
      get
      {
        return mNewEntryValueForIgnoring;
      }
      set
      {
        // string.Equals treats null and empty as different, so changing null to an empty string
        // still raises notifications.
        if (string.Equals(mNewEntryValueForIgnoring, value)) { return; }
        mNewEntryValueForIgnoring = value;
        OnPropertyChanged("NewEntryValueForIgnoring");
        OnNewEntryValueForIgnoringChanged();
      }
    }

    private void OnNewEntryValueForIgnoringChanged()
    {
      // The command is built without a can-execute predicate, so the action itself checks
      // CanAddToIgnoredList before adding.
      mAddNewEntryToIgnoredListCommand.RaiseCanExecuteChanged();
    }

    #region Command: AddNewEntryToIgnoredListCommand

    private DelegateCommand mAddNewEntryToIgnoredListCommand;

    public System.Windows.Input.ICommand AddNewEntryToIgnoredListCommand
    {
      get { return mAddNewEntryToIgnoredListCommand; }
    }

    private void AddNewEntryToIgnoredListCommandAction()
    {
      if (!CanAddToIgnoredList()) { return; }

      AddToIgnoreList();
    }

    private void AddToIgnoreList()
    {
      // If StringMatcher.ExactMatchNoCase finds an existing entry, only the text box is cleared
      // and neither the list nor the attribute changes.
      if (mIgnoreList.Any(t => StringMatcher.ExactMatchNoCase(t.Name, NewEntryValueForIgnoring)))
      {
        NewEntryValueForIgnoring = null;
        return;
      }

      mIgnoreList.Add(new IgnoredEntryViewModel(this, NewEntryValueForIgnoring));
      NewEntryValueForIgnoring = null;

      if (UpdateMode == DynamicAttributesControlUpdateMode.UpdateOnChange)
      {
        mUpdateValueGuard.GuardAndActivate(() =>
        {
          UpdateValue();
        });
      }
    }

    private bool CanAddToIgnoredList()
    {
      return mNewEntryValueForIgnoring.IsNotNullOrEmpty();
    }

    #endregion

    public DynamicAttributeTextEntryList(AttributesCreationArgs args)
        : base(args)
    {
      mTitle = null;
      Name = args.Descriptor.DisplayName;
      IconID = args.Descriptor.IconID;

      mIgnoreList = new ObservableCollection<IgnoredEntryViewModel>();
      mIgnoreListCollectionView = new System.Windows.Data.ListCollectionView(mIgnoreList);

      mAddNewEntryToIgnoredListCommand = new DelegateCommand(AddNewEntryToIgnoredListCommandAction);

      // The initial load only reads mAccessor and fills mIgnoreList, so it does not need the
      // helper created below.
      SyncValueWithAttribute();

      mDelayedOperationHelper = new DelayedOperationHelper(() =>
      {
        UpdateProperty();
      });
    }

    protected override void UpdateValueCore()
    {
      // The choice between the helper's delayed and immediate start follows
      // Control.UpdateWithDelay; both starts were given UpdateProperty as the operation.
      if (Control.UpdateWithDelay)
      {
        mDelayedOperationHelper.StartDelayedOperation();
        return;
      }

      mDelayedOperationHelper.StartImmediateOperation();
    }

    private void SyncValueWithAttribute()
    {
      // The list is cleared first, so a null attribute value leaves an empty list.
      mIgnoreList.Clear();

      var value = mAccessor.GetValue<System.Collections.Generic.IEnumerable<string>>();

      if (value == null) { return; }

      foreach (var item in value.Select(s => new IgnoredEntryViewModel(this, s)))
      {
        mIgnoreList.Add(item);
      }
    }

    private void RemoveFromIgnoreList(IgnoredEntryViewModel vm)
    {
      mIgnoreList.Remove(vm);

      if (UpdateMode == DynamicAttributesControlUpdateMode.UpdateOnChange)
      {
        mUpdateValueGuard.GuardAndActivate(() =>
        {
          UpdateValue();
        });
      }
    }

    private void UpdateProperty()
    {
      // ToList copies the names, so later edits to mIgnoreList do not alter the list handed to
      // SetValue.
      mAccessor.SetValue(mIgnoreList.Select(i => i.Name).ToList());
    }

    protected override void OnAttributeValueChanged()
    {
      mUpdateValueGuard.GuardAndActivate(() =>
        {
          SyncValueWithAttribute();
        });
    }

    /// <summary>
    /// Holds one ignored string and a command that removes it from its owning list.
    /// </summary>
    internal class IgnoredEntryViewModel
    {
      private readonly DynamicAttributeTextEntryList mEntryList;

      public string Name { get; private set; }

      #region Command: RemoveEntryCommand

      private DelegateCommand mRemoveEntryCommand;

      public System.Windows.Input.ICommand RemoveEntryCommand
      {
        get { return mRemoveEntryCommand; }
      }

      private void RemoveEntryCommandAction()
      {
        mEntryList.RemoveFromIgnoreList(this);
      }

      #endregion

      public IgnoredEntryViewModel(DynamicAttributeTextEntryList containingVM, string name)
      {
        Name = name;
        mEntryList = containingVM;
        mRemoveEntryCommand = new DelegateCommand(RemoveEntryCommandAction);
      }
    }
  }
}
