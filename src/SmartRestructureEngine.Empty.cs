using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Word = Microsoft.Office.Interop.Word;

namespace WordPRIRENIA0AddIn
{
    public static partial class SmartRestructureEngine
    {
    }
}
