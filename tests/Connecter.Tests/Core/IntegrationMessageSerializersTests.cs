using System.IO;
using System.Text;
using Connecter.Integration;
using Xunit;

namespace Connecter.Tests.Core
{
    public class IntegrationMessageSerializersTests
    {
        public class AssetBody
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        [Fact]
        public void Json_message_gives_metadata_and_a_typed_payload()
        {
            const string json = "{\"Guid\":\"g-1\",\"Version\":2,\"Type\":\"CatalogueAsset\",\"CorrelationID\":\"c-9\"," +
                                "\"Payload\":{\"Name\":\"chair.max\",\"Count\":3}," +
                                "\"ResponseEndpoint\":{\"ChannelType\":\"tcp\",\"Address\":\"localhost:5000\"}}";

            IntegrationMessageData data;
            Assert.True(IntegrationMessageSerializers.JSON.TryReadMessage(json, out data));

            Assert.Equal("g-1", data.Metadata.Guid);
            Assert.Equal("CatalogueAsset", data.Metadata.Type);
            Assert.Equal(2, data.Metadata.Version);
            Assert.Equal("c-9", data.Metadata.CorrelationID);
            Assert.Same(IntegrationMessageSerializers.JSON, data.Serializer);
            Assert.True(data.Metadata.ResponseEndpoint.IsTCPEndpoint);

            var body = data.DeserializePayload<AssetBody>();
            Assert.Equal("chair.max", body.Name);
            Assert.Equal(3, body.Count);
        }

        [Fact]
        public void Json_message_without_type_is_not_a_message()
        {
            IntegrationMessageData data;
            Assert.False(IntegrationMessageSerializers.JSON.TryReadMessage("{\"Guid\":\"g-1\",\"Payload\":{}}", out data));
            Assert.Null(data);
        }

        [Theory]
        [InlineData("")]
        [InlineData("null")]
        public void Empty_or_null_json_text_is_not_a_message(string json)
        {
            IntegrationMessageData data;
            Assert.False(IntegrationMessageSerializers.JSON.TryReadMessage(json, out data));
            Assert.Null(data);
        }

        [Fact]
        public void Xml_dc_message_is_read_from_a_stream_with_its_body()
        {
            const string xml = "<DCMessage ver=\"1\"><Type>UpdateAsset</Type><Id>id-7</Id><Name>max</Name>" +
                               "<Content><Version>4</Version><Body><Name>lamp.max</Name><Count>5</Count></Body></Content></DCMessage>";

            IntegrationMessageData data;
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
                Assert.True(IntegrationMessageSerializers.XML.TryReadMessage(stream, out data));

            Assert.Equal("id-7", data.Metadata.Guid);
            Assert.Equal("UpdateAsset", data.Metadata.Type);
            Assert.Equal("max", data.Metadata.Name);
            Assert.Equal(4, data.Metadata.Version);
            Assert.Null(data.Metadata.ResponseEndpoint);

            var body = data.DeserializePayload<AssetBody>();
            Assert.Equal("lamp.max", body.Name);
            Assert.Equal(5, body.Count);
        }

        [Theory]
        [InlineData("<DCMessage ver=\"0\"><Type>T</Type><Id>i</Id><Content><Version>1</Version><Body/></Content></DCMessage>")]
        [InlineData("<DCMessage ver=\"2\"><Type>T</Type><Id>i</Id><Content><Version>1</Version><Body/></Content></DCMessage>")]
        [InlineData("<DCMessage ver=\"1\"><Type>T</Type><Content><Version>1</Version><Body/></Content></DCMessage>")]
        [InlineData("<DCMessage ver=\"1\"><Type>T</Type><Id>i</Id><Content><Version>1</Version></Content></DCMessage>")]
        [InlineData("<Other><Type>T</Type></Other>")]
        [InlineData("not xml")]
        public void Xml_messages_breaking_the_format_rules_are_rejected(string xml)
        {
            IntegrationMessageData data;
            Assert.False(IntegrationMessageSerializers.XML.TryReadMessage(xml, out data));
            Assert.Null(data);
        }

        [Fact]
        public void Plain_xml_message_keeps_its_response_endpoint_and_gets_version_1()
        {
            const string xml = "<Message><Guid>g-2</Guid><Type>GetTags</Type><CorrelationID>c-1</CorrelationID>" +
                               "<ResponseEndpoint><ChannelType>FileSystem</ChannelType><Address>/tmp/replies</Address></ResponseEndpoint>" +
                               "<Payload><Name>x</Name><Count>1</Count></Payload></Message>";

            IntegrationMessageData data;
            Assert.True(IntegrationMessageSerializers.XML.TryReadMessage(xml, out data));

            Assert.Equal("g-2", data.Metadata.Guid);
            Assert.Equal(1, data.Metadata.Version);
            Assert.Equal("c-1", data.Metadata.CorrelationID);
            Assert.True(data.Metadata.ResponseEndpoint.IsFileSystemEndpoint);
            Assert.Equal(1, data.DeserializePayload<AssetBody>().Count);
        }

        [Fact]
        public void Response_written_by_the_xml_serializer_reads_back_as_a_message()
        {
            var response = new Reply { Type = "Ping", Guid = "r-1", CorrelationID = "g-2" };
            var bytes = IntegrationMessageSerializers.XML.Serialize(response, Encoding.UTF8);

            IntegrationMessageData data;
            Assert.True(IntegrationMessageSerializers.XML.TryReadMessage(Encoding.UTF8.GetString(bytes), out data));
            Assert.Equal("Ping", data.Metadata.Type);
            Assert.Equal("g-2", data.Metadata.CorrelationID);
        }

        [Fact]
        public void Response_written_by_the_xml_serializer_in_utf8_reads_back_from_a_stream()
        {
            var response = new Reply { Type = "Ping", Guid = "r-1", CorrelationID = "g-2" };
            var bytes = IntegrationMessageSerializers.XML.Serialize(response, Encoding.UTF8);

            IntegrationMessageData data;
            using (var stream = new MemoryStream(bytes))
                Assert.True(IntegrationMessageSerializers.XML.TryReadMessage(stream, out data));
            Assert.Equal("Ping", data.Metadata.Type);
        }

        public class Reply
        {
            public string Guid { get; set; }
            public string Type { get; set; }
            public string CorrelationID { get; set; }
        }
    }
}
