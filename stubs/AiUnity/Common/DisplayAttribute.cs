// Stand-in for AiUnity.Common.Attributes.DisplayAttribute (AiUnity.Common asset): editor label/tooltip for a setting.
using System;

namespace AiUnity.Common.Attributes
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class DisplayAttribute : Attribute
    {
        public DisplayAttribute(string name, string tooltip, bool advanced, int order)
        {
            Name = name;
            Tooltip = tooltip;
            Advanced = advanced;
            Order = order;
        }

        public string Name { get; }
        public string Tooltip { get; }
        public bool Advanced { get; }
        public int Order { get; }
    }
}
