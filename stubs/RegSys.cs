// Stands in for the maker's licence system (namespace Ralbevel.Registration): not rebuilt. It
// always answers a free demo with the demo days it was made with, and takes no key.
namespace Ralbevel.Registration
{
    public class RegSys
    {
        int iDemoDays;

        public RegSys(int maxDemoDays, int maxTrialDays)
        {
            iDemoDays = maxDemoDays;
        }

        public enum RegStates
        {
            REGISTERED,
            REGISTEREDDEMO,
            FREEDEMO,
            FREEDEMO_EXPIRED,
            REGISTEREDDEMO_EXPIRED
        }

        public enum KeyType
        {
            FULLKEY,
            DEMOKEY,
            INVALID
        }

        public RegStates RegState
        {
            get { return RegStates.FREEDEMO; }
        }

        public int OverallDemoDays
        {
            get { return iDemoDays; }
        }

        public int RemainingDemoDays
        {
            get { return iDemoDays; }
        }

        public int RemainingUpdateDays
        {
            get { return -1; }
        }

        public double FeatureFlags
        {
            get { return 0; }
        }

        public string UpdateUrl
        {
            get { return null; }
        }

        // no key is taken
        public KeyType registerSerial(string sKey)
        {
            return KeyType.INVALID;
        }
    }
}
