using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace ReflectionStudio.Components.UserControls
{
    /// <summary>
    /// The base of a report document: the host creates the document, hands it its parameters
    /// through SetUp, and shows it.
    /// </summary>
    public class DocumentBase : UserControl
    {
        public virtual void SetUp(Dictionary<string, Object> dicParamater)
        {
        }
    }
}
