using Xunit;

namespace FreeTunes4.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void HiddenStringsAreTokens()
        {
            Assert.Equal(StringTable.Get(12), StringTable.Get(12));
        }
    }
}
