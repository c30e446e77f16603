using System.ServiceModel;
using System.ServiceProcess;
using MomentumGuardianLib;

namespace MomentumGuardian
{
    /// <summary>
    /// The MomentumGuardian Windows service: hosts GuardianWCFService (with its behaviours) at the
    /// endpoint that MomentumGuardian.exe.config names.
    /// </summary>
    public class MomentumGuardianService : ServiceBase
    {
        private ServiceHost host;

        public MomentumGuardianService()
        {
            ServiceName = "MomentumGuardian";
        }

        public static void Main()
        {
            Run(new MomentumGuardianService());
        }

        protected override void OnStart(string[] args)
        {
            host = new ServiceHost(typeof(GuardianWCFService));
            host.Open();
        }

        protected override void OnStop()
        {
            host?.Close();
            host = null;
        }
    }
}
