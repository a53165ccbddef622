using System.Text.RegularExpressions;
using System.Xml;
using MelveRel.Engine.Scxml2.Model;

namespace MelveRel.Engine.Scxml2.IO
{
    /// <summary>
    /// Reads the content of data, assign and invoke elements: inline text, XML and external
    /// resources.
    /// </summary>
    public class ContentParser
    {
        public static readonly ContentParser DEFAULT_PARSER = new ContentParser();

        private static readonly Regex LanguagePattern = new Regex(@"^\{language:\w*\}\{.+\}$", RegexOptions.Singleline);

        /// <summary>The content without leading and trailing white space; null stays null.</summary>
        public static string TrimContent(string content)
        {
            return content?.Trim();
        }

        /// <summary>The content with every run of white space replaced by one space, and trimmed.</summary>
        public static string SpaceNormalizeContent(string content)
        {
            if (content == null)
                return null;
            return Regex.Replace(content, @"\s+", " ").Trim();
        }

        /// <summary>Whether the content is a script with a language tag, "{language:x}{body}".</summary>
        public static bool HasLanguage(string content)
        {
            return content != null && LanguagePattern.IsMatch(content);
        }

        /// <summary>Whether the (trimmed) content looks like a JSON object or array.</summary>
        public static bool HasJsonSignature(string content)
        {
            if (string.IsNullOrEmpty(content))
                return false;
            char first = content[0], last = content[content.Length - 1];
            return (first == '{' && last == '}') || (first == '[' && last == ']');
        }

        /// <summary>The XML text of a node.</summary>
        public string ToXml(XmlNode node)
        {
            return node?.OuterXml;
        }

        /// <summary>
        /// Loads a resource (a file path or URI): an XML document becomes its root node, anything
        /// else its text. Throws IOException when the resource cannot be read.
        /// </summary>
        public IParsedValue ParseResource(string resourceUrl)
        {
            if (string.IsNullOrEmpty(resourceUrl))
                throw new IOException("No resource given");
            string path = resourceUrl;
            if (Uri.TryCreate(resourceUrl, UriKind.Absolute, out var uri))
            {
                if (!uri.IsFile)
                    throw new IOException("Unsupported resource location: " + resourceUrl);
                path = uri.LocalPath;
            }
            string text;
            try
            {
                text = File.ReadAllText(path);
            }
            catch (Exception e) when (e is UnauthorizedAccessException || e is NotSupportedException || e is ArgumentException)
            {
                throw new IOException(e.Message, e);
            }
            var trimmed = TrimContent(text);
            if (!string.IsNullOrEmpty(trimmed) && trimmed.StartsWith("<"))
            {
                try
                {
                    var document = new XmlDocument();
                    document.LoadXml(trimmed);
                    return new NodeValue(document.DocumentElement);
                }
                catch (XmlException)
                {
                    // Not XML after all: kept as text.
                }
            }
            return new TextValue(trimmed, false);
        }
    }
}
