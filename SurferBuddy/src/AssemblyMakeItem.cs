/*
 * Plain record of one row's index, part, folder, assembly path and BOM, mp4 and html flags.
 */
namespace SurferBuddy
{
    public class AssemblyMakeItem
    {
        public int RowIndex;
        public string PartNumber;
        public string PartFolder;
        public string AssemblyPath;
        public bool NeedBom;
        public bool NeedMp4;
        public bool NeedHtml;
    }
}
