// Stand-in for Word's start: opens the .docx given on the command line (or a new document) in
// the Word stand-in and loads the add-in into a window, as Word does.
using System;
using System.IO;
using System.Windows.Forms;

namespace WordHost
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            var word = new WordStub.Application();
            if (args.Length > 0) word.Documents.Open(Path.GetFullPath(args[0]));
            else word.Documents.Add();
            System.Windows.Forms.Application.Run(new HostWindow(word));
        }
    }
}
