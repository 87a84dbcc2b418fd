using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Microsoft.Extensions.Logging;
using Plugins.Common;

namespace Plugins.Brave
{
    /// <summary>
    /// Reads the address bar of a Brave 142 window by walking a fixed chain of automation elements
    /// from the window handle.
    /// </summary>
    public class Brave142Automation : IAutomationDocumentRetreiver
    {
        private readonly AutomationPath _automationPath;

        private readonly ILogger<Brave142Automation> _logger;

        public Brave142Automation(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<Brave142Automation>();

            // Five panes, toolbar, pane, group, then the edit box holding the address; Brave 143
            // needs one more leading pane, so the depth is version-specific.
            AutomationNodeRule[] nodeRules =
                [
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
            // Yields null when the path is not found or the text does not parse as a URL; the host
            // becomes the group, the full URL the document name.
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
