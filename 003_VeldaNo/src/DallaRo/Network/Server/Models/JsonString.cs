/*
 * Wraps one string in a virtual property that subclasses can override.
 */
using System;

namespace DallaRo.Network.Server.Models
{
    public class JsonString
    {
        public virtual string String { get; set; }
    }
}
