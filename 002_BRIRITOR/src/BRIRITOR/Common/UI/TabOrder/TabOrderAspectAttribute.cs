using System;

namespace BRIRITOR.Common.UI.TabOrder
{
    /// <summary>
    /// Marks a control whose tab order is set by the TabOrder aspect (ActivationPathControl).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TabOrderAspectAttribute : Attribute
    {
    }
}
