using Telmetra.StarDynasties.Engine.Reflection;

namespace Telmetra.StarDynasties.Engine.Configuration
{
    /// <summary>
    /// This is for static initialization of types that implement IAutomaticallyInitializedType.  This is because statically 
    /// initialized types are not always initialized prior to use.
    /// </summary>
    internal static class AutomaticTypeInitialization
    {
        /// <summary>
        /// Forces the static constructor of every loaded type that implements
        /// IAutomaticallyInitializedType. This includes interfaces and abstract types, and each
        /// static constructor runs at most once no matter how often this method is called.
        /// </summary>
        public static void EnsureInitialized()
        {
            for (int index = 0; index < ReflectionHelper.AllTypesInCurrentDomain.Count; index++)
            {
                if (typeof(IAutomaticallyInitializedType).IsAssignableFrom(ReflectionHelper.AllTypesInCurrentDomain[index]))
                {
                    // An exception thrown by a static constructor propagates out of this method
                    // wrapped in a TypeInitializationException.
                    System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(ReflectionHelper.AllTypesInCurrentDomain[index].TypeHandle);
                }
            }
        }
    }
}
