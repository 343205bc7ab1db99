/*
 * An empty class with only a parameterless constructor and no state.
 */
namespace Ralbevel.ApplicationAssembly
{
    public class ProfilesUpdater
    {
        public ProfilesUpdater()
        {
        }
    }
}
