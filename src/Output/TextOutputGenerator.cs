/*
 * Writes each pair as one line: the key padded with dots to 24 characters, a colon and space, then
 * the value.
 */
using System.Text;

namespace VimNetWork.Output
{
    public class TextOutputGenerator : IStructuredOutputGenerator
    {
        private StringBuilder _result = new StringBuilder();
        const int fieldWidth = 24;

        public void AddPair(string key, string value)
        {
            _result.AppendLine(PadField(key) + ": " + value);
        }

        public void AddPair(string key, int value)
        {
            _result.AppendLine(PadField(key) + ": " + value);
        }

        public string GetString()
        {
            return _result.ToString();
        }

        /// <summary>
        /// Keys of 24 characters or more are left as they are; BUTIK becomes BUTIK followed by 19
        /// dots.
        /// </summary>
        private string PadField(string fieldName)
        {
            while (fieldName.Length < fieldWidth)
            {
                fieldName += ".";
            }
            return fieldName;
        }
    }
}
