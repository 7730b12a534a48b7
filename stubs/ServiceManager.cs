// Stands in for the maker's web service (namespace Ralbevel.WebServices): not rebuilt. It never
// finds an upgrade.
namespace Ralbevel.WebServices
{
    public class ServiceManager
    {
        static readonly ServiceManager oInstance = new ServiceManager();

        public static ServiceManager Instance
        {
            get { return oInstance; }
        }

        public void Init(int maxDemoDays, int maxTrialDays)
        {
        }

        // there is no server to ask, so there is no upgrade
        public void CheckForUpgrade()
        {
        }
    }
}
