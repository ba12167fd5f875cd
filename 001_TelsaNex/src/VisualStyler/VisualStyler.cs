using System.Xml.XPath;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Hashtable = System.Collections.Hashtable;
using DesignerAttribute = System.ComponentModel.DesignerAttribute;
using DesignerCategoryAttribute = System.ComponentModel.DesignerCategoryAttribute;
using TelsaNex.UI.Interop;
using TelsaNex.VisualStyles;

namespace TelsaNex.VisualStyler
{
        public enum ShadowStyle
        {
                None,
                Small,
                Medium,
                Bold
        }

        public enum SkinMode
        {
                Manual,
                Automatic
        }
        
        public enum TargetControls
        {
                None,
                Forms,
                Controls,
                FormsAndControls
        }

        public enum ToolStripRenderStyle
        {
                System,
                Professional,
                Mixed,
                OfficeBlue,
                OfficeOlive,
                OfficeSilver,
                OfficeRoyale,
                OfficeAuto
        }
}
