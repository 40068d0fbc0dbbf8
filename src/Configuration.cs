using System;

[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited=false), System.Runtime.InteropServices.ComVisibleAttribute(true)]
internal sealed class TogglePairAttribute : Attribute
{
  private bool enabled;
  private bool defaultValue;

  public TogglePairAttribute(bool enabled){
    this.enabled = enabled;
    this.defaultValue = true;
  }

  public bool Enabled { get { return enabled; } }
  public bool Default { get { return defaultValue; } set { defaultValue = value; } }
}


[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct
          | AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Property
          | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface
          | AttributeTargets.Parameter | AttributeTargets.Delegate, AllowMultiple=true, Inherited=false), System.Runtime.InteropServices.ComVisibleAttribute(true)]
internal sealed class ConfigRuleAttribute : Attribute
{
  private bool isActive;
  private bool isStrict;
  private string message;
  private bool isDeferred;

  public ConfigRuleAttribute()
  {
    this.isActive = true;
    this.isStrict = true;
    this.message = StringDecoder.Decode("", 63516);
    this.isDeferred = true;
  }
  public bool IsActive { get { return isActive; } set { isActive = value; } }
  public bool IsStrict { get { return isStrict; } set { isStrict = value; } }
  public string Message { get { return message; } set { message = value; } }
  public bool IsDeferred { get { return isDeferred; } set { isDeferred = value; } }
}
