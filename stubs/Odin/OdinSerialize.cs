// Stand-in for Sirenix Odin Serializer's OdinSerialize attribute (no effect here).
using System;

namespace Sirenix.Serialization
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class OdinSerializeAttribute : Attribute {}
}
