// Stands in for the maker's web service (namespace Ralbevel.WebServices): not rebuilt. It keeps
// the demo and trial days it is given and never finds an upgrade.
namespace Ralbevel.WebServices
{
    public class ServiceManager
    {
        static readonly ServiceManager oInstance = new ServiceManager();

        public static ServiceManager Instance
        {
            get { return oInstance; }
        }

        int iDemoDays { get; set; }
        int iTrialDays { get; set; }

        public void Init(int maxDemoDays, int maxTrialDays)
        {
            iDemoDays = maxDemoDays;
            iTrialDays = maxTrialDays;
        }

        // there is no server to ask, so there is no upgrade
        public void CheckForUpgrade()
        {
        }
    }
}
