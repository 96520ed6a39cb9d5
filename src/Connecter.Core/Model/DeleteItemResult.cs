/*
 * Models a delete outcome as an immutable result: DeleteItemResult for a business item and
 * DeleteFileResult for its file path, each holding one of three statuses and, on failure or
 * cancellation, an exception. Static factories create them, flags derive from Status, and
 * ToDeleteFileResult copies the status while taking the path from the item.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using System;

namespace Connecter.Model
{
	/// <summary>
	/// Outcome of deleting one item; built only through the factories, so Status always matches the
	/// fields set.
	/// </summary>
	public class DeleteItemResult
	{
		/// <summary>
		/// The private constructor and private setters leave the static factories as the only way
		/// to create and fill an instance.
		/// </summary>
		private DeleteItemResult()
		{

		}

		public static DeleteItemResult Successful(IBaseItem item)
		{
			return new DeleteItemResult
			{
				Item = item,
				Status = DeleteFileStatus.Successful
			};
		}

		public static DeleteItemResult Failed(IBaseItem item, Exception exeption)
		{
			return new DeleteItemResult
			{
				Exception = exeption,
				Item = item,
				Status = DeleteFileStatus.Failed
			};
		}

		public static DeleteItemResult CanceledByUser(IBaseItem item)
		{
			// Cancellation gets a newly created OperationCanceledException rather than one caught
			// during the delete.
			return new DeleteItemResult
			{
				Exception = new OperationCanceledException(),
				Item = item,
				Status = DeleteFileStatus.CanceledByUser
			};
		}

		/// <summary>
		/// Each flag is a comparison with Status, so for a factory-built result exactly one of the
		/// three is true.
		/// </summary>
		public bool IsSuccessful { get { return Status == DeleteFileStatus.Successful; } }
		public bool HasFailed { get { return Status == DeleteFileStatus.Failed; } }
		public bool IsCanceledByUser { get { return Status == DeleteFileStatus.CanceledByUser; } }

		/// <summary>
		/// Null on success; set on failure and cancellation.
		/// </summary>
		public Exception Exception { get; private set; }
		public IBaseItem Item { get; private set; }
		public DeleteFileStatus Status { get; private set; }

		/// <summary>
		/// Cancellation stays CanceledByUser here; any other non-success becomes Failed and keeps
		/// the exception.
		/// </summary>
		public DeleteFileResult ToDeleteFileResult()
		{
			// Item.FilePath is read on every branch, so Item must be non-null here.
			if (IsSuccessful)
				return DeleteFileResult.Successful(Item.FilePath);

			if (IsCanceledByUser)
				return DeleteFileResult.CanceledByUser(Item.FilePath);

			return DeleteFileResult.Failed(Item.FilePath, Exception);
		}
	}

	/// <summary>
	/// File-level result of a delete, with the same three outcomes as the item result.
	/// </summary>
	public class DeleteFileResult
	{
		private DeleteFileResult()
		{

		}

		public static DeleteFileResult Successful(FilePath filePath)
		{
			return new DeleteFileResult
			{
				FilePath = filePath,
				Status = DeleteFileStatus.Successful
			};
		}

		public static DeleteFileResult Failed(FilePath filePath, Exception exeption)
		{
			return new DeleteFileResult
			{
				Exception = exeption,
				FilePath = filePath,
				Status = DeleteFileStatus.Failed
			};
		}

		public static DeleteFileResult CanceledByUser(FilePath filePath)
		{
			return new DeleteFileResult
			{
				Exception = new OperationCanceledException(),
				FilePath = filePath,
				Status = DeleteFileStatus.CanceledByUser
			};
		}

		public bool IsSuccessful { get { return Status == DeleteFileStatus.Successful; } }
		public bool HasFailed { get { return Status == DeleteFileStatus.Failed; } }
		public bool IsCanceledByUser { get { return Status == DeleteFileStatus.CanceledByUser; } }

		/// <summary>
		/// Null only for Successful. Failed keeps whatever exception its caller passed, which the
		/// factory does not check for null.
		/// </summary>
		public Exception Exception { get; private set; }
		public FilePath FilePath { get; private set; }
		public DeleteFileStatus Status { get; private set; }
	}
}
