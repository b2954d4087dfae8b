/*
 * Marker attributes for fields and properties; QUANEROKeyAttribute also stores a Type, which the
 * localizers set to the asset type their key looks up.
 */
using System;
using UnityEngine;

namespace Localization
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class QUANEROFilterAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class QUANEROKeyAttribute : Attribute {
        public QUANEROKeyAttribute(Type type) { this.type = type; }
        public Type type { get; set; }
    }
}
