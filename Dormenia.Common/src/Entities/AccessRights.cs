using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dormenia.Common.Entities
{
    /// <summary>
    /// The access rights of one key or one profile. It is a List&lt;AccessRight&gt;, so it goes
    /// wherever such a list is expected.
    /// </summary>
    [CollectionDataContract]
    public class AccessRights : List<AccessRight>
    {
    }
}
