using System.Windows.Forms;

namespace CustomTools
{
    /// <summary>What a QuickView tab shows.</summary>
    public enum VIEW_TYPE
    {
        pdf,
        image,
        word,
        powerpoint,
        excel,
        dxf,
        threeD,
        info
    }

    /// <summary>A QuickView tab that remembers the file and part it shows.</summary>
    public class PreviewTabPage : TabPage
    {
        public string SourceFilePath = "";

        public string SourcePartNumber = "";

        public VIEW_TYPE Type;

        public PreviewTabPage(string text) : base(text)
        {
        }

        public string SOURCEFILEPATH
        {
            get
            {
                return SourceFilePath;
            }
            set
            {
                SourceFilePath = value;
            }
        }
    }
}
