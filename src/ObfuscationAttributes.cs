/*
 * Declares two internal, sealed, COM-visible attribute classes that only store flags and text for
 * whatever reads them through reflection, and neither refers to the other. The first may appear
 * once per assembly and fixes its private flag when it is constructed. The second may be repeated
 * on assemblies, types, members, parameters and delegates, and starts with all three of its flags
 * set to true.
 */
using System;

[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited=false), System.Runtime.InteropServices.ComVisibleAttribute(true)]
internal sealed class ObfuscateAssemblyAttribute : Attribute
{
  private bool assemblyIsPrivate;
  private bool stripAfterObfuscation;

  public ObfuscateAssemblyAttribute(bool assemblyIsPrivate){
    this.assemblyIsPrivate = assemblyIsPrivate;
    // Defaults to true, and only the property setter can turn it off; the setter is used as a
    // named argument where the attribute is applied.
    this.stripAfterObfuscation = true;
  }

  public bool AssemblyIsPrivate { get { return assemblyIsPrivate; } }
  public bool StripAfterObfuscation { get { return stripAfterObfuscation; } set { stripAfterObfuscation = value; } }
}


[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct
          | AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Property
          | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface
          | AttributeTargets.Parameter | AttributeTargets.Delegate, AllowMultiple=true, Inherited=false), System.Runtime.InteropServices.ComVisibleAttribute(true)]
internal sealed class ObfuscationAttribute : Attribute
{
  private bool applyToMembers;
  private bool exclude;
  private string feature;
  private bool stripAfterObfuscation;

  public ObfuscationAttribute()
  {
    this.applyToMembers = true;
    this.exclude = true;
    this.feature = StringDecoder.Decode("", 63516);
    this.stripAfterObfuscation = true;
  }
  public bool ApplyToMembers { get { return applyToMembers; } set { applyToMembers = value; } }
  public bool Exclude { get { return exclude; } set { exclude = value; } }
  public string Feature { get { return feature; } set { feature = value; } }
  public bool StripAfterObfuscation { get { return stripAfterObfuscation; } set { stripAfterObfuscation = value; } }
}
