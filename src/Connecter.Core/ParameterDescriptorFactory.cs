/*
 * Builds ParameterDescriptor instances with a preset value type and UI control for common kinds of
 * parameter, so callers give only name, display name, group and ordering. Overloads without
 * ParamFlags pass ParamFlags.None to the overload that takes flags. Two constructor shapes are
 * used: a shorter one, and a longer one that also takes a ParamUIMode and a final argument, which
 * is the file filter for FilePath and null everywhere else. Only the slider passes a ParamRange,
 * and orderingPriority defaults to double.MinValue.
 */
namespace Connecter
{
	using System;
	using Connecter.Services;

	public static class ParameterDescriptorFactory
	{
		/// <summary>
		/// A color shown as a label rather than a picker; showSeparator is set in the initializer
		/// because the constructor call takes no such argument.
		/// </summary>
		public static ParameterDescriptor ColorLabel(string name, string displayName,
		                                    GroupDescription group, double orderingPriority = double.MinValue, bool showSeparator = false)
		{
			return new ParameterDescriptor(name, displayName, ParamType.Color, ParamUIControlType.ColorLabel, ParamFlags.None, group, null, orderingPriority)
			       	{
			       		ShowSeparator = showSeparator
			       	};
		}

		public static ParameterDescriptor Label(string name, string displayName,
		                                    GroupDescription group, double orderingPriority = double.MinValue, bool showSeparator = false)
		{
			// A string shown in a TextBlock, with the separator set the same way as in ColorLabel.
			return new ParameterDescriptor(name, displayName, ParamType.String, ParamUIControlType.TextBlock, ParamFlags.None, group, null, orderingPriority)
			       	{
			       		ShowSeparator = showSeparator
			       	};
		}

		/// <summary>
		/// Same textbox as Text, but with ParamUIMode.DisplayOnly, which requires the longer
		/// constructor with a null final argument.
		/// </summary>
		public static ParameterDescriptor ReadOnlyText(string name, string displayName, GroupDescription group, double orderingPriority = double.MinValue)
		{
			return new ParameterDescriptor(name, displayName, ParamType.String, ParamUIMode.DisplayOnly, ParamUIControlType.Textbox, ParamFlags.None, group, null,
										   orderingPriority, null);
		}

		public static ParameterDescriptor Text(string name, string displayName, GroupDescription group, double orderingPriority = double.MinValue)
		{
			// Uses the shorter constructor, so no UI mode is chosen here.
			return new ParameterDescriptor(name, displayName, ParamType.String, ParamUIControlType.Textbox, ParamFlags.None, group, null, orderingPriority);
		}

		public static ParameterDescriptor Color(string name, string displayName, GroupDescription group, double orderingPriority = double.MinValue)
		{
			// Delegates with ParamFlags.None; Enum, Bool, FilePath and FloatWithSlider use the
			// same pattern.
			return Color(name, displayName, group, ParamFlags.None, orderingPriority);
		}

		public static ParameterDescriptor Color(string name, string displayName, GroupDescription group, ParamFlags paramFlags, double orderingPriority = double.MinValue)
		{
			return new ParameterDescriptor(name, displayName, ParamType.Color, ParamUIControlType.ColorPicker, paramFlags, group, null, orderingPriority);
		}

		/// <summary>
		/// The control defaults to a combo box, but callers can choose another control for the
		/// enum.
		/// </summary>
		public static ParameterDescriptor Enum(string name, string displayName, GroupDescription group, double orderingPriority = double.MinValue, ParamUIControlType uIControlType = ParamUIControlType.ComboBox)
		{
			return Enum(name, displayName, group, ParamFlags.None, orderingPriority, uIControlType);
		}

		public static ParameterDescriptor Enum(string name, string displayName, GroupDescription group, ParamFlags paramFlags, double orderingPriority = double.MinValue, ParamUIControlType uIControlType = ParamUIControlType.ComboBox)
		{
			return new ParameterDescriptor(name, displayName, ParamType.Enum, uIControlType, paramFlags, group, null, orderingPriority);
		}

