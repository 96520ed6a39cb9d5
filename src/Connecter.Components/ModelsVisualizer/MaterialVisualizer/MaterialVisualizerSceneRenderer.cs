/*
 * Scene renderer that previews a single PBR material built for the current workflow, either
 * metallic-roughness or specular-glossiness. It keeps texture slots that match that workflow. Each
 * assignment of WorkflowType disposes the old slots and creates fresh active ones subscribed to
 * OnSlotPropertyChangedEventHandler. The slots are bound to Material whenever the scene loads or
 * the material changes. Clients switch the workflow, set or clear textures, toggle slots or
 * replace the whole material, and most of these paths end in RaiseRequiresRefresh. Workflow
 * switches and texture-source changes are reported through WorkflowChanged and
 * TextureSourceChanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using sybelio;
using sybelio.IO;
using Sybelio.OpenGL;
using Sybelio.OpenGL.PBR;
using OpenTK.Graphics.OpenGL;
using Connecter.Model;
using Connecter.Services;
using Connecter.Components.ModelsVisualizer.PBR;

namespace Connecter.Components.ModelsVisualizer.MaterialVisualizer
{
    internal class MaterialVisualizerSceneRenderer : PBRSceneRendererBase
    {
        /// <summary>
        /// Slot types that are used by PBR Material, but are unsupported in this visualizer.
        /// </summary>
        static readonly GLPbrTextureSlotType[] UnsupportedSlots = new[]
        {
            GLPbrTextureSlotType.AmbientOcclusion,
            GLPbrTextureSlotType.Height
        };

        readonly TextureLoader mTextureLoader;
        /// <summary>
        /// Starts as an empty array, so the DisposeSlots call made during the constructor's first
        /// WorkflowType assignment has nothing to iterate.
        /// </summary>
        IReadOnlyList<PbrTextureSlot> mTextureSlots = new PbrTextureSlot[0];
        PbrWorkflowType mWorkflowType;

        public IReadOnlyList<IPbrTextureSlot> TextureSlots { get { return mTextureSlots; } }

        public PbrWorkflowType WorkflowType
        {
            get { return mWorkflowType; }
            private set
            {
                mWorkflowType = value;
                // Every assignment replaces all slots, even when the value is unchanged, so
                // texture sources held by the previous slots are lost.
                FillTextrueSlotsFromCurrentWorkflowType();
            }
        }

        public event SingleValueArgsEventHandler<WorkflowChangeReason> WorkflowChanged;

        public event SingleValueArgsEventHandler<IPbrTextureSlot> TextureSourceChanged;

        public MaterialVisualizerSceneRenderer(IFileSystem fileSystem, IDispatcher dispatcher, IPreviewsGenerator previewsGenerator,
            IActivityLogger modelsVisualizerLogger, IPopupNotificationsQueue popupNotificationsQueue, IModelVisualizerSettingsProvider settingsProvider,
            TextureLoadOptions textureLoadOptions, PbrWorkflowType workflowType)
            : base(fileSystem, dispatcher, modelsVisualizerLogger, previewsGenerator, popupNotificationsQueue, settingsProvider,
                ModelRenderingSettingsParams.MaterialRendererParamSetGuid)
        {
            mTextureLoader = new TextureLoader(previewsGenerator, textureLoadOptions);
            // Assigning through the property builds the initial slot set, while the material
            // itself is produced later by LoadMaterial.
            WorkflowType = workflowType;
        }

        public void ChangeWorkflowType(PbrWorkflowType workflowType)
        {
            if (WorkflowType == workflowType)
                return;

            // Order matters: the setter rebuilds the slots first, the material is then rebuilt for
            // the new workflow, and only then are the refresh and the RequestedByClient event
            // raised.
            WorkflowType = workflowType;
            RebuildMaterial();
            RaiseRequiresRefresh();
            RaiseWorkflowChanged(WorkflowChangeReason.RequestedByClient);
        }

        public void RemoveTexture(PbrTextureSlotType slotType)
        {
            // Does nothing while no material exists.
            if (Material != null)
                ClearTextureSlot(slotType);
        }

        public void ChangeTexture(PbrTextureSlotType slotType, TextureSource textureSource)
        {
            if (Material != null)
            {
                var loadResult = mTextureLoader.LoadTextureFromSource(textureSource);
                // A failed load leaves the slot untouched and raises no refresh.
                if (loadResult.IsSuccessful)
                    FillTextureSlot(slotType, textureSource, loadResult.Texture);
            }
        }

        public void ChangeTextureStatus(PbrTextureSlotType slotType, bool isActive)
        {
            // The incoming slot type is converted before the comparison; an unmatched type is
            // silently ignored, and a matched slot reports the change through its PropertyChanged
            // subscription.
            var slot = mTextureSlots.FirstOrDefault(s => s.SlotType == slotType.ToConnecterType());
            if (slot != null)
                slot.IsActive = isActive;
        }

        /// <summary>
        /// Silently changes current material. Took into account when user changes texture set 
        /// </summary>
        public void ChangeMaterial(IGLPbrMaterial material, IEnumerable<PbrTextureSlotSource> textureSlotSources)
        {
            // The slots must match the incoming material, so its workflow is applied first. The
            // reason is LoadingMaterial because this path is not a user toggle.
            var workflowType = material.GetPbrWorkflowType().ToModelsVisualizerType();
            // Slots are rebuilt only when the workflow differs, and the loop below then writes
            // sources into those fresh slots.
            if (workflowType != WorkflowType)
            {
                WorkflowType = workflowType;
                RaiseWorkflowChanged(WorkflowChangeReason.LoadingMaterial);
            }

            Material = material;

            // Sources without a matching slot, such as AmbientOcclusion or Height, which are never
            // given slots, are skipped.
            foreach (var slotSource in textureSlotSources) 
            {
                var slot = mTextureSlots.FirstOrDefault(s => s.SlotType == slotSource.SlotType);
                if (slot != null)
                    slot.TextureSource = slotSource.Source;
            }

            RaiseRequiresRefresh();
        }

        protected override PbrMaterialLoadResult LoadMaterial(LoadSceneOptions options, ISceneState sceneState, CancellationToken cancellation)
        {
            // Options, scene state and cancellation are ignored, and the material depends only on
            // WorkflowType.
            var material = MaterialBuilder.BuildMaterial(WorkflowType);
            return PbrMaterialLoadResult.Successful(material);
        }

        protected override async System.Threading.Tasks.Task<PbrMaterialLoadResult> LoadMaterialAsync(LoadSceneOptions options, ISceneState sceneState, System.Threading.CancellationToken cancellation)
        {
            // Completes synchronously by delegating to LoadMaterial.
            return LoadMaterial(options, sceneState, cancellation);
        }

        protected override void OnSceneLoaded(ISceneState sceneState)
        {
            base.OnSceneLoaded(sceneState);
            // The base handling runs first, and then every current slot is bound to Material.
            AssosiateSlotsWithMaterial();
        }

        protected override void OnMaterialChanged(IGLPbrMaterial material)
        {
            base.OnMaterialChanged(material);
            AssosiateSlotsWithMaterial();
        }

        protected override void OnEnteringTextureInspectionMode(IPbrTextureSlot slot)
        {
            base.OnEnteringTextureInspectionMode(slot);
            // An inactive slot that has a source gets its loaded texture put into the material for
            // the duration of inspection.
            if(!slot.IsActive && slot.TextureSource.IsNotNullOrNone())
                LoadAndFillMaterialTexture(slot);
        }

        protected override void OnExitingIspectionMode(IPbrTextureSlot slot)
        {
            base.OnExitingIspectionMode(slot);
            // The mirror of entering inspection: the material receives the default texture again,
            // through mSlotToInspect.
            if (!slot.IsActive && slot.TextureSource.IsNotNullOrNone())
                LoadDefaultTextureInMaterial(mSlotToInspect);
        }

        private void FillTextureSlot(PbrTextureSlotType slotType, TextureSource textureSource, GlTexture2D texture)
        {
            var slot = mTextureSlots.FirstOrDefault(s => s.SlotType == slotType.ToConnecterType());
            if (slot != null)
            {
                // The source is set before Fill, and that source change reaches
                // TextureSourceChanged through the slot handler.
                slot.TextureSource = textureSource;
                slot.Fill(texture);
                RaiseRequiresRefresh();
            }
        }

        private void ClearTextureSlot(PbrTextureSlotType slotType)
        {
            var slot = mTextureSlots.FirstOrDefault(s => s.SlotType == slotType.ToConnecterType());
            if (slot != null)
            {
                // Only the source is reset to None, and no texture is loaded into the material
                // here.
                slot.TextureSource = TextureSource.None;
                RaiseRequiresRefresh();
            }
        }

        private void RebuildMaterial()
        {
            var material = MaterialBuilder.BuildMaterial(WorkflowType);
            Material = material;
        }

        private void DisposeSlots()
        {
            foreach (var slot in mTextureSlots)
            {
                // The handler is unsubscribed before Dispose so that disposed slots can no longer
                // call back into this renderer.
                slot.PropertyChanged -= OnSlotPropertyChangedEventHandler;
                slot.Dispose();
            }
        }

        protected override void DisposeResources()
        {
            base.DisposeResources();
            // The slots are disposed after the base resources.
            DisposeSlots();
        }

        private void FillTextrueSlotsFromCurrentWorkflowType()
        {
            DisposeSlots();

            var slots = new List<PbrTextureSlot>();
            foreach (var slotType in GetSupportedSlotsForCurrentWorkflow())
            {
                // Every new slot starts active.
                var slot = new PbrTextureSlot(slotType.ToPbrSlotType(), isActive: true);
                slot.PropertyChanged += OnSlotPropertyChangedEventHandler;
                slots.Add(slot);
            }
            mTextureSlots = slots.ToArray();
        }

        private GLPbrTextureSlotType[] GetSupportedSlotsForCurrentWorkflow()
        {
            GLPbrTextureSlotType[] slots = null;
            // Any workflow other than MetallicRoughness falls back to the specular-glossiness slot
            // list.
            if (WorkflowType == PbrWorkflowType.MetallicRoughness)
                slots = GLPbrMetallicRoughnessMaterial.SupportedSlots;
            else
                slots = GLPbrSpecularGlossinessMaterial.SupportedSlots;

            // Except drops AmbientOcclusion and Height even where the workflow supports
            // them, and also removes any duplicates.
            return slots.Except(UnsupportedSlots).ToArray();
        }

        /// <summary>
        /// The slot must be a PbrTextureSlot, or the cast throws, and the same holds for
        /// LoadDefaultTextureInMaterial.
        /// </summary>
        private void LoadAndFillMaterialTexture(IPbrTextureSlot slot)
        {
            ((PbrTextureSlot)slot).FillWithLoadedTexture();
        }

        private void LoadDefaultTextureInMaterial(IPbrTextureSlot slot)
        {
            ((PbrTextureSlot)slot).FillMaterialSlotWithDefaultTexture();
        }

        private void AssosiateSlotsWithMaterial()
        {
            foreach (var slot in mTextureSlots)
                slot.AssosiateWithMaterial(Material);
        }

        private void RaiseWorkflowChanged(WorkflowChangeReason reason)
        {
            // Copying the handler to a local prevents a race in which a subscriber removed between
            // the null check and the call would otherwise cause a NullReferenceException.
            var handler = WorkflowChanged;
            if (handler != null)
                handler(this, new SingleValueEventArgs<WorkflowChangeReason>(reason));
        }

        private void RaiseTextureSourceChanged(IPbrTextureSlot slot)
        {
            var handler = TextureSourceChanged;
            if (handler != null)
                handler(this, new SingleValueEventArgs<IPbrTextureSlot>(slot));
        }

        protected override IEnumerable<KeyValuePair<ParameterDescriptor, object>> GetAddionalParameters()
        {
            // Pins this renderer to a built-in studio environment and a built-in sphere geometry,
            // with both custom file paths set to null.
            var paramsValues = new[]
            {
                new KeyValuePair<ParameterDescriptor, object>(ModelRenderingSettingsParams.EnvironmentTypeDescriptor, EnvironmentType.BuildIn),
                new KeyValuePair<ParameterDescriptor, object>(ModelRenderingSettingsParams.CustomEnvironmentMapFilePathDescriptor, null),

                new KeyValuePair<ParameterDescriptor, object>(ModelRenderingSettingsParams.GeometrySourceTypeDescriptor, GeometrySourceType.BuildIn),
                new KeyValuePair<ParameterDescriptor, object>(ModelRenderingSettingsParams.CustomGeometryFilePathDescriptor, null),
                new KeyValuePair<ParameterDescriptor, object>(ModelRenderingSettingsParams.BuildInGeometryTypeDescriptor, BuildInGeometryType.Sphere),
                new KeyValuePair<ParameterDescriptor, object>(ModelRenderingSettingsParams.BuiltInEnvironmentTypeDescriptor, BuildInEnvironmentType.Studio)
            };

            return paramsValues;
        }

        private void OnSlotPropertyChangedEventHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // An active slot with a source gets its loaded texture and a refresh, an active slot
            // without a source does nothing, and an inactive slot reverts to the default texture
            // with a refresh; the early returns keep a single change from falling into the
            // TextureSource branch.
            if (e.PropertyName == nameof(IPbrTextureSlot.IsActive))
            {
                var slot = (IPbrTextureSlot)sender;
                if (slot.IsActive)
                {
                    if (slot.TextureSource.IsNotNullOrNone())
                    {
                        LoadAndFillMaterialTexture(slot);
                        RaiseRequiresRefresh();
                    }
                    return;
                }
                else
                {
                    LoadDefaultTextureInMaterial(slot);
                    RaiseRequiresRefresh();
                    return;
                }
            }

            // Source changes are only forwarded as an event and do not reload any texture here.
            if (e.PropertyName == nameof(IPbrTextureSlot.TextureSource))
                RaiseTextureSourceChanged(((IPbrTextureSlot)sender));
        }
    }
}
