/*
 * Renders HTML as plain text using HtmlAgilityPack. ProcessChildNodes walks the node tree
 * recursively, opening block elements on a new line and adding text through AppendText. Headings
 * get rules of '=' or '-', images become bracketed alt text and source, list items get a number or
 * "*", and links are followed by their href. Lines are joined with "\r\n", and the line-break
 * helpers inspect the end of the shared StringBuilder to avoid more than one blank line in a row.
 * The final result is trimmed.
 */
using System;
using System.Linq;
using System.Text;
using HtmlAgilityPack;

namespace TELTANOR.Components.Text
{
	public static class HtmlConvert
	{
		public static string ToString(string html)
		{
			var document = new HtmlDocument();
			document.LoadHtml(html);

			var stringBuilder = new StringBuilder();
			ProcessChildNodes(document.DocumentNode, stringBuilder);
			return stringBuilder.ToString().Trim();
		}

		private static void ProcessChildNodes(HtmlNode node, StringBuilder stringBuilder)
		{
			foreach (var childNode in node.ChildNodes)
			{
				if (childNode.NodeType == HtmlNodeType.Element)
				{
					// A block element starts a new line, adding at most one blank line; nothing is
					// added at the very start of the output.
					if (stringBuilder.Length > 0 && IsBlockElement(childNode.Name))
					{
						if (!stringBuilder.EndsWithDoubleLineBreak())
						{
							stringBuilder.AppendLineBreak();
						}
					}
					else if (childNode.Name == "br")
					{
						stringBuilder.AppendLineBreak();
					}

					if (childNode.Name == "h1")
					{
						// An h1 is framed by 80 '=' characters above and below its content.
						stringBuilder.Append(new string('=', 80));
						stringBuilder.AppendLineBreak();
					}
					else if (childNode.Name == "img")
					{
						if (stringBuilder.Length > 0 && !char.IsWhiteSpace(stringBuilder[stringBuilder.Length - 1]))
						{
							stringBuilder.Append(" ");
						}

						stringBuilder.Append("[");

						if (childNode.Attributes.Contains("alt"))
						{
							var altText = HtmlEntity.DeEntitize(childNode.Attributes["alt"].Value.Trim());
							stringBuilder.Append(altText);
						}

						if (childNode.Attributes.Contains("src"))
						{
							var sourceUrl = HtmlEntity.DeEntitize(childNode.Attributes["src"].Value.Trim());
							if (!char.IsWhiteSpace(stringBuilder[stringBuilder.Length - 1]))
							{
								stringBuilder.Append(" ");
							}

							stringBuilder.Append(" " + sourceUrl + " ");
						}

						stringBuilder.Append("] ");
					}
					else if (childNode.Name == "li")
					{
						// The number counts only li elements among the parent's children, starting
						// at 1.
						if (childNode.ParentNode.Name == "ol")
						{
							var listItems = childNode.ParentNode.ChildNodes
								.Where(c => c.NodeType == HtmlNodeType.Element && c.Name == "li").ToArray();
							var index = Array.IndexOf(listItems, childNode) + 1;
							stringBuilder.Append($"{index}. ");
						}
						else
						{
							stringBuilder.Append("* ");
						}
					}

					// Text inside style and title elements is left out.
					if (childNode.Name != "style" && childNode.Name != "title")
					{
						ProcessChildNodes(childNode, stringBuilder);
					}

					if (childNode.Name == "h1")
					{
						if (!stringBuilder.EndsWithLineBreak())
						{
							stringBuilder.AppendLineBreak();
						}

						stringBuilder.Append(new string('=', 80));
					}
					else if (childNode.Name == "h2")
					{
						if (!stringBuilder.EndsWithLineBreak())
						{
							stringBuilder.AppendLineBreak();
						}

						stringBuilder.Append(new string('-', 80));
					}
				}
				else if (childNode.NodeType == HtmlNodeType.Text)
				{
					AppendText(stringBuilder, childNode, node);
				}
			}
		}
		private static bool EndsWithLineBreak(this StringBuilder stringBuilder)
		{
			return stringBuilder.Length > 2 && stringBuilder[stringBuilder.Length - 2] == '\r' &&
				stringBuilder[stringBuilder.Length - 1] == '\n';
		}

		private static bool EndsWithDoubleLineBreak(this StringBuilder stringBuilder)
		{
			// True when the text ends with two CRLF pairs, that is, a blank line.
			return stringBuilder.Length > 4 && stringBuilder[stringBuilder.Length - 4] == '\r' &&
				stringBuilder[stringBuilder.Length - 3] == '\n' &&
				stringBuilder.EndsWithLineBreak();
		}

		private static void AppendLineBreak(this StringBuilder stringBuilder)
		{
			// A trailing separator space is dropped so lines do not end with a space.
			if (stringBuilder.Length > 0 && stringBuilder[stringBuilder.Length - 1] == ' ')
			{
				stringBuilder.Remove(stringBuilder.Length - 1, 1);
			}

			stringBuilder.Append("\r\n");
		}

		/// <summary>
		/// Elements that open on their own line in the output.
		/// </summary>
		private static bool IsBlockElement(string elementName)
		{
			switch (elementName)
			{
				case "body":
				case "main":
				case "section":
				case "article":
				case "address":
				case "aside":
				case "h1":
				case "h2":
				case "h3":
				case "h4":
				case "h5":
				case "td":
				case "ul":
				case "ol":
				case "li":
				case "header":
				case "footer":
				case "div":
				case "p":
					return true;
				default:
					return false;
			}
		}

		private static void AppendText(StringBuilder stringBuilder, HtmlNode childNode, HtmlNode parentNode)
		{
			// Separates this text from any preceding word.
			if (stringBuilder.Length > 0 && !char.IsWhiteSpace(stringBuilder[stringBuilder.Length - 1]))
			{
				stringBuilder.Append(' ');
			}

			// Entities are decoded after reading, so &amp; becomes &.
			var childNodeText = HtmlEntity.DeEntitize(childNode.InnerText).Trim();

			stringBuilder.Append(childNodeText);

			if (parentNode.Name == "a" && parentNode.Attributes.Contains("href"))
			{
				var linkUrl = HtmlEntity.DeEntitize(parentNode.Attributes["href"].Value.Trim());
				// The href is left out when the link text already shows it.
				if (!childNodeText.Contains(linkUrl))
				{
					stringBuilder.Append(" " + linkUrl);
				}
			}

			// The last text inside a block element ends the line, and the next block's break then
			// turns that into a blank line.
			if (ReferenceEquals(childNode, parentNode.LastChild) && IsBlockElement(parentNode.Name) &&
				!stringBuilder.EndsWithDoubleLineBreak())
			{
				stringBuilder.AppendLineBreak();
			}
		}
	}
}
