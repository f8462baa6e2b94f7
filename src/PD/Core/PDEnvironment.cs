using PD.Core.PDSettings;

namespace PD.Core
{
    public static class PDEnvironment
    {
        /// <summary>
        /// Removes this run's temporary files when the program exits; never throws.
        /// </summary>
        public static void TryCleanup()
        {
            AppSettings.General.TryClearAllTemps();
        }
    }
}
