/*
 * Defines an empty marker attribute that may be placed on any target.
 */
using System;
using System.Linq;

namespace Footprints.Payload
{
    [AttributeUsage(AttributeTargets.All)]
    public class OptionalAttribute : System.Attribute
    {
        

    }
}
