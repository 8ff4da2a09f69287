/*
 * Value-type bundle of a storage path, save interval and direct-link flag, copied on assignment.
 */
using System;

namespace Selsano.IMDB
{
    /// <summary>
    /// Configuration data
    /// </summary>
    public struct ConfigurationData
    {
        public string XMLStorePath;
	
        public TimeSpan SaveInterval;

        public bool UseDirectLinks; 
    }
}
