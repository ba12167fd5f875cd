/*
 * Design-time designer of the VisualStyler component. Its verb opens the .msstyles import dialog on
 * the designer's skins folder and loads the skin the dialog saved into the component's SkinFile, so
 * the form designer records the change; the add-in service, when the host offers one, is told of
 * the new style.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Windows.Forms;
using TelsaNex.VisualStyler.WinForms;
using TelsaNex.WinForms;

namespace TelsaNex.VisualStyler.Design
{
  internal class VisualStylerDesigner : ComponentDesigner
  {
    private DesignerVerbCollection _verbs;

    public override DesignerVerbCollection Verbs
    {
      get
      {
        if (_verbs == null)
        {
          _verbs = new DesignerVerbCollection(new DesignerVerb[] { new DesignerVerb("Import Microsoft Visual Style...", OnImportVisualStyle) });
        }
        return _verbs;
      }
    }

    private void OnImportVisualStyle(object sender, EventArgs e)
    {
      using (MsStyleImportForm form = new MsStyleImportForm())
      {
        form.SkinsFolder = DesignerPath.DefaultSkinFolder;
        if (form.ShowDialog() == DialogResult.OK && form.SelectedFile != null)
        {
          TypeDescriptor.GetProperties(Component)["SkinFile"].SetValue(Component, form.SelectedFile);
          IVisualStylerAddInService addIn = (IVisualStylerAddInService)GetService(typeof(IVisualStylerAddInService));
          if (addIn != null)
          {
            addIn.OnVisualStyleChanged(Component, Path.GetFileNameWithoutExtension(form.SelectedFile));
          }
        }
      }
    }
  }
}
