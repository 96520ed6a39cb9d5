/*
 * Builds an OpenGL PBR material from texture candidates that a subclass supplies. Load and
 * LoadAsync run the same flow. OnLoadStarted runs first, then the candidates decide the workflow
 * and a builder for that workflow is created. Each slot's candidates are tried by weight until one
 * texture loads, and FinalizeBuild then fills missing required maps with defaults and either
 * builds the material or reports the gaps. OnLoadFinished receives the outcome on every path, and
 * failures, including cancellation, come back as result objects rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter;
using Connecter.Components.ModelsVisualizer.PBR;
using Connecter.IO;
using Connecter.Model;
using Sybelio.OpenGL;
using Sybelio.OpenGL.PBR;
using sybelio.Diagnostics;

namespace Connecter.Components.ModelsVisualizer.MaterialVisualizer
{
	using PbrTextureSlotType = Connecter.PbrTextureSlotType;
	using PbrWorkflowType = Connecter.PbrWorkflowType;
	internal abstract class PbrMaterialLoaderBase
	{
		private readonly IDefaultTextureProvider mDefaultTextureProvider;
		private readonly TextureLoader mTextureLoader;
		private readonly MaterialLoadOptions mLoadOptions;

		private readonly CancellationToken mCancellation;
		/// <summary>
		/// Slot sources exposed through LoadedTextures. They are added only when the load options
		/// enable LoadTexturesIntoSlots, and neither list is cleared, so repeated Load calls on one
		/// instance accumulate entries.
		/// </summary>
		private readonly List<PbrTextureSlotSource> mLoadedTextureSources;
		private readonly List<TextureSlotTyleFileNamePair> mLoadedTextures;
		private PbrWorkflowService mPbrWorkflowService;

		/// <summary>
		/// Returns the live list, not a copy, so it is empty unless LoadTexturesIntoSlots is set.
		/// </summary>
		public IEnumerable<PbrTextureSlotSource> LoadedTextures => this.mLoadedTextureSources;

		/// <summary>
		/// Called once per Load or LoadAsync, and its result alone decides the workflow type and
		/// the per-slot candidates.
		/// </summary>
		protected abstract IEnumerable<PbrTextureCandidate> GetCandidates();

		public PbrMaterialLoaderBase(IPreviewsGenerator previewsGenerator, IDefaultTextureProvider defaultTextureProvider, MaterialLoadOptions loadOptions, CancellationToken cancellationToken)
		{
			mDefaultTextureProvider = defaultTextureProvider;
			mLoadOptions = loadOptions;
			mCancellation = cancellationToken;

			mTextureLoader = new TextureLoader(previewsGenerator, mLoadOptions.TextureLoadOptions);
			mLoadedTextureSources = new List<PbrTextureSlotSource>();
			mLoadedTextures = new List<TextureSlotTyleFileNamePair>();
		}

		/// <summary>
		/// The early return and any exception both still pass through the finally block, so
		/// OnLoadFinished sees WorkflowNotRecognized or an unexpected-error result as well as
		/// successes.
		/// </summary>
		public PbrMaterialLoadResult Load()
		{
			PbrMaterialLoadResult result = null;

			try
			{
				OnLoadStarted();

				// Replaced on every call, so the workflow is recomputed from fresh candidates each
				// time.
				mPbrWorkflowService = new PbrWorkflowService(GetCandidates());

				if (mPbrWorkflowService.WorkflowType == PbrWorkflowType.None)
				{
					result = PbrMaterialLoadResult.WorkflowNotRecognized;
					return result;
				}

				using (IGLPbrMaterialBuilder builder = PbrMaterialLoadHelper.CreateMaterialBuilderForWorkflow(mPbrWorkflowService.WorkflowType))
				{
					SelectTextureSlotCandidatesResult selectCandidates = mPbrWorkflowService.SelectCandidatesForSlots(builder.SupportedMaps.ToPbrSlotTypes());

					foreach (KeyValuePair<PbrTextureSlotType, List<PbrTextureSlotCandidate>> pair in selectCandidates.Candidates)
					{
						PbrTextureSlotType slotType = pair.Key;
						List<PbrTextureSlotCandidate> candidates = pair.Value;

						// A cancellation raises OperationCanceledException, which the catch below
						// turns into an unexpected-error result.
						mCancellation.ThrowIfCancellationRequested();
						TryLoadTexture(builder, candidates);
					}

					result = FinalizeBuild(builder, selectCandidates.GetIgnoredFileNames());
				}
			}
			catch (Exception ex)
			{
				result = PbrMaterialLoadResult.WithUnexpectedError(ex);
			}
			finally
			{
				// Wrapped so that an exception thrown by an override is logged and cannot replace
				// the result computed above.
				CallOnFinished(result);
			}

			return result;
		}

		/// <summary>
		/// Same sequence as Load, except that texture loading is awaited one slot at a time, so
		/// slots still load sequentially.
		/// </summary>
		public async Task<PbrMaterialLoadResult> LoadAsync()
		{
			PbrMaterialLoadResult result = null;

			try
			{
				OnLoadStarted();

				mPbrWorkflowService = new PbrWorkflowService(GetCandidates());

				if (mPbrWorkflowService.WorkflowType == PbrWorkflowType.None)
				{
					result = PbrMaterialLoadResult.WorkflowNotRecognized;
					return result;
				}

				using (IGLPbrMaterialBuilder builder = PbrMaterialLoadHelper.CreateMaterialBuilderForWorkflow(mPbrWorkflowService.WorkflowType))
				{
					SelectTextureSlotCandidatesResult selectCandidates = mPbrWorkflowService.SelectCandidatesForSlots(builder.SupportedMaps.ToPbrSlotTypes());
					foreach (KeyValuePair<PbrTextureSlotType, List<PbrTextureSlotCandidate>> pair in selectCandidates.Candidates)
					{
						PbrTextureSlotType slotType = pair.Key;
						List<PbrTextureSlotCandidate> candidates = pair.Value;

						mCancellation.ThrowIfCancellationRequested();
						await TryLoadTextureAsync(builder, candidates);
					}

					result = FinalizeBuild(builder, selectCandidates.GetIgnoredFileNames());
				}
			}
			catch (Exception ex)
			{
				result = PbrMaterialLoadResult.WithUnexpectedError(ex);
			}
			finally
			{
				CallOnFinished(result);
			}

			return result;
		}

		private void TryLoadTexture(IGLPbrMaterialBuilder builder, IEnumerable<PbrTextureSlotCandidate> slots)
		{
			// Highest weight first, and the first successful load wins. With weights 0.9 and 0.5,
			// the 0.5 file is read only if the 0.9 file fails. If every candidate fails, the slot
			// stays empty and may later be filled by a default texture.
			foreach (PbrTextureSlotCandidate slot in slots.OrderByDescending(s => s.Weight))
			{
				TextureLoadResult result = mTextureLoader.LoadTextureFromSource(slot.CreateTextureSource());
				if (result.IsSuccessful)
				{
					LoadMap(builder, slot, result);
					break;
				}
			}
		}

		private async Task TryLoadTextureAsync(IGLPbrMaterialBuilder builder, IEnumerable<PbrTextureSlotCandidate> slots)
		{
			foreach (PbrTextureSlotCandidate slot in slots.OrderByDescending(s => s.Weight))
			{
				TextureLoadResult result = await mTextureLoader.LoadTextureFromSourceAsync(slot.CreateTextureSource());
				if (result.IsSuccessful)
				{
					LoadMap(builder, slot, result);
					break;
				}
			}
		}

		protected virtual void OnLoadStarted()
		{
		}

		protected virtual void OnLoadFinished(PbrMaterialLoadResult result)
		{
		}

		/// <summary>
		/// Registers the texture with the builder under the GL slot type, and records which file
		/// filled which slot.
		/// </summary>
		protected void LoadMap(IGLPbrMaterialBuilder builder, PbrTextureSlotCandidate slot, TextureLoadResult result)
		{
			builder.WithMap(slot.SloType.ToGLPbrSlotType(), result.Texture);
			mLoadedTextures.Add(new TextureSlotTyleFileNamePair(slot.SloType, slot.FileName));

			if (mLoadOptions.LoadTexturesIntoSlots)
			{
				this.mLoadedTextureSources.Add(slot.CreatePbrTextureSlotSource());
			}
		}

		/// <summary>
		/// The builder must already hold every texture that loaded. A required map still missing
		/// after the defaults are applied yields a missing-maps result instead of a material.
		/// </summary>
		protected PbrMaterialLoadResult FinalizeBuild(IGLPbrMaterialBuilder builder, IEnumerable<FileName> ignoredFileNames)
		{
			FillDefaultTexturesIfNecessary(builder);

			PbrMaterialLoadResult result;
			// Still true only when the default provider returned null for some required map.
			if (builder.RequiresMoreMaps)
			{
				result = PbrMaterialLoadResult.WithMissingMaps(builder.GetMissingRequiredMaps());
			}
			else
			{
				IGLPbrMaterial material = builder.Build();
				result = PbrMaterialLoadResult.Successful(material, ignoredFileNames);
			}
			return result;
		}

		private void CallOnFinished(PbrMaterialLoadResult result)
		{
			try
			{
				OnLoadFinished(result);
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"Error while calling {nameof(OnLoadFinished)}");
			}
		}

		private void FillDefaultTexturesIfNecessary(IGLPbrMaterialBuilder builder)
		{
			// Only required maps are filled. Optional maps with no loaded texture stay empty.
			foreach (GLPbrTextureSlotType missingMap in builder.GetMissingRequiredMaps())
			{
				GlTexture2D texture = this.mDefaultTextureProvider.GetDefaultTexture(missingMap.ToPbrSlotType());
				// A null from the provider leaves the map missing, and FinalizeBuild then reports
				// it.
				if (texture == null)
				{
					continue;
				}

				builder.WithMap(missingMap, texture);
			}
		}
	}
}
