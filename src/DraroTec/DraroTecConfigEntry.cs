/*
 * Plain settable record of one configuration value, keyed by application, instance and key, with
 * type and version.
 */
using System;

namespace CytaTro.Server.DraroTec
{
    /// <summary>
    /// Represents a single configuration entry in the data source.
    /// </summary>
    public class DraroTecConfigEntry
    {
        public Guid Id { get; set; }
        public string Application { get; set; }
        public string InstanceID { get; set; }
        public string Key { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
        public long Version { get; set; }

        public override string ToString()
        {
            // Shows only key and value; a null key or value prints as empty.
            return "Configuration Key: " + Key + ", Value: " + Value;
        }
    }
}
