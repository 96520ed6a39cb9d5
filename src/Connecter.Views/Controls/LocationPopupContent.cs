/*
 * Provides a templated content control that finds a named element in its template and announces it
 * with a bubbling routed event. The static constructor registers the event and makes the default
 * style lookup use this type. Each time the template is applied, OnApplyTemplate fetches the part
 * into LocationControl, checks it, then raises LocationControlChanged.
 */
namespace Connecter.Controls
{
   using System.Windows;
   using System.Windows.Controls;
   using sybelio.Presentation.WPF.Diagnostics;

   [TemplatePart(Name = mLocationControlPartName, Type = typeof(FrameworkElement))]  
   public class LocationPopupContent : ContentControl
   {
      #region Member variables

      public static RoutedEvent LocationControlChangedEvent;

      public FrameworkElement LocationControl
      {
         get;
         private set;
      }

      #endregion
      
      #region Events

      public event RoutedEventHandler LocationControlChanged
      {
         add     { AddHandler(LocationControlChangedEvent, value);    }
         remove  { RemoveHandler(LocationControlChangedEvent, value); }
      }

      #endregion

      #region Constructors

      static LocationPopupContent()
      {
         LocationControlChangedEvent =
            EventManager.RegisterRoutedEvent( @"LocationControlChanged", RoutingStrategy.Bubble, 
                                              typeof(RoutedEventHandler), typeof(LocationPopupContent) );
        
         FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata( 
            typeof(LocationPopupContent), new FrameworkPropertyMetadata((typeof(LocationPopupContent))) );
      }
      
      #endregion

      #region Methods

      public override void OnApplyTemplate()
      {
         base.OnApplyTemplate();

         this.LocationControl = (FrameworkElement) GetTemplateChild(mLocationControlPartName);

         Verify.IsTrue(this.LocationControl != null);

         // The event is raised after LocationControl is assigned, so handlers already see the new
         // element; reapplying the template repeats the lookup and raises it again.
         RaiseEvent(new RoutedEventArgs(LocationControlChangedEvent, this));            
      }

      #endregion

      #region Fields

      private const string mLocationControlPartName = "PART_LocationControl";

      #endregion 
   }
}
