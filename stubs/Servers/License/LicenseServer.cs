// Stand-in for the vendor's licence activation server. It can't be reached from here, so every
// activation request is refused as if there were no connection.
namespace PD.Core.Services
{
    internal static class LicenseServer
    {
        public static ActivationStatus Activate(string email, string key, string code)
        {
            return ActivationStatus.FailedNoConnection;
        }
    }
}
