using Diagnostic.Common.Data;
using Xunit;

namespace Diagnostic.Tests
{
    public class TagSetTests
    {
        private static bool Process(ref string source, out string[] tags, out int errors)
        {
            tags = null;
            bool valid = clsTagSets.ProcessTagSet("flowrate,176.1.100", ref source, ref tags, "Test", out var messages);
            errors = messages.Count;
            return valid;
        }

        [Fact]
        public void TagsAreSplitOnSemicolonsAndCommas()
        {
            string source = "dbtest1; csvfileheader,dbtest1;;";
            Assert.True(Process(ref source, out string[] tags, out int errors));
            Assert.Equal(new[] { "dbtest1", "csvfileheader" }, tags);
            Assert.Equal(0, errors);
        }

        [Fact]
        public void BlankCellsHaveNoTagsAndAreCleaned()
        {
            string source = "   ";
            Assert.True(Process(ref source, out string[] tags, out _));
            Assert.Empty(tags);
            Assert.Equal("", source);
        }

        [Fact]
        public void InvalidTagsAreReportedAndLeftOut()
        {
            string source = "live data;multipoint_write_1";
            Assert.False(Process(ref source, out string[] tags, out int errors));
            Assert.Equal(new[] { "multipoint_write_1" }, tags);
            Assert.Equal(1, errors);
        }
    }
}
