using Microsoft.Extensions.Logging;
using UIAComWrapper;

namespace Plugins.Common
{
    /// <summary>
    /// Walks the automation tree of a window one rule per level, the first rule matching a child of
    /// the window element, to the element the last rule names.
    /// </summary>
    public class AutomationPath
    {
        private readonly AutomationNodeRule[] _nodeRules;

        private readonly ILogger _logger;

        private readonly bool _searchAllBranches;

        /// <param name="searchAllBranches">
        /// <c>True</c> to try every matching child of a level until the rest of the path is found,
        /// <c>false</c> to follow the first matching child only.
        /// </param>
        public AutomationPath(AutomationNodeRule[] nodeRules, ILogger logger, bool searchAllBranches)
        {
            _nodeRules = nodeRules;
            _logger = logger;
            _searchAllBranches = searchAllBranches;
        }

        public bool TestPath(nint windowHandle)
        {
            return FindElement(windowHandle) is not null;
        }

        /// <summary>
        /// Returns the text of the path's last element, or null when the path is not there.
        /// </summary>
        public string GetTextValue(nint windowHandle)
        {
            AutomationElement element = FindElement(windowHandle);
            return element is not null && element.TryGetCurrentPattern(ValuePattern.Pattern, out object pattern)
                ? ((ValuePattern)pattern).Current.Value
                : null;
        }

        private AutomationElement FindElement(nint windowHandle)
        {
            AutomationElement window = AutomationElement.FromHandle(windowHandle);
            AutomationElement element = window is null ? null : FindElement(window, 0);
            if (element is null)
            {
                _logger.LogDebug("Automation path not found in window {WindowHandle}", windowHandle);
            }

            return element;
        }

        private AutomationElement FindElement(AutomationElement parent, int level)
        {
            if (level == _nodeRules.Length)
            {
                return parent;
            }

            for (AutomationElement child = TreeWalker.ControlViewWalker.GetFirstChild(parent);
                 child is not null;
                 child = TreeWalker.ControlViewWalker.GetNextSibling(child))
            {
                if (!_nodeRules[level].Matches(child))
                {
                    continue;
                }

                AutomationElement found = FindElement(child, level + 1);
                if (found is not null || !_searchAllBranches)
                {
                    return found;
                }
            }

            return null;
        }
    }
}
