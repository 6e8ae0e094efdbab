/*
 * Groups two public mutable fields: an untyped document reference and an integer count.
 */
namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        private sealed partial class FormatContext
        {
            public object doc;
            public int changes;
        }
    }
}
