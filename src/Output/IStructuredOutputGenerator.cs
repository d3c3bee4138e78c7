/*
 * Builds ordered key/value reports; implementations render JSON, XML or padded text.
 */
namespace VimNetWork.Output
{
    public interface IStructuredOutputGenerator
    {
        void AddPair(string key, string value);
        void AddPair(string key, int value);
        string GetString();
    }
}
