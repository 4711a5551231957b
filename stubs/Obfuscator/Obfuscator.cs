// Stand-in for Beebyte Obfuscator's attributes: SkipRename and Skip mark what keeps its name (no effect here).
using System;

namespace Beebyte.Obfuscator
{
    [AttributeUsage(AttributeTargets.All)]
    public class SkipRenameAttribute : Attribute {}

    [AttributeUsage(AttributeTargets.All)]
    public class SkipAttribute : Attribute {}
}
