using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Microsoft.Extensions.Logging;
using Plugins.Common;

namespace Plugins.Brave
{
    /// <summary>
    /// Reads the address bar of a Brave 143 or later window through a fixed chain of automation
    /// elements.
    /// </summary>
    public class Brave143Automation : IAutomationDocumentRetreiver
    {
        private readonly AutomationPath _automationPath;

        private readonly ILogger<Brave143Automation> _logger;

        public Brave143Automation(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<Brave143Automation>();

            // Six leading panes, one more than for Brave 142, then toolbar, pane, group and the
            // address edit box; the order must match the live tree exactly.
            AutomationNodeRule[] nodeRules =
                [
                        new(UIAComWrapper.ControlType.Pane),
                        new(UIAComWrapper.ControlType.Pane),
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
            // Null when the address text is missing or not a valid URL; otherwise host is the
            // group and the full URL the document name.
            if (BraveHelpers.ParseWindowUrl(_automationPath.GetTextValue(windowHandle)) is { } url)
            {
                return new DocumentInfo
                {
                    DocumentGroupName = url.Host,
                    DocumentName = url.ToString(),
                    DocumentType = "Url",
                };
            }

            return null;
        }
    }
}
