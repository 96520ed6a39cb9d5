/*
 * Data kept between runs, namely the user's email and integration details, stored as JSON.
 */
using Newtonsoft.Json;

namespace sybelio.Feedback
{
	/// <summary>
	/// OptIn means only members marked JsonProperty are written or read.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	internal class StoredSettings
	{
		[JsonProperty]
		public string UserEmail { get; set; }

		[JsonProperty]
		public IntegrationUserInput IntegrationUserInput { get; set; }

		/// <summary>
		/// The parameterless constructor lets Json.NET create instances during deserialization.
		/// </summary>
		public StoredSettings()
		{
		}
	}

	[JsonObject(MemberSerialization.OptIn)]
	internal class IntegrationUserInput
	{
		[JsonProperty]
		public string DisplayName { get; set; }
		[JsonProperty]
		public string Version { get; set; }
		[JsonProperty]
		public string Renderer { get; set; }

		public IntegrationUserInput()
		{
		}
	}
}
