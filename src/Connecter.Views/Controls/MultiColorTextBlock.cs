/*
 * Renders the TextToColor string as a series of runs, splitting it at each double quote and
 * painting quoted segments white while other segments keep the control's foreground. The
 * property-changed callback rebuilds the inlines, and AddInline creates each run with the current
 * font settings.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Connecter;

namespace Connecter.Controls
{
	public class MultiColorTextBlock : TextBlock
	{
		#region Bindable Properties

		/// <summary>
		/// Changing this value replaces the control's whole inline content, so it should be used
		/// instead of Text.
		/// </summary>
		public static readonly DependencyProperty TextToColorProperty = DependencyProperty.Register("TextToColor", typeof(string), typeof(MultiColorTextBlock), new PropertyMetadata(null, OnTextToColorChanged));
		public string TextToColor
		{
			get { return (string) GetValue(TextToColorProperty); }
			set { SetValue(TextToColorProperty, value); }
		}
		static void OnTextToColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as MultiColorTextBlock).OnTextToColorChanged(e.NewValue as string);
		}

		#endregion
		#region Event Handlers

		void OnTextToColorChanged(string newValue)
		{
			// Clearing first drops the runs from the previous value, so a null or empty value
			// leaves the block empty.
			this.Inlines.Clear();
			if (TextToColor.IsNotNullOrEmpty())
			{
				Boolean inBetweenQuotes = false;
				StringBuilder stringBuilder = new StringBuilder();
				for (int i = 0; i < newValue.Length; i++)
				{
					char c = newValue[i];
					stringBuilder.Append(c);

					// Each quote ends the current segment and is kept in it. For a "b" c the runs
					// are "a \"" in normal color, "b\"" in white, then " c" in normal color.
					if (c == '"')
					{
						// A quote at the very start leaves a one-character builder, so no run is
						// emitted and the quote joins the following white segment.
						if (stringBuilder.Length > 1)
						{
							this.AddInline(inBetweenQuotes, stringBuilder);
							stringBuilder.Clear();
						}

						inBetweenQuotes = !inBetweenQuotes;
					}
				}

				if (stringBuilder.Length > 0)
				{
					this.AddInline(inBetweenQuotes, stringBuilder);
				}
			}
		}

		#endregion
		#region Methods

		void AddInline(Boolean isHandlingName, StringBuilder currentInlineText)
		{
			// Font family, size and foreground are copied as values when the run is built, so
			// later changes to the control's own settings do not reach existing runs.
			Run inline = new Run(currentInlineText.ToString())
			{
				FontFamily = FontFamily,
				FontSize = FontSize,
				Foreground = isHandlingName ? Brushes.White : Foreground
			};

			this.Inlines.Add(inline);
		}

		#endregion
	}
}
