/*
 * Declares three callbacks, two taking a designer host and component and one taking a component
 * and style name, none returning a value.
 */
using System.ComponentModel;
using System.ComponentModel.Design;

namespace TelsaNex.VisualStyler.Design
{
    public interface IVisualStylerAddInService
    {
        void OnCreateComponent(IDesignerHost designer, IComponent component);

        void OnRemoveComponent(IDesignerHost designer, IComponent component);

        void OnVisualStyleChanged(IComponent component, string styleName);
    }
}
