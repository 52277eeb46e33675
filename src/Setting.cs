/*
 * Reads four path and address values from XmlFiles\Setting.xml under the application's startup
 * folder. Each getter loads and parses the file again on every access, so edits take effect on the
 * next read, and a missing or malformed file throws to the caller. Each static field only
 * remembers the last value found.
 */
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Xml.Linq;

namespace HelperCommon
{
    public static class Setting
    {
        private static string _DepartmentFilesPAth;

        public static string DepartmentFilesPAth
        {
            get
            {
                // Application.StartupPath comes from Windows Forms, so the path is built from the
                // executable's folder, not from the current directory.
                XDocument xmlDoc = XDocument.Load(Application.StartupPath+"\\XmlFiles\\Setting.xml");
                // Descendants matches the element at any depth, and the loop keeps overwriting, so
                // the last match in document order wins. With no match the field keeps what an
                // earlier read stored, or null on the first read.
                foreach (XElement tempItem in xmlDoc.Descendants("DepatmentFilePath"))
                {
                    _DepartmentFilesPAth = tempItem.Value;

                }
                return _DepartmentFilesPAth;
            }
            
        }
        private static string _CategoryFilesPAth;

        public static string CategoryFilesPAth
        {
            get {
                XDocument xmlDoc = XDocument.Load(Application.StartupPath + "\\XmlFiles\\Setting.xml");
                foreach (XElement tempItem in xmlDoc.Descendants("CategoryFilePath"))
                {
                    _CategoryFilesPAth = tempItem.Value;

                }
                return _CategoryFilesPAth;
            }
            
        }

        private static string _CategorySourceFilesPAth;

        public static string CategorySourceFilesPAth
        {
            get 
            { 
                XDocument xmlDoc = XDocument.Load(Application.StartupPath + "\\XmlFiles\\Setting.xml");
                foreach (XElement tempItem in xmlDoc.Descendants("CategorySourceFilePath"))
                {
                    _CategorySourceFilesPAth = tempItem.Value;

                }
                return _CategorySourceFilesPAth;
            }
            
        }

        private static string _CategoryFilesUrl;

        public static string CategoryFilesUrl
        {
            get 
            {
                XDocument xmlDoc = XDocument.Load(Application.StartupPath + "\\XmlFiles\\Setting.xml");
                foreach (XElement tempItem in xmlDoc.Descendants("CategoryFilesUrl"))
                {
                    _CategoryFilesUrl = tempItem.Value;

                }
                return _CategoryFilesUrl;
            }
            
        }
    }
}
