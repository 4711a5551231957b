/*
 * Reads spreadsheet XML into named worksheets, each a list of rows of cell text, which
 * Localization.FillDictionary turns into strings. XlsParser gathers the root's Worksheet elements,
 * Worksheet reads the Row and Cell elements of its Table, and XmlUtils finds children and
 * attributes by exact name.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Framework.Localization
{
	public class XlsParser
	{
		public List<Worksheet> worksheets = new List<Worksheet>();

		public void Parse(XmlDocument doc)
		{
			var worksheetNodes = XmlUtils.GetChildNodes(doc.DocumentElement, "Worksheet");
            foreach (var node in worksheetNodes)
			{
				var worksheet = new Worksheet();
				worksheet.Parse(node);
				worksheets.Add(worksheet);
			}
		}
	}


	public class Worksheet
	{
		public string name;
		public List<List<string>> rows = new List<List<string>>();

		public void Parse(XmlNode node)
		{
			// The ss:Name attribute is required; without it, Value is read from null and throws.
			name = node.Attributes["ss:Name"].Value;

			XmlNode child;
			XmlNode table = null;
			int count = node.ChildNodes.Count;
			for (int i = 0; i < count; i++)
			{
				child = node.ChildNodes.Item(i);
				// With several Table children the last wins; with none, table stays null and
				// GetChildNodes throws.
				if (child.Name == "Table")
				{
					table = child;
				}
			}

			var rowNodes = XmlUtils.GetChildNodes(table, "Row");
			foreach (var rowNode in rowNodes)
			{
				var rowCells = new List<string>();
				rows.Add(rowCells);

				var cells = XmlUtils.GetChildNodes(rowNode, "Cell");

				int cellIndex = 0;
				foreach (var cell in cells)
				{
					var indexAttr = cell.Attributes["ss:Index"];
					if (indexAttr != null)
					{
						// ss:Index is 1-based: Index 3 puts the cell at position 2, and cells
						// without it follow the previous one.
						cellIndex = int.Parse(indexAttr.Value) - 1;
					}

					string cellValue = cell.InnerText;

					AddToList(rowCells, cellValue, cellIndex);

					cellIndex++;
				}
			}
		}

		private void AddToList(List<string> list, string value, int index)
		{
			// Fills skipped columns with empty strings: index 2 on an empty row adds two blanks,
			// then the value.
			while (list.Count < index)
			{
				list.Add(string.Empty);
			}
			
			list.Add(value);
		}
	}


	class XmlUtils
	{
		public static List<XmlNode> GetChildNodes(XmlNode parentNode, string childType)
		{
			var children = new List<XmlNode>();

			XmlNodeList childNodes = parentNode.ChildNodes;
			int count = childNodes.Count;

			for (int i = 0; i < count; i++)
			{
				XmlNode child = childNodes.Item(i);
				if (child.Name == childType)
				{
					children.Add(child);
				}
			}

			return children;
		}

		public static string GetAttribute(XmlNode node, string attributeName, string defaultValue = "")
		{
			var attr = node.Attributes[attributeName];
			if (attr != null)
			{
				return attr.Value;
			}
			return defaultValue;
		}

		public static bool GetAttribute(XmlNode node, string attributeName, ref string value)
		{
			var attr = node.Attributes[attributeName];
			if (attr != null)
			{
				value = attr.Value;
				return true;
			}
			return false;
		}
	}
}
