namespace sybelio.Presentation.WPF
{
	using System.ComponentModel;
	using System.Windows;

	/// <summary>
	/// Tells whether the code runs inside a designer (Connecter.Common.Designer does the same for
	/// the Connecter assemblies, which this one cannot reference).
	/// </summary>
	public static class Designer
	{
		private static bool? sIsInDesignMode;

		public static bool IsInDesignMode
		{
			get
			{
				// Design tools override the default value of this property for FrameworkElement,
				// so its default tells design time from run time without an element.
				if (!sIsInDesignMode.HasValue)
				{
					sIsInDesignMode = (bool)DependencyPropertyDescriptor.FromProperty(DesignerProperties.IsInDesignModeProperty, typeof(FrameworkElement)).Metadata.DefaultValue;
				}
				return sIsInDesignMode.Value;
			}
		}
	}
}
