/*
 * Declares one parameterless method returning a string, which an implementing class supplies.
 */
namespace Race2
{
    public interface IPathService
    {
        string getAndroidPublicExternalFolder();
    }
}
