using System;


/// <summary>
///   A strongly-typed resource class, for looking up localized strings, etc.
/// </summary>
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
internal sealed class Resources2
{

	private static global::System.Resources.ResourceManager resourceMan;

	private static global::System.Globalization.CultureInfo resourceCulture;

	/// <summary>
	///   Returns the cached ResourceManager instance used by this class.
	/// </summary>
	internal static global::System.Resources.ResourceManager GetResourceManager()
	{
		if ((object.ReferenceEquals(resourceMan, null)))
		{
			global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(ResourceStrings.GetString(-1381755575), typeof(Resources2).Assembly);
			resourceMan = temp;
		}
		return resourceMan;
	}

	/// <summary>
	///   Returns the culture used for resource lookups by this class.
	/// </summary>
	internal static global::System.Globalization.CultureInfo GetResourceCulture()
	{
		return resourceCulture;
	}

	/// <summary>
	///   Overrides the current thread's CurrentUICulture property for all
	///   resource lookups using this strongly typed resource class.
	/// </summary>
	internal static void SetResourceCulture(global::System.Globalization.CultureInfo culture)
	{
		resourceCulture = culture;
	}

	/// <summary>
	///   Looks up a localized string.
	/// </summary>
	internal static string GetResourceString1()
	{
		return GetResourceManager().GetString(ResourceStrings.GetString(-1381755530), resourceCulture);
	}

	/// <summary>
	///   Looks up a localized resource of type System.Byte[].
	/// </summary>
	internal static byte[] GetResourceBytes01()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.GetString(-1381759846), resourceCulture);
		return ((byte[])(obj));
	}

	/// <summary>
	///   Looks up a localized resource of type System.Byte[].
	/// </summary>
	internal static byte[] GetResourceBytes02()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.GetString(-1381755546), resourceCulture);
		return ((byte[])(obj));
	}

	/// <summary>
	///   Looks up a localized resource of type System.Byte[].
	/// </summary>
	internal static byte[] GetResourceBytes03()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.GetString(-1381755754), resourceCulture);
		return ((byte[])(obj));
	}

	/// <summary>
	///   Looks up a localized resource of type System.Byte[].
	/// </summary>
	internal static byte[] GetResourceBytes04()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.GetString(-1381755772), resourceCulture);
		return ((byte[])(obj));
	}

	/// <summary>
	///   Looks up a localized string.
	/// </summary>
	internal static string GetResourceString2()
	{
		return GetResourceManager().GetString(ResourceStrings.GetString(-1381755722), resourceCulture);
	}

	/// <summary>
	///   Looks up a localized string.
	/// </summary>
	internal static string GetResourceString3()
	{
		return GetResourceManager().GetString(ResourceStrings.GetString(-1381755734), resourceCulture);
	}

	/// <summary>
	///   Looks up a localized string.
	/// </summary>
	internal static string GetResourceString4()
	{
		return GetResourceManager().GetString(ResourceStrings.GetString(-1381755712), resourceCulture);
	}

	/// <summary>
	///   Looks up a localized resource of type System.Byte[].
	/// </summary>
	internal static byte[] GetResourceBytes05()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.GetString(-1381755653), resourceCulture);
		return ((byte[])(obj));
	}

	/// <summary>
	///   Looks up a localized resource of type System.Byte[].
	/// </summary>
	internal static byte[] GetResourceBytes06()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.GetString(-1381755672), resourceCulture);
		return ((byte[])(obj));
	}

	/// <summary>
	///   Looks up a localized resource of type System.Byte[].
	/// </summary>
	internal static byte[] GetResourceBytes07()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.GetString(-1381755875), resourceCulture);
		return ((byte[])(obj));
	}

	/// <summary>
	///   Looks up a localized resource of type System.Byte[].
	/// </summary>
	internal static byte[] GetResourceBytes08()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.GetString(-1381755854), resourceCulture);
		return ((byte[])(obj));
	}

	/// <summary>
	///   Looks up a localized resource of type System.Byte[].
	/// </summary>
	internal static byte[] GetResourceBytes09()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.GetString(-1381755865), resourceCulture);
		return ((byte[])(obj));
	}

	/// <summary>
	///   Looks up a localized resource of type System.Byte[].
	/// </summary>
	internal static byte[] GetResourceBytes10()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.GetString(-1381755860), resourceCulture);
		return ((byte[])(obj));
	}

	/// <summary>
	///   Looks up a localized resource of type System.Byte[].
	/// </summary>
	internal static byte[] GetResourceBytes11()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.GetString(-1381755809), resourceCulture);
		return ((byte[])(obj));
	}

	/// <summary>
	///   Looks up a localized resource of type System.Byte[].
	/// </summary>
	internal static byte[] GetResourceBytes12()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.GetString(-1381755827), resourceCulture);
		return ((byte[])(obj));
	}

	/// <summary>
	///   Looks up a localized resource of type System.Byte[].
	/// </summary>
	internal static byte[] GetResourceBytes13()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.GetString(-1381758567), resourceCulture);
		return ((byte[])(obj));
	}

	/// <summary>
	///   Looks up a localized resource of type System.Byte[].
	/// </summary>
	internal static byte[] GetResourceBytes14()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.GetString(-1381758584), resourceCulture);
		return ((byte[])(obj));
	}

	/// <summary>
	///   Looks up a localized resource of type System.Byte[].
	/// </summary>
	internal static byte[] GetResourceBytes15()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.GetString(-1381755808), resourceCulture);
		return ((byte[])(obj));
	}

	/// <summary>
	///   Looks up a localized resource of type System.Byte[].
	/// </summary>
	internal static byte[] GetResourceBytes16()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.GetString(-1381753963), resourceCulture);
		return ((byte[])(obj));
	}

	/// <summary>
	///   Looks up a localized resource of type System.Byte[].
	/// </summary>
	internal static byte[] GetResourceBytes17()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.GetString(-1381753976), resourceCulture);
		return ((byte[])(obj));
	}

	/// <summary>
	///   Looks up a localized resource of type System.Byte[].
	/// </summary>
	internal static byte[] GetResourceBytes18()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.GetString(-1381753932), resourceCulture);
		return ((byte[])(obj));
	}

	/// <summary>
	///   Looks up a localized resource of type System.Byte[].
	/// </summary>
	internal static byte[] GetResourceBytes19()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.GetString(-1381753946), resourceCulture);
		return ((byte[])(obj));
	}

	/// <summary>
	///   Looks up a localized resource of type System.Byte[].
	/// </summary>
	internal static byte[] GetResourceBytes20()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.GetString(-1381753897), resourceCulture);
		return ((byte[])(obj));
	}

	/// <summary>
	///   Looks up a localized resource of type System.Byte[].
	/// </summary>
	internal static byte[] GetResourceBytes21()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.GetString(-1381753914), resourceCulture);
		return ((byte[])(obj));
	}

	/// <summary>
	///   Looks up a localized resource of type System.Byte[].
	/// </summary>
	internal static byte[] GetResourceBytes22()
	{
		object obj = GetResourceManager().GetObject(ResourceStrings.GetString(-1381753870), resourceCulture);
		return ((byte[])(obj));
	}

	/// <summary>
	///   Looks up a localized string.
	/// </summary>
	internal static string GetResourceString5()
	{
		return GetResourceManager().GetString(ResourceStrings.GetString(-1381753860), resourceCulture);
	}
}
