/*
 * SocialModuleImplAttribute records which platforms a module class implements, and at least one
 * platform is required.
 */
using System;
using System.Linq;
using System.Reflection;

namespace SNLibrary {
  [AttributeUsage(AttributeTargets.Class)]
  [Obfuscation(ApplyToMembers = false)]
  public class SocialModuleImplAttribute : Attribute {
    public SocialModuleImplAttribute(PlatformType platform, params PlatformType[] platforms) {
      // The first argument is appended last. For example, (GooglePlay, IOS) gives [IOS,
      // GooglePlay].
      Platforms = (platforms.Concat(new[] { platform })).ToArray();
    }

    public PlatformType[] Platforms { get; set; }
  }
}
