using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Licence state and limits the PBX licence filter works with. No licence data ships with
    /// this build, so the PBX runs as a trial, with no concurrent call limit set.
    /// </summary>
    public class LicenseManagement
    {
        private static readonly LicenseManagement _instance = new LicenseManagement();

        public static LicenseManagement Instance
        {
            get { return _instance; }
        }

        public LicenseState LicenseState { get; private set; }

        public LicenseLegitimacy Legitimacy { get; private set; }

        private LicenseManagement()
        {
            LicenseState = LicenseState.Trial;
            Legitimacy = new LicenseLegitimacy(-1);
        }
    }
}
