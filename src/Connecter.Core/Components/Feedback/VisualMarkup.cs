/*
 * Base for drawable markups: it holds a Guid identity, view flags and undo bookkeeping, while
 * subclasses supply drawing, hit testing, moving, resizing and resizers. The view flags change the
 * line width and fill used when drawing. Subclasses report undoable edits through
 * OnUndoablePropertyChanged. Outside tracking, each edit goes out at once as a one-item
 * UndoablePropertiesChanged event. Between BeginTrackChanges and CommitTrackedChanges, edits are
 * gathered per property name and sent as one batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Connecter.UndoRedo;
using sybelio;
using sybelio.ComponentModel;
using Newtonsoft.Json;

namespace Connecter.Components.Feedback {
	public abstract class VisualMarkup : NotifyingPropertyChangeObject, ISupportUndo, IEquatable<VisualMarkup> {
		public abstract MarkupType Type { get; }

		protected const double MIN_MARKUP_SIZE = 15;

		public Guid Guid { get; set; }

		/// <summary>
		/// These view flags are left out of JSON, and each setter raises PropertyChanged only on a
		/// real change.
		/// </summary>
		[JsonIgnore]
		public bool IsSelected {
			get { return mIsSelected; }
			set {
				if (mIsSelected == value)
					return;

				mIsSelected = value;
				OnPropertyChanged("IsSelected");
			}
		}

		[JsonIgnore]
		public bool IsHovered {
			get { return mIsHovered; }
			set {
				if (mIsHovered == value)
					return;

				mIsHovered = value;
				OnPropertyChanged("IsHovered");
			}
		}

		[JsonIgnore]
		public bool IsHighlighted {
			get { return mIsHighlighted; }
			set {
				if (mIsHighlighted == value)
					return;

				mIsHighlighted = value;
				OnPropertyChanged("IsHighlighted");
			}
		}

		public bool IsTrackingChanges {
			get { return mIsTrackingChanges; }
			private set {
				if (mIsTrackingChanges == value)
					return;

				OnPropertyChanging("IsTrackingChanges");
				mIsTrackingChanges = value;
				OnPropertyChanged("IsTrackingChanges");
			}
		}

		public event SingleValueArgsEventHandler<IEnumerable<PropertyUndoRedoChange>> UndoablePropertiesChanged;

		public abstract int GetCurrentLineWidth();
	
		public int GetLineWidthForDrawing() {
			// Any of the three view flags thickens the drawn line by 2; for example, a current
			// width of 3 draws as 5.
			return IsSelected || IsHighlighted || IsHovered ? GetCurrentLineWidth() + 2 : GetCurrentLineWidth();
		}

		/// <summary>
		/// Highlight outranks hover when the markup is not selected. An unselected highlighted
		/// markup draws with no fill. An unselected hovered one gets 51 more alpha, capped at 255,
		/// so 100 becomes 151 and 230 becomes 255. A selected one keeps its fill.
		/// </summary>
		public Color GetFillColorForDrawing(Color fillColor) {
			if (!IsSelected && IsHighlighted)
				return Colors.Transparent;
			if (!IsSelected && IsHovered) {
				byte alpha = (byte)Math.Min(255, fillColor.A + 51);
				return Color.FromArgb(alpha, fillColor.R, fillColor.G, fillColor.B);
			}
			
			return fillColor;
		}

		public abstract void Draw(DrawingContext drawingContext, double zoom);

		public abstract void Move(double offsetX, double offsetY, double zoom, Rect drawingBounds);

		public abstract void Resize(DragHandleAnchor dragHandleAnchor, Point cursorPosition, DrawingMode drawingMode, Rect drawingBounds);

		public abstract bool Contain(Point point, double zoom);

		public abstract bool IsAvailableToSave();

		public abstract IResizer CreateResizer(double zoom);

		public void BeginTrackChanges() {
			IsTrackingChanges = true;
		}

		/// <summary>
		/// Ends tracking. If any change was collected, it sends one batch holding, per property,
		/// the stored change rebuilt by WithCurrentOldValueAndLatestNewValueFromTarget, then
		/// empties the store; if nothing was collected, no event is raised.
		/// </summary>
		public void CommitTrackedChanges() {
			IsTrackingChanges = false;
			if (mPropertyNameToChangeDictionary.Any()) {
				var trackedChanges = new List<PropertyUndoRedoChange>();
				foreach (var propertyChange in mPropertyNameToChangeDictionary.Values) {
					trackedChanges.Add(propertyChange.WithCurrentOldValueAndLatestNewValueFromTarget());
				}
				RaiseUndoablePropertiesChanged(trackedChanges);
				mPropertyNameToChangeDictionary.Clear();
			}
		}

		public VisualMarkup() {
			Guid = GuidGenerator.NewGuid();
		}

		/// <summary>
		/// True when the coordinates are at least MIN_MARKUP_SIZE apart in either order; 10 and 24
		/// are 14 apart, so false, while 10 and 25 gives true.
		/// </summary>
		protected bool ValidateMinMarkupSize(double coordinate1, double coordinate2) {
			return Math.Abs(coordinate1 - coordinate2) >= MIN_MARKUP_SIZE;
		}

		protected void OnUndoablePropertyChanged(PropertyUndoRedoChange change) {
			if (IsTrackingChanges) {
				// While tracking, only the first change per property name is kept; later edits to
				// the same property do not replace it.
				if (!mPropertyNameToChangeDictionary.ContainsKey(change.PropertyName))
					mPropertyNameToChangeDictionary.Add(change.PropertyName, change);
			} else {
				RaiseUndoablePropertiesChanged(new [] {change});
			}
		}

		private void RaiseUndoablePropertiesChanged(IEnumerable<PropertyUndoRedoChange> changes) {
			var undoablePropertiesChanged = UndoablePropertiesChanged;
			if (undoablePropertiesChanged != null)
				undoablePropertiesChanged(this, new SingleValueEventArgs<IEnumerable<PropertyUndoRedoChange>>(changes));
		}

		/// <summary>
		/// Identity is the Guid alone: two markups with the same Guid count as equal whatever their
		/// shapes.
		/// </summary>
		public bool Equals(VisualMarkup other) {
			return Guid == other.Guid;
		}

		private bool mIsSelected;
		private bool mIsHovered;
		private bool mIsHighlighted;
		private bool mIsTrackingChanges;
		private readonly Dictionary<string, PropertyUndoRedoChange> mPropertyNameToChangeDictionary = new Dictionary<string, PropertyUndoRedoChange>();
	}
}
