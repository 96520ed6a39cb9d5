/*
 * Defines the materials tab's Paste command and the data a cut or copy leaves in the data buffer.
 * The command is enabled only while a buffered entry can be pasted, and each run hands the work to
 * a new PasteMaterialsAction.
 */
using System;
using System.Linq;
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels.PreviewsPanel.MaterialsTab
{
	internal class PasteMaterialsViewModelCommand : ViewModelCommand
	{
		private readonly MaterialsTabViewModel mMaterialsTabViewModel;

		public PasteMaterialsViewModelCommand(MaterialsTabViewModel materialsTabViewModel, double orderingPriority)
			: base("Paste", orderingPriority)
		{
			mMaterialsTabViewModel = materialsTabViewModel;
			mIsEnabledCalculator = CanPaste;
			mCommandAction = CommandAction;
		}

		private bool CanPaste()
		{
			MaterialCopyMoveData materialCopyMoveData;
			// A copy entry always enables Paste, even with no current asset. A cut entry needs a
			// current asset whose file path differs from the source asset's.
			if (DataBuffer.TryGet<MaterialCopyMoveData>("MaterialsTabDataBufferKeysCopyMoveData", out materialCopyMoveData))
			{
				if (materialCopyMoveData.CopyOnly) return true;
				return mMaterialsTabViewModel.CurrentAsset != null && materialCopyMoveData.Asset.FilePath != mMaterialsTabViewModel.CurrentAsset.FilePath;
			}

			return false;
		}

		private void CommandAction()
		{
			var pasteAction = new PasteMaterialsAction(mMaterialsTabViewModel);
			pasteAction.Execute();
		}
	}

	internal class MaterialCopyMoveData
	{
		public IBaseItem Asset { get; private set; }
		public bool CopyOnly { get; private set; }

		public System.Collections.Generic.IEnumerable<CopyMoveMaterialDetails> Materials { get; private set; }

		public MaterialCopyMoveData(IBaseItem asset, System.Collections.Generic.IEnumerable<CopyMoveMaterialDetails> materials, bool copyOnly)
		{
			Asset = asset;
			CopyOnly = copyOnly;
			Materials = materials;
		}

		public System.Collections.Generic.IEnumerable<Model.MaxMaterialDetails> GetMaxMaterialDetailsList()
		{
			// Pairs each buffered index and name with the source asset's file path, and
			// materialises the result into an array so later counts and enumerations reuse the
			// same objects.
			return Materials.Select(m => new Model.MaxMaterialDetails(Asset.FilePath, m.Index, m.Name)).ToArray();
		}
	}

	internal class CopyMoveMaterialDetails
	{
		public CopyMoveMaterialDetails(int index, string name)
		{
			Index = index;
			Name = name;
		}

		public int Index { get; private set; }
		public string Name { get; private set; }
	}
}
