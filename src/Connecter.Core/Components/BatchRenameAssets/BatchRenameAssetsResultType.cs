/*
 * Closed set of rename outcomes. Each outcome is a shared singleton subclass that carries a
 * message and an icon identifier for display.
 */
namespace Connecter.Components.BatchRenameAssets
{
	public abstract class BatchRenameAssetsResultType
	{
		//static members
		public static readonly ResultTypeTransformationNotApplied TransformationNotApplied = new ResultTypeTransformationNotApplied();
		public static readonly ResultTypeTransformationAppliedSuccessfully TransformationAppliedSuccessfully = new ResultTypeTransformationAppliedSuccessfully();
		public static readonly ResultTypeTransformationWarningSameNames TransformationWarningSameNames = new ResultTypeTransformationWarningSameNames();
		public static readonly ResultTypeTransformationWarningNameAlreadyExist TransformationWarningNameAlreadyExist = new ResultTypeTransformationWarningNameAlreadyExist();
		public static readonly ResultTypeTransformationWarningEmptyName TransformationWarningEmptyName = new ResultTypeTransformationWarningEmptyName();

		public static readonly ResultTypeEditApplied EditApplied = new ResultTypeEditApplied();

		public static readonly ResultTypeRenameSuccessfully RenameSuccessfully = new ResultTypeRenameSuccessfully();
		public static readonly ResultTypeRenameFailed RenameFailed = new ResultTypeRenameFailed();


		//properties
		public abstract string Message { get; }
		/// <summary>
		/// An empty string means the outcome shows no icon.
		/// </summary>
		public abstract string IconID { get; }
	}
}
