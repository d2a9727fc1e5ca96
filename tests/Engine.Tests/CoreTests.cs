using Telmetra.StarDynasties.Engine.Configuration;
using Xunit;

namespace Engine.Tests
{
    public class CoreTests
    {
        private static int AutoInitializedRuns;
        private static bool NotAutoInitializedRan;

        private class AutoInitialized : IAutomaticallyInitializedType
        {
            static AutoInitialized() { AutoInitializedRuns++; }
        }

        private class NotAutoInitialized
        {
            static NotAutoInitialized() { NotAutoInitializedRan = true; }
        }

        [Fact]
        public void EnsureInitializedRunsTheStaticConstructorOfEachMarkedTypeOnce()
        {
            AutomaticTypeInitialization.EnsureInitialized();
            AutomaticTypeInitialization.EnsureInitialized();

            Assert.Equal(1, AutoInitializedRuns);
            Assert.False(NotAutoInitializedRan);
        }
    }
}
