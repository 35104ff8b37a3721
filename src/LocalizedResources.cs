using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
[DebuggerNonUserCode]
internal class LocalizedResources
{
    private static ResourceManager resourceManager;

    private static CultureInfo resourceCulture;

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static ResourceManager ResourceManager
    {
        get
        {
            if (object.ReferenceEquals(resourceManager, null))
            {
                resourceManager = new ResourceManager(StringTable.Get(1609), typeof(LocalizedResources).Assembly);
            }
            return resourceManager;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static CultureInfo Culture
    {
        get
        {
            return resourceCulture;
        }
        set
        {
            resourceCulture = value;
        }
    }

    internal static byte[] BinaryData => (byte[])ResourceManager.GetObject(StringTable.Get(1610), resourceCulture);

    internal LocalizedResources()
    {
    }
}
