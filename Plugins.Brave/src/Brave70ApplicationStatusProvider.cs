using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging;
using Plugins.Common;
using System.Text.RegularExpressions;
using UIAComWrapper;

namespace Plugins.Brave
{
    [ApplicationStatusProvider(ApplicationStatusCacheOption = ApplicationStatusCacheOption.None)]
    public partial class Brave70ApplicationStatusProvider : IApplicationStatusProvider
    {
        private readonly ILogger<Brave70ApplicationStatusProvider> _logger;
        private readonly Brave70TabGroupAutomation _brave70TabGroupAutomation;

        public Brave70ApplicationStatusProvider(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<Brave70ApplicationStatusProvider>();
            _brave70TabGroupAutomation = new Brave70TabGroupAutomation(loggerFactory);
        }

        /// <summary>
        /// An element without a name cannot carry a busy marker, so it reports not busy rather than
        /// failing.
        /// </summary>
        private bool IsBusy(nint windowHandle)
        {
            AutomationElement element = AutomationElement.FromHandle(windowHandle);
            if (element is null || string.IsNullOrEmpty(element.Current.Name))
            {
                return false;
            }

            try
            {
                // Errors while reading the title are logged and treated as not busy, so the status
                // falls back to running.
                return IsBusy(windowHandle, element.Current.Name);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Error in obtaining Brave application status.");
            }

            return false;
        }

        /// <summary>
        /// Returns null for non-Brave processes or versions below 70, leaving status to other
        /// providers.
        /// </summary>
        public ApplicationStatus? GetApplicationStatus(ActiveProcess process, nint windowHandle)
        {
            if (!IsBrave70(process.ProcessName, process.ProductMajorPart))
            {
                return null;
            }

            return IsBusy(windowHandle)
                ? ApplicationStatus.Busy
                : ApplicationStatus.Running;
        }

        /// <summary>
        /// Compares the automation name of the window with its plain window title to find the
        /// marker left after the browser name.
        /// </summary>
        private bool IsBusy(nint windowHandle, string elementName)
        {
            string browserName = BraveHelpers.ReadWindowTitle(windowHandle);
            if (browserName is null)
            {
                return false;
            }

            // When the name does not start with the title, only a trailing busy marker counts.
            if (!elementName.StartsWith(browserName, StringComparison.OrdinalIgnoreCase))
            {
                return elementName.EndsWith(BusyUnicodeHeader, StringComparison.OrdinalIgnoreCase);
            }

            string restOfElementName = elementName[browserName.Length..].Trim();
            // With a tab group icon present, the marker is expected at the end rather than the
            // start of the remaining text.
            if (IsTabGroup(windowHandle))
            {
                return restOfElementName.EndsWith(BusyUnicodeHeader, StringComparison.OrdinalIgnoreCase);
            }

            // Checking the regex first guarantees the remaining text is non-empty before its first
            // character is read.
            if (Regex.IsMatch(restOfElementName, TextAfterTitleRegEx))
            {
                char firstCharacter = restOfElementName[0];
                // Busy when the leading character is the busy marker.
                return firstCharacter == UnicodeBusyCharacter;
            }

            return false;
        }

        /// <summary>
        /// Returns true if is plugin for process name and version.
        /// </summary>
        /// <param name="name">The process name.</param>
        /// <param name="majorVersion">The process major version.</param>
        /// <returns><c>True</c> if is plugin process name and version number is 70 or higher, otherwise <c>false</c>.</returns>
        private static bool IsBrave70(string name, int? majorVersion)
        {
            return BraveHelpers.IsBraveProcess(name) && majorVersion is >= 70;
        }

        private bool IsTabGroup(nint windowHandle)
        {
            return _brave70TabGroupAutomation.TestRules(windowHandle);
        }

        /// <summary>
        /// Detects a tab group by finding, three panes down, a button whose name matches the tab
        /// group icon name.
        /// </summary>
        public class Brave70TabGroupAutomation
        {
            private readonly AutomationPath _automationPath;
            private readonly ILogger<Brave70TabGroupAutomation> _logger;

            public Brave70TabGroupAutomation(ILoggerFactory loggerFactory)
            {
                _logger = loggerFactory.CreateLogger<Brave70TabGroupAutomation>();

                AutomationNodeRule[] nodeRules =
                [
                    new AutomationNodeRule(UIAComWrapper.ControlType.Pane),
                    new AutomationNodeRule(UIAComWrapper.ControlType.Pane),
                    new AutomationNodeRule(UIAComWrapper.ControlType.Pane),
                    new AutomationNodeRule(UIAComWrapper.ControlType.Button, it => it.Current.Name == BraveTabGroupIconName)
                ];

                _automationPath = new AutomationPath(nodeRules, _logger, true);
            }

            public bool TestRules(nint windowHandle)
            {
                _logger.LogDebug("[Brave] Test tab group icon call");
                return _automationPath.TestPath(windowHandle);
            }
        }
    }
}
