namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
    }
}
