/*
 * Declares a single hook through which an extension receives an LtkProxy.
 */
using Impinj.OctaneSdk.Internals;

namespace Impinj.OctaneSdk
{
    public interface IOctaneSDKExtension
    {
        void SetLTKProxy(LtkProxy proxy);
    }
}
