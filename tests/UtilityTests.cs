using Utility;
using Xunit;

namespace Tests
{
    public class UtilityTests
    {
        [Fact]
        public void NewGuidHasTwentyChars()
        {
            Assert.Equal(20, Util.NewGuid("AB").Length);
        }
    }
}
