/*
 * Writes each pair as an element on its own line, with no surrounding root element.
 */
using System.Text;

namespace VimNetWork.Output
{
    public class XmlOutputGenerator : IStructuredOutputGenerator
    {
        private StringBuilder _result = new StringBuilder();

        public void AddPair(string key, string value)
        {
            // The key "-" writes the value as bare text with no tags and no line break.
            if(!key.Equals("-"))
            {
                _result.Append("<" + key + ">");
            }
            // The ampersand is replaced first so the entities made for < and > are not escaped
            // again; a null value leaves the element empty.
            _result.Append(value?.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;"));    
            if (!key.Equals("-"))
            {
                _result.AppendLine("</" + key + ">");
            }
        }

        /// <summary>
        /// The int overload always writes tags, even for the key "-".
        /// </summary>
        public void AddPair(string key, int value)
        {
            _result.Append("<" + key + ">");
            _result.Append(value);
            _result.AppendLine("</" + key + ">");
        }

        public string GetString()
        {
            return _result.ToString();
        }
    }
}
