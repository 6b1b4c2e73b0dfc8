/*
 * Checks two library helpers without starting the app. One is the JSON stream serializer's
 * snake_case names in both directions; the other is RequestUtils' builders for id lists, tags, URL
 * joins and query parameters.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using CalvaVio;
using Xunit;

namespace Brararen.Tests
{
    public class LibraryRulesTests
    {
        [Fact]
        public void SerializerWritesAndReadsSnakeCaseNames()
        {
            var serializer = new JsonModelStreamSerializer();
            var stream = new MemoryStream();
            serializer.Serialize(new CredentialsPostData("t1", "d", true), stream).Wait();
            Assert.Equal("{\"token\":\"t1\",\"digest\":\"d\",\"anonymous\":true}", Encoding.UTF8.GetString(stream.ToArray()));

            // The unknown property in the input is ignored and does not stop the known ones from
            // being read.
            var read = serializer.Deserialize<PlayStorePurchase>(new MemoryStream(Encoding.UTF8.GetBytes("{\"product_id\":\"p\",\"purchase_token\":\"x\",\"unknown\":1}"))).Result;
            Assert.Equal("p", read.ProductId);
            Assert.Equal("x", read.PurchaseToken);
        }

        [Fact]
        public void RequestUtilsBuildsIdsTagsAndParameters()
        {
            var ids = new List<int> { 3, 1 };
            // Ids come out sorted with a leading 0, the list passed in keeps its order, and an
            // empty list gives 0,0.
            Assert.Equal("0,1,3", RequestUtils.GetIdsString(ids));
            Assert.Equal(new List<int> { 3, 1 }, ids);
            Assert.Equal("0,0", RequestUtils.GetIdsString(new List<int>()));
            // Tags are sorted too, then joined with commas.
            Assert.Equal("audio,video", RequestUtils.GetTagsString(new List<string> { "video", "audio" }));
            Assert.Equal("a/b", RequestUtils.MergeUrls("a/", "/b"));
            // The first parameter starts the query with ? and later ones are added with &.
            Assert.Equal("/x?tags=a&ids=1", RequestUtils.AppendUrlParameter(RequestUtils.AppendUrlParameter("/x", "tags", "a"), "ids", "1"));
            // An empty value adds no parameter at all.
            Assert.Equal("/x", RequestUtils.AppendUrlParameter("/x", "tags", ""));
        }
    }
}
