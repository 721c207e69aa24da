/*
 * Thin LINQ to XML lookups: the first descendant by name, the direct children by name, and an
 * attribute's value, or null when it is absent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace AT
{
	public static class ATHelperXML
	{
		public static XElement XElementByName(XContainer container, string name)
		{
			// Searches every depth in document order; null if none.
			return container.Descendants(name).FirstOrDefault();
		}

		public static IEnumerable<XElement> XElementsByName(XElement element, string name)
		{
			return element.Elements(name);
		}

		public static string XElementAttributeValueByName(XElement element, string name)
		{
			var attribute = element.Attribute(name);
			return attribute == null ? null : attribute.Value;
		}
	}
}
