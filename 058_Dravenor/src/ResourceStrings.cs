using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Resources;
using System.Collections.Concurrent;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
[DebuggerNonUserCode]
internal sealed class ResourceStrings
{
  private static ResourceManager resourceManager;
  private static System.Globalization.CultureInfo resourceCulture;

  internal ResourceStrings()
  {
  }

  internal static ResourceManager GetResourceManager()
  {
    if (resourceManager == null)
    {
      ResourceManager manager = new ResourceManager(ResourceStringDecoder.DecodeString(-325521084), typeof (ResourceStrings).Assembly);
      resourceManager = manager;
    }
    return resourceManager;
  }

  internal static System.Globalization.CultureInfo GetResourceCulture()
  {
    return resourceCulture;
  }

  internal static void SetResourceCulture(System.Globalization.CultureInfo culture)
  {
    resourceCulture = culture;
  }
}
