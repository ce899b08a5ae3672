using Garretor.Dispenser.Entities.DispConfigs;

namespace Garretor.Dispenser.Managers
{
    /// <summary>
    /// Program-wide state: the settings read at start.
    /// </summary>
    public class GlobalManager
    {
        public static GlobalManager Instance { get; } = new GlobalManager();

        public DispConfigEntity DispConfig { get; set; } = new DispConfigEntity();
    }
}
