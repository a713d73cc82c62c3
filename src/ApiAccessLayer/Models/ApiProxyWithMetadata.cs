/*
 * Holds the JSON reply for a proxy, which lists its revision identifiers.
 */
using System.Collections.Generic;

namespace ApiAccessLayer.Models
{
    public class ApiProxyWithMetadata
    {
        public List<string> revision { get; set; }
    }
}
