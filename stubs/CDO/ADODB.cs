// Stand-in for the ADODB field collection that the CDO stand-in's configuration is set through,
// written from its caller (001 EmailManagerExt). Values set on a field take effect at Update().
using System;
using System.Collections.Generic;

namespace ADODB
{
    public class Field
    {
        internal object committed;

        public object Value { get; set; }
    }

    public class Fields
    {
        private readonly Dictionary<string, Field> fields = new Dictionary<string, Field>(StringComparer.OrdinalIgnoreCase);

        public Field this[string name]
        {
            get
            {
                Field field;
                if (!fields.TryGetValue(name, out field))
                {
                    field = new Field();
                    fields[name] = field;
                }
                return field;
            }
        }

        /// <summary>
        /// Commits the values set on the fields.
        /// </summary>
        public void Update()
        {
            foreach (Field field in fields.Values)
            {
                field.committed = field.Value;
            }
        }

        internal object Committed(string name)
        {
            return this[name].committed;
        }
    }
}
