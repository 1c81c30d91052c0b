/*
 * Base of the primitive read and write parameters.
 */
using System;

namespace Impinj.OctaneSdk
{
    /// <summary>
    /// Base of the primitive read and write parameters; each kind copies itself through Clone.
    /// </summary>
    public abstract class PrimitiveParams : ICloneable
    {
        public abstract object Clone();
    }
}
