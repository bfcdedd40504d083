using System.Collections.Generic;
using Diagnostic.Common.Data;
using Xunit;

namespace Diagnostic.Tests
{
    /// <summary>
    /// Pick lists as the attribute database's second sheet holds them: name, then value:abbreviation-description.
    /// </summary>
    public class PickListTests
    {
        [Fact]
        public void PickListParsesValuesAbbreviationsAndDescriptions()
        {
            var units = new PickList("units,0:GPM-Gallons per minute,1:LPM");

            Assert.True(units.Valid);
            Assert.Equal("units", units.Name);
            Assert.True(units.DescriptionAndAbbreviationFromValue("0", out string description, out string abbreviation));
            Assert.Equal(("Gallons per minute", "GPM"), (description, abbreviation));
            Assert.True(units.DescriptionAndAbbreviationFromValue("1", out description, out abbreviation));
            Assert.Equal(("LPM", "LPM"), (description, abbreviation));
            Assert.False(units.DescriptionAndAbbreviationFromValue("2", out _, out _));
        }

        [Fact]
        public void PickListWithoutNameOrValuesIsInvalid()
        {
            Assert.False(new PickList(",0:A").Valid);
            Assert.False(new PickList("units").Valid);
        }

        [Fact]
        public void AttributeCellNamesALoadedPickList()
        {
            var lists = new Dictionary<string, PickList> { { "units", new PickList("units,0:GPM") } };

            string cell = " Units ";
            PickList found = null;
            Assert.True(clsPickLists.ProcessPickList(lists, "flow", ref cell, ref found, "test", out List<string> errors));
            Assert.Same(lists["units"], found);

            cell = "  ";
            Assert.True(clsPickLists.ProcessPickList(lists, "flow", ref cell, ref found, "test", out errors));
            Assert.Null(found);
            Assert.Equal("", cell);

            cell = "missing";
            Assert.False(clsPickLists.ProcessPickList(lists, "flow", ref cell, ref found, "test", out errors));
            Assert.Single(errors);
        }
    }
}
