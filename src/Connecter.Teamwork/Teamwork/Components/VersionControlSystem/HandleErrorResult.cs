/*
 * Carries the outcome of an error handler: a ShouldThrow flag and, in the generic subclass, a
 * Result value. The factories either return a result with ShouldThrow false, or request a throw
 * with Result left as default(TResult).
 */
namespace Connecter.Teamwork.Components.VersionControlSystem
{
	class HandleErrorResult
	{
		public bool ShouldThrow { get; protected set; }

		public static HandleErrorResult<TResult> WithResult<TResult>(TResult result)
		{
			return new HandleErrorResult<TResult>(result, false);
		}

		public static HandleErrorResult<TResult> Throw<TResult>()
		{
			return new HandleErrorResult<TResult>(default(TResult), true);
		}

		public static HandleErrorResult Throw()
		{
			return new HandleErrorResult {ShouldThrow = true};
		}

		public static HandleErrorResult DoNotThrow()
		{
			return new HandleErrorResult {ShouldThrow = false};
		}
	}

	class HandleErrorResult<TResult> : HandleErrorResult
	{ 
		public TResult Result { get; private set; }

		public HandleErrorResult(TResult result, bool shouldThrow)
		{
			Result = result;
			ShouldThrow = shouldThrow;
		}

		/// <summary>
		/// Hides the base Throw so that calling it on HandleErrorResult&lt;TResult&gt; yields the
		/// typed form, whose Result is default(TResult).
		/// </summary>
		public new static HandleErrorResult<TResult> Throw()
		{
			return new HandleErrorResult<TResult>(default(TResult), true);
		}
	}
}