		public static ParameterDescriptor Bool(string name, string displayName, GroupDescription group, double orderingPriority = double.MinValue)
		{
			return Bool(name, displayName, group, ParamFlags.None, orderingPriority);
		}

		public static ParameterDescriptor Bool(string name, string displayName, GroupDescription group, ParamFlags paramFlags, double orderingPriority = double.MinValue)
		{
			// A Bool value always gets a checkbox control.
			return new ParameterDescriptor(name, displayName, ParamType.Bool, ParamUIControlType.Checkbox, paramFlags, group, null, orderingPriority);
		}

		public static ParameterDescriptor FilePath(string name, string displayName, GroupDescription group, double orderingPriority = double.MinValue, DialogFilesFilter fileSelectorFilter = null)
		{
			return FilePath(name, displayName, group, ParamFlags.None, orderingPriority, fileSelectorFilter);
		}

		/// <summary>
		/// FilePath always uses ParamUIMode.Update and passes the optional filter, which may be
		/// null, as the last constructor argument.
		/// </summary>
		public static ParameterDescriptor FilePath(string name, string displayName, GroupDescription group, ParamFlags paramFlags, double orderingPriority = double.MinValue, DialogFilesFilter fileSelectorFilter = null)
		{
			return new ParameterDescriptor(name, displayName, ParamType.FilePath, ParamUIMode.Update, ParamUIControlType.FileSelector, paramFlags, group, null, orderingPriority, fileSelectorFilter);
		}

		/// <summary>
		/// The only factory that passes a ParamRange instead of null.
		/// </summary>
		public static ParameterDescriptor FloatWithSlider(string name, string displayName, GroupDescription group, ParamRange paramRange, double orderingPriority = double.MinValue)
		{
			return FloatWithSlider(name, displayName, group, paramRange, ParamFlags.None, orderingPriority);
		}

		public static ParameterDescriptor FloatWithSlider(string name, string displayName, GroupDescription group, ParamRange paramRange, ParamFlags paramFlags, double orderingPriority = double.MinValue)
		{
			return new ParameterDescriptor(name, displayName, ParamType.Float, ParamUIControlType.Slider, paramFlags, group, paramRange, orderingPriority);
		}

		public static ParameterDescriptor Comment(string name, string displayName, GroupDescription group, double orderingPriority = double.MinValue, bool showSeparator = false)
		{
			// Passes ParamUIMode.Update unless the caller uses the overload below to choose
			// another mode.
			return Comment(name, displayName, group, ParamUIMode.Update, orderingPriority, showSeparator);
		}

		public static ParameterDescriptor Comment(string name, string displayName, GroupDescription group, ParamUIMode paramUIMode, double orderingPriority = double.MinValue, bool showSeparator = false)
		{
			// Uses the longer constructor so the mode can be set, and sets showSeparator in the
			// initializer as ColorLabel does.
			return new ParameterDescriptor(name, displayName, ParamType.String, paramUIMode, ParamUIControlType.CommentBox, ParamFlags.None, group, null, orderingPriority, null) { ShowSeparator = showSeparator };
		}

		public static ParameterDescriptor Status(string name, string displayName, GroupDescription group, double orderingPriority = double.MinValue)
		{
			// Uses the shorter constructor; the overload below sets the UI mode explicitly and so
			// needs the longer one.
			return new ParameterDescriptor(name, displayName, ParamType.Status, ParamUIControlType.StatusSelector, ParamFlags.None, group, null, orderingPriority);
		}

		public static ParameterDescriptor Status(string name, string displayName, GroupDescription group, ParamUIMode paramUIMode, double orderingPriority = double.MinValue)
		{
			return new ParameterDescriptor(name, displayName, ParamType.Status, paramUIMode, ParamUIControlType.StatusSelector, ParamFlags.None, group, null, orderingPriority, null);
		}
	}
}
