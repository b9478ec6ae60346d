/*
 * Reads SdkConfig from JSON with JsonFx and checks ToDictionary. Each value comes back as a string
 * under its JSON name, and booleans as lowercase true or false. A key absent from the JSON gives
 * null or the constructor's default.
 */
using JsonFx;
using Xunit;

namespace Game.Tests.Plugins
{
    public class SdkConfigJsonTests
    {
        [Fact]
        public void SdkConfigReadFromJsonGivesItsDictionaryByJsonNames()
        {
            string json = "{\"version\":\"2.1.0\",\"applicationId\":\"app-1\",\"store\":\"google\","
                + "\"useKinesis\":false,\"bridgeMode\":\"sandbox\",\"urlScheme\":\"game://\",\"encrypted\":true}";

            var config = JsonReader.Deserialize<SdkConfig>(json);
            var dict = config.ToDictionary();

            Assert.Equal("2.1.0", dict["version"]);
            Assert.Equal("app-1", dict["applicationId"]);
            Assert.Equal("google", dict["store"]);
            Assert.Equal("false", dict["useKinesis"]);
            Assert.Equal("sandbox", dict["bridgeMode"]);
            Assert.Equal("game://", dict["urlScheme"]);
            Assert.Equal("true", dict["encrypted"]);
            // region is not in the JSON, yet the key exists with a null value.
            Assert.Null(dict["region"]);
        }

        [Fact]
        public void MissingKeysKeepConstructorDefaultsAndWrittenTextReadsBackTheSame()
        {
            var config = JsonReader.Deserialize<SdkConfig>("{\"apiKey\":\"k\"}");
            // useKinesis is absent, so the constructor's true stays.
            Assert.Equal("true", config.ToDictionary()["useKinesis"]);

            // The clone is written out and read back; equal dictionaries show that writing and
            // reading keep every key.
            var copy = JsonReader.Deserialize<SdkConfig>(JsonWriter.Serialize(config.Clone()));
            Assert.Equal(config.ToDictionary(), copy.ToDictionary());
        }
    }
}
