using Xunit;

namespace Tests
{
    // Placeholder until the parts' own tests land; removed then.
    public class BuildSmokeTests
    {
        [Fact]
        public void TestAssemblyRuns()
        {
            Assert.Equal("Tests", typeof(BuildSmokeTests).Assembly.GetName().Name);
        }
    }
}
