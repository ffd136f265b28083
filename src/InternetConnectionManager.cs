/*
 * Reports connectivity from Unity's reachability flag. Local network counts as connected, carrier
 * data counts while allowCarrierDataNetwork is true, and NotReachable gives false.
 */
using UnityEngine;

public class InternetConnectionManager
{
    private const bool allowCarrierDataNetwork = true;

    public bool IsInternetConnection()
    {
        bool result = false;

        switch (Application.internetReachability)
        {
            case NetworkReachability.ReachableViaCarrierDataNetwork:
                result = allowCarrierDataNetwork;
                break;

            case NetworkReachability.ReachableViaLocalAreaNetwork:
                result = true;
                break;
        }

        return result;
    }
}
