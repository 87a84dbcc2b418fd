using UIAComWrapper;

namespace Plugins.Common
{
    /// <summary>
    /// One level of an automation path: the control type the element must have and, optionally, a
    /// further condition on the element.
    /// </summary>
    public class AutomationNodeRule
    {
        private readonly ControlType _controlType;

        private readonly Func<AutomationElement, bool> _condition;

        public AutomationNodeRule(ControlType controlType, Func<AutomationElement, bool> condition = null)
        {
            _controlType = controlType;
            _condition = condition;
        }

        public bool Matches(AutomationElement element)
        {
            return element.Current.ControlType == _controlType && (_condition is null || _condition(element));
        }
    }
}
