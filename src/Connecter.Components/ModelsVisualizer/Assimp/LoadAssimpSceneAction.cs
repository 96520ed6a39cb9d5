/*
 * Loads a 3D scene through the Assimp importer, from either a file path or an in-memory byte
 * buffer, using import settings chosen per format. The constructor fixes an ordered list of load
 * setups. Execute takes the first setup whose IsSetupFor accepts the source format, applies its
 * importer properties and post-process steps to a fresh AssimpContext, imports, then lets that
 * setup adjust the scene. The result pairs the chosen setup with the scene, and ExecuteAsync runs
 * the same work on the thread pool.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Assimp;
using Assimp.Configs;
using sybelio.IO;

namespace Connecter.Components.ModelsVisualizer.Assimp
{
    internal class LoadAssimpSceneAction
    {
        
        private readonly IFileSystem mFileSystem;
        private readonly IEnumerable<AssimpSceneLoadSetup> mSceneLoadSetups;
        private readonly LoadAssimpSceneActionParams mParams;

        private AssimpSceneSource Source { get { return mParams.Source; } }
        private CancellationToken Cancellation { get { return mParams.Cancellation; } }

        public LoadAssimpSceneAction(
            IFileSystem fileSystem,
            LoadAssimpSceneActionParams prms
        )
        {
            mFileSystem = fileSystem;
            mParams = prms;

            // Order matters here, because FirstOrDefault in Execute returns the first match. The
            // format-specific setups therefore sit ahead of the default one.
            mSceneLoadSetups = new AssimpSceneLoadSetup[]
            {
                new BlendAssimpSceneLoadSetup(),
                new C4DAssimpSceneLoadSetup(),
                new BVHAssimpSceneLoadSetup(),
                new DefaultAssimpSceneLoadSetup()
            };
        }

        public LoadAssimpSceneResult Execute()
        {
            var setup = mSceneLoadSetups.FirstOrDefault((s) => s.IsSetupFor(Source.Format));
            var scene = LoadSceneWithSetup(setup);
            return new LoadAssimpSceneResult(setup, scene);

        }

        public Task<LoadAssimpSceneResult> ExecuteAsync()
        {
            // The token only stops the task from starting if it is already cancelled; once Execute
            // is running, nothing in it checks the token.
            return Task.Run<LoadAssimpSceneResult>(() => 
            {
                return Execute();
            }, Cancellation);
        }

        private Scene LoadSceneWithSetup(AssimpSceneLoadSetup setup)
        {
            Scene scene = null;
            PostProcessSteps steps = setup.PostProcessSteps;
            List<PropertyConfig> propertyConfigs = setup.ImporterProperties;

            using (var context = new AssimpContext())
            {
                // Importer properties are optional; a null list leaves the context at its default
                // configuration.
                if (propertyConfigs != null)
                {
                    foreach (var config in propertyConfigs)
                    {
                        context.SetConfig(config);
                    }
                }

                // If the source type matches neither case, scene stays null here and the result
                // reports HasScene as false.
                switch (Source.Type)
                {
                    case AssimpSceneSourceType.FilePath:
                        scene = context.ImportFile(Source.FilePath.FullPath, steps);
                        break;
                    case AssimpSceneSourceType.Bytes:
                        using (var memStream = Source.Bytes.ToMemoryStream())
                        {
                            // A stream carries no file extension, so the source format is passed
                            // as the format hint. The memory stream is disposed as soon as the
                            // import returns.
                            scene = context.ImportFileFromStream(memStream, steps, Source.Format.Value);
                        }
                        break;
                }
            }
            // The setup's own processing runs after the context has been disposed, on the Scene
            // object the import returned.
            setup.ProcessScene(scene);
            return scene;
        }
    }

    internal class LoadAssimpSceneActionParams
    {
        public AssimpSceneSource Source { get; private set; }
        public CancellationToken Cancellation { get; private set; }

        public LoadAssimpSceneActionParams(AssimpSceneSource source,  CancellationToken cancellationToken)
        {
            Source = source;
            Cancellation = cancellationToken;
        }
    }
    
    internal class LoadAssimpSceneResult
    {
        public AssimpSceneLoadSetup Setup { get; private set; }
        public Scene Scene { get; private set; }

        public bool HasScene { get { return Scene != null; } }

        public LoadAssimpSceneResult(AssimpSceneLoadSetup setup, Scene scene)
        {
            Setup = setup;
            Scene = scene;
        }

    }

}
