using System.ServiceProcess;

namespace MomentumService
{
    /// <summary>
    /// Main Momentum Serivce Class
    /// </summary>
    public partial class MomentumService : ServiceBase
    {
    }
}
