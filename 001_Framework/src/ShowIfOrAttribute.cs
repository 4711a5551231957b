/*
 * ShowIfOrAttribute names a member and a set of values for Odin inspector visibility, with an
 * optional animate flag.
 */
using System;
using System.Linq;
using System.Reflection;
using Sirenix.OdinInspector;

[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
[Obfuscation(ApplyToMembers = false)]
[DontApplyToListElements]
public sealed class ShowIfOrAttribute : Attribute {
  public string MemberName;
  public object[] Values;
  public bool Animate;

  public ShowIfOrAttribute(string memberName, params object[] values) {
    MemberName = memberName;
    Values = values;
  }

  /// <summary>
  /// A bool right after the member name picks this overload and sets Animate, so that bool never
  /// goes into Values.
  /// </summary>
  public ShowIfOrAttribute(string memberName, bool animate, params object[] values) {
    MemberName = memberName;
    Animate = animate;
    Values = values;
  }
}
