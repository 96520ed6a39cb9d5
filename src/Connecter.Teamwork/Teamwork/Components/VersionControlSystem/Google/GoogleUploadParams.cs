/*
 * Google upload settings; ChunkSize equals 4 × 1024 × 1024 = 4194304 bytes.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem.Google
{
    static class GoogleUploadParams
    {
        public const int ChunkSize = 4194304; // 4MB
    }
}
