using Xunit;
namespace NorviRix.Tests
{
    public class ProgramTests
    {
        public ProgramTests() { TestEnv.Init(); }

        [Fact]
        public void Smoke() { Assert.NotNull(AppConfig.GetConfig(false).GetOption("queryInterval")); }
    }
}
