/*
 * Holds a document reference together with an integer change counter.
 */
namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        private sealed partial class DocCtx
        {
            public object doc;
            public int changes;
        }
    }
}
