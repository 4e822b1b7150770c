using System.Text;
using System.Xml;

namespace PeldaRia.Utils
{
    /// <summary>
    /// Checks and cleans text that goes into XML documents.
    /// </summary>
    public static class XmlUtils
    {
        /// <summary>
        /// True when every character of the text is allowed in XML (null and empty are valid).
        /// </summary>
        public static bool IsValidXmlString(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return true;
            }

            try
            {
                XmlConvert.VerifyXmlChars(text);
                return true;
            }
            catch (XmlException)
            {
                return false;
            }
        }

        /// <summary>
        /// The text without the characters not allowed in XML; null stays null.
        /// </summary>
        public static string RemoveInvalidXmlCharacters(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            var result = new StringBuilder(text.Length);
            for (var i = 0; i < text.Length; i++)
            {
                if (i + 1 < text.Length && XmlConvert.IsXmlSurrogatePair(text[i + 1], text[i]))
                {
                    result.Append(text[i]).Append(text[i + 1]);
                    i++;
                }
                else if (XmlConvert.IsXmlChar(text[i]))
                {
                    result.Append(text[i]);
                }
            }

            return result.ToString();
        }
    }
}
