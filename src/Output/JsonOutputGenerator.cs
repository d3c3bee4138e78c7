/*
 * Builds a JSON object by hand, one pair per line, with string values escaped by Newtonsoft's
 * JsonConvert.ToString.
 */
using System.Text;
using Newtonsoft.Json;

namespace VimNetWork.Output
{
    public class JsonOutputGenerator : IStructuredOutputGenerator
    {
        private StringBuilder _result = new StringBuilder("{\n");
        private bool _hasData = false;
        private bool _isCompleted = false;

        public void AddPair(string key, string value)
        {
            // A comma and newline go before every pair except the first, so no trailing comma is
            // left.
            if (_hasData)
            {
                _result.AppendLine(",");
            }
            _hasData = true;
            _result.Append("\"" + key + "\": " + JsonConvert.ToString(value));
        }

        public void AddPair(string key, int value)
        {
            if (_hasData)
            {
                _result.AppendLine(",");
            }
            _hasData = true;
            // Integers are written bare, without quotes.
            _result.Append("\"" + key + "\": " + value);
        }

        public string GetString()
        {
            // The closing brace is appended once, so repeated calls return the same text; with no
            // pairs the result is the two braces with an empty line between them.
            if (!_isCompleted)
            {
                _result.Append("\n}");
                _isCompleted = true;
            }

            return _result.ToString();
        }
    }
}
