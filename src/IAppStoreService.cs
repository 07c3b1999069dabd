/*
 * Declares two parameterless operations returning nothing, which an implementing class supplies.
 */
namespace Race2
{
    public interface IAppStoreService
    {
        void OpenCurrentAppInStoreAndroid();
        void RequestAppRatingIOS();
    }
}
