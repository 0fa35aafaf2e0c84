/*
 * Defines a configuration section whose one "name" attribute is read and written through Name.
 */
using System.Configuration;

namespace Dormenia.Common
{
    public sealed class LoggerWorkMode : ConfigurationSection
    {
        [ConfigurationProperty("name")]
        public string Name
        {
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }
    }
}
