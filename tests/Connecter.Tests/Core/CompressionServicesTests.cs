using System.Threading.Tasks;
using Connecter.Compression;
using Xunit;

namespace Connecter.Tests.Core
{
    public class CompressionServicesTests
    {
        [Theory]
        [InlineData("GZip")]
        [InlineData("NoCompression")]
        public async Task Text_compressed_by_a_named_service_comes_back_unchanged(string compressionTypeName)
        {
            var service = CompressionServices.GetServiceByCompressionType(compressionTypeName);
            var text = string.Concat(System.Linq.Enumerable.Repeat("message body with ümlauts ", 40));

            var compressed = await service.CompressToBase64StringAsync(text);
            var restored = await service.DecompressBase64StringAsync(compressed);

            Assert.Equal(text, restored);
        }

        [Fact]
        public void An_unknown_compression_type_has_no_service()
        {
            Assert.Null(CompressionServices.GetServiceByCompressionType("lzma"));
        }
    }
}
