using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

[DebuggerNonUserCode]
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
internal sealed class Resources2
{
	private static ResourceManager resourceManager;

	private static CultureInfo resourceCulture;

	internal static ResourceManager GetResourceManager()
	{
		if (object.ReferenceEquals(resourceManager, null))
		{
			ResourceManager manager = new ResourceManager(ResourceStrings.LookupString(-1879486592), typeof(Resources2).Assembly);
			resourceManager = manager;
		}
		return resourceManager;
	}

	internal static CultureInfo GetCulture()
	{
		return resourceCulture;
	}

	internal static void SetCulture(CultureInfo value)
	{
		resourceCulture = value;
	}

	internal static Bitmap GetBitmap01()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879486603), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap02()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879486638), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap03()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879486659), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap04()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879486678), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap05()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879486705), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap06()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879486750), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap07()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879486757), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap08()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879486785), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap09()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879486830), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap10()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879486863), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap11()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879486921), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap12()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879486964), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap13()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879486016), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap14()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879486075), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap15()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879486168), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap16()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879486236), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap17()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879486285), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap18()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879486335), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap19()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879486365), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap20()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879486396), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap21()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879486430), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap22()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879486449), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap23()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485461), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap24()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485516), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap25()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485540), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap26()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485597), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap27()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485606), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap28()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485648), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap29()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485651), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap30()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879446718), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap31()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485680), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap32()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485687), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap33()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485704), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap34()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485717), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap35()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485729), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap36()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485758), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap37()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485773), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap38()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485790), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap39()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485803), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap40()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485809), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap41()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485830), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap42()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485844), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap43()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485859), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap44()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485888), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap45()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485899), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap46()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485915), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap47()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485935), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap48()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485952), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap49()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879484939), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap50()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879484947), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap51()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879484988), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap52()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879484999), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap53()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485015), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap54()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485027), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap55()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485053), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap56()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485047), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap57()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485061), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap58()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485074), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap59()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485096), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap60()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485129), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap61()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485147), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap62()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485165), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap63()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485184), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap64()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485188), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap65()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485208), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap66()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485222), resourceCulture);
		return (Bitmap)obj;
	}

	internal static Bitmap GetBitmap67()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485251), resourceCulture);
		return (Bitmap)obj;
	}

	internal static string GetString2()
	{
		return GetResourceManager().GetString(ResourceStrings.LookupString(-1879485281), resourceCulture);
	}

	internal static Bitmap GetBitmap68()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.LookupString(-1879485318), resourceCulture);
		return (Bitmap)obj;
	}
}
