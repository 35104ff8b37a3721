/*
 * Returns an attribute's value, or the fallback when the attribute is null.
 */
using System.Xml.Linq;

public static class XmlHelper
{
	public static string GetValue(XAttribute attribute, string fallback) => attribute?.Value ?? fallback;
}
