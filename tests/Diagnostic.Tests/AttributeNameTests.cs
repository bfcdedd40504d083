using Diagnostic.Common.Util;
using Xunit;

namespace Diagnostic.Tests
{
    public class AttributeNameTests
    {
        [Fact]
        public void AttributeNamesCompareWithoutCase()
        {
            var comparer = new CustomStringComparer();
            Assert.True(comparer.Equals("FlowRate", "flowrate"));
            Assert.False(comparer.Equals("FlowRate", "FlowRate2"));
        }
    }
}
