/*
 * Declares a serializable list of two curve kinds: NelsonSiegel and Svensson.
 */
using System;

namespace HullWhiteModel.Configuration
{
    [Serializable]
    public enum ConfigurationType
    {
        NelsonSiegel,
        Svensson
    }
}
