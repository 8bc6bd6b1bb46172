/*
 * Exits with 0 when a "PAYASYOUGO" argument is passed and any connection profile with internet
 * access reports a fixed or variable cost; otherwise exits with -1.
 */
using Windows.Networking.Connectivity;

namespace ConnectionPro
{
    class Program
    {
        static int Main(string[] args)
        {
            // Stays -1 with no arguments, unrecognized ones, or no matching profile.
            var result = -1;
            foreach (string arg in args)
            {
                switch (arg)
                {
                    case "PAYASYOUGO":
                        {
                            var profiles = NetworkInformation.GetConnectionProfiles();

                            foreach (var profile in profiles)
                            {
                                if (profile.GetNetworkConnectivityLevel() == NetworkConnectivityLevel.InternetAccess)
                                {
                                    var cost = profile.GetConnectionCost().NetworkCostType;
                                    // Other cost types leave the result as is; once set to 0, no
                                    // later profile resets it.
                                    if (cost == NetworkCostType.Fixed || cost == NetworkCostType.Variable)
                                    {
                                        result = 0;
                                    }
                                }
                            }
                            break;
                        }
                }
            }
            return result;
        }
    }
}
