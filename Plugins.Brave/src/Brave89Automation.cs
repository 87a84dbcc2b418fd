using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Microsoft.Extensions.Logging;
using Plugins.Common;

namespace Plugins.Brave
{
    /// <summary>
    /// Reads the address bar of a Brave 89 to 141 window by walking a fixed chain of automation
    /// elements from the window handle.
    /// </summary>
    public class Brave89Automation : IAutomationDocumentRetreiver
    {
        private readonly AutomationPath _automationPath;

        private readonly ILogger<Brave89Automation> _logger;

        public Brave89Automation(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<Brave89Automation>();

            // Four panes, one fewer than for Brave 142, then toolbar, pane, group and the address
            // edit box.
            AutomationNodeRule[] nodeRules =
                [
                        new(UIAComWrapper.ControlType.Pane),
                        new(UIAComWrapper.ControlType.Pane),
                        new(UIAComWrapper.ControlType.Pane),
                        new(UIAComWrapper.ControlType.Pane),
                        new(UIAComWrapper.ControlType.ToolBar),
                        new(UIAComWrapper.ControlType.Pane),
                        new(UIAComWrapper.ControlType.Group),
                        new(UIAComWrapper.ControlType.Edit)
                ];

            _automationPath = new AutomationPath(nodeRules, _logger, true);
        }

        public bool TestRules(nint windowHandle)
        {
            _logger.LogDebug("[Brave] Test call");
            return _automationPath.TestPath(windowHandle);
        }

        public DocumentInfo GetDocumentFromProcess(nint windowHandle)
        {
            if (BraveHelpers.ParseWindowUrl(_automationPath.GetTextValue(windowHandle)) is { } url)
            {
                return new DocumentInfo
                {
                    DocumentGroupName = url.Host,
                    DocumentName = url.ToString(),
                    DocumentType = "Url"
                };
            }

            return null;
        }
    }
}
