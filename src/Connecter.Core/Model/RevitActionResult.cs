/*
 * Data types shared by Revit operations. RevitActionResult pairs a RevitFileActionStatus with an
 * optional error, and offers shared instances for fixed outcomes plus factories for success and
 * failure. The other classes carry preview images, family parameters and family details. Only the
 * Successful status counts as success; any other status makes HasFailed true.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Connecter.Model
{
	public class FamilyPreviewData
	{
		public string FamilyTypeName { get; private set; }

		public System.Windows.Media.Imaging.BitmapSource BitmapSource { get; private set; }

		public FamilyPreviewData(string familyTypeName, System.Windows.Media.Imaging.BitmapSource bitmapSource)
		{
			FamilyTypeName = familyTypeName;
			BitmapSource = bitmapSource;
		}
	}

	public class RevitActionError
	{
		public string Message { get; private set; }

		public RevitActionError(string message)
		{
			Message = message;
		}
	}

	public class RevitFamilyData
	{
		public string Name { get; private set; }
		public IEnumerable<RevitParameterInfo> Parameters { get; private set; }

		public RevitFamilyData(string name, IEnumerable<RevitParameterInfo> parameters)
		{
			Name = name;
			Parameters = parameters;
		}

		/// <summary>
		/// Marks this overload for Json.NET deserialization, so the array parameter is filled from
		/// the JSON and stored as Parameters.
		/// </summary>
		[JsonConstructor]
		public RevitFamilyData(string name, RevitParameterInfo[] parameters)
		{
			Name = name;
			Parameters = parameters;
		}
	}

	public class RevitParameterInfo
	{
		// The name of the parameter
		public string Name { get; private set; }

		// The value in string format, for display purposes
		public string Value { get; private set; }

		public string ParameterGroup { get; private set; }

		public RevitParameterInfo(string name, string value, string parameterGroup)
		{
			Name = name;
			Value = value;
			ParameterGroup = parameterGroup;
		}
	}
		
	public class RevitFamilyDetails

	{
		/// <summary>
		/// Returns a new instance on each call, with null strings and zero types.
		/// </summary>
		public static RevitFamilyDetails Emtpy() { return new RevitFamilyDetails(); }

		public string RevitCategory { get; set; }

		public string Host { get; set; }

		public int NumberOfTypes { get; set; }
	}

	public class RevitActionResult
	{
		/// <summary>
		/// Shared singletons: Successful carries a null Error, and the other two carry a fixed
		/// message.
		/// </summary>
		public static readonly RevitActionResult Successful = new RevitActionResult(null, RevitFileActionStatus.Successful);
		public static readonly RevitActionResult ServiceNotAvailable = new RevitActionResult(new RevitActionError("To setup Revit dedicated instance go to Integrations > Dedicated Revit"), RevitFileActionStatus.ServiceNotAvailable);
		public static readonly RevitActionResult FileContentNotAvailableOnDisk = new RevitActionResult(new RevitActionError("The content of the asset is not available on disk"), RevitFileActionStatus.FileContentNotAvailableOnDisk);

		public static RevitActionResult Failed(string errorMessage) { return Failed(new RevitActionError(errorMessage)); }

		public static RevitActionResult Failed(RevitActionError error) { return new RevitActionResult(error, RevitFileActionStatus.Failed); }

		public RevitActionError Error { get; private set; }
		public RevitFileActionStatus ActionStatus { get; private set; }

		public bool HasFailed { get { return !IsSuccessful; } }
		/// <summary>
		/// HasFailed is the negation of this, so for example ServiceNotAvailable reports HasFailed
		/// true just as Failed does.
		/// </summary>
		public bool IsSuccessful { get { return ActionStatus == RevitFileActionStatus.Successful; } }

		/// <summary>
		/// Protected, so instances come either from the statics here or from derived result types
		/// that pass their own error and status.
		/// </summary>
		protected RevitActionResult(RevitActionError error, RevitFileActionStatus actionStatus)
		{
			Error = error;
			ActionStatus = actionStatus;
		}
	}
}
