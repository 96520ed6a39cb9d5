namespace Connecter
{
	/// <summary>
	/// SybeLioConnecter and ConnecterAppGuide are built from SybeLio by constant concatenation,
	/// so changing SybeLio changes both. SybeLioSignUp repeats the host as a literal.
	/// </summary>
	public static class Urls
	{
		public const string SybeLio = "https://www.vendor-site.example";

		public const string SybeLioConnecter = SybeLio + @"/connecter";

		public const string SybeLioSignUp = @"https://www.vendor-site.example/partner/ref/REFERRAL_ID/u32";

		public const string ConnecterApp = "http://www.product-site.example";

		public const string ConnecterAppGuide = SybeLio + @"/connecter/guide/";

		/// <summary>
		/// This one and ConnecterApp use http, unlike the SybeLio links.
		/// </summary>
		public const string ConnecterAppDevelopmentBlog = "http://product-site.example/category/development-blog/";

		public const string InstructionalVideos = "https://www.youtube.com/channel/CHANNEL_ID";

		public const string ItemFiltersVideo = "https://www.youtube.com/watch?v=lVaW_QxHEAk";

		public const string ManageExternalFilesVideos = "https://www.youtube.com/watch?v=0ayeCFMRt-4";
	}
}
