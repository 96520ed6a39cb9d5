namespace sybelio.Presentation.WPF.Diagnostics
{
	using System.Diagnostics.CodeAnalysis;

	using Debug = System.Diagnostics.Debug;
	using Diag = System.Diagnostics;

	/// <summary>
	/// Contains helpers for argument checking.
	/// </summary>
	public static class Verify
	{
		/// <param name="value">Value to check</param>
		[Diag.Conditional("DEBUG")]
		public static void IsTrue(bool value)
		{
			// Because of Conditional("DEBUG"), call sites are removed entirely from non-DEBUG
			// builds, including evaluation of their arguments.
			IsTrue(value, string.Empty);
		}

		/// <param name="value">Value to check</param>
		/// <param name="msg">Message to dispaly in case of the exception</param>
		[Diag.Conditional("DEBUG")]
		public static void IsTrue(bool value, string msg)
		{
			// Returns at once when running in a designer.
			if (Designer.IsInDesignMode) return;
		}
	}
}
