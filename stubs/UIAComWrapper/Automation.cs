// Stand-in for UIAComWrapper, the managed wrapper of Windows UI Automation: only the members the parts call.
// Each window's element tree comes from the JSON file that the UIA_TREE_FILE environment variable names:
//   { "<window handle>": { "name": "...", "children": [ { "type": "Pane", "children": [ ... ] },
//                                                       { "type": "Edit", "value": "github.com/a" } ] } }
// A node's "type" is a control type name (Window when left out), "value" the text its value pattern reads.
using System.Text.Json;

namespace UIAComWrapper
{
    public sealed class ControlType
    {
        public static readonly ControlType Window = new("Window"), Pane = new("Pane"), ToolBar = new("ToolBar"),
            Group = new("Group"), Edit = new("Edit"), Button = new("Button");

        private ControlType(string programmaticName) => ProgrammaticName = programmaticName;

        public string ProgrammaticName { get; }

        internal static ControlType ByName(string? name) => name is null
            ? Window
            : new[] { Window, Pane, ToolBar, Group, Edit, Button }.FirstOrDefault(t => t.ProgrammaticName == name) ?? new(name);
    }

    public sealed class AutomationElement
    {
        internal sealed class Node
        {
            public string? Type { get; set; }
            public string? Name { get; set; }
            public string? Value { get; set; }
            public List<Node> Children { get; set; } = new();
        }

        internal readonly Node TreeNode;
        internal readonly AutomationElement? Parent;

        internal AutomationElement(Node node, AutomationElement? parent)
        {
            TreeNode = node;
            Parent = parent;
        }

        /// <summary>The window's element from the tree file, or null when the file has no such window.</summary>
        public static AutomationElement? FromHandle(nint hwnd)
        {
            var file = Environment.GetEnvironmentVariable("UIA_TREE_FILE");
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                return null;
            var windows = JsonSerializer.Deserialize<Dictionary<string, Node>>(File.ReadAllText(file),
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            return windows != null && windows.TryGetValue(hwnd.ToString(), out var node) ? new AutomationElement(node, null) : null;
        }

        public AutomationElementInformation Current => new(TreeNode.Name ?? "", ControlType.ByName(TreeNode.Type));

        public bool TryGetCurrentPattern(AutomationPattern pattern, out object? patternObject)
        {
            patternObject = pattern == ValuePattern.Pattern && TreeNode.Value != null ? new ValuePattern(TreeNode.Value) : null;
            return patternObject != null;
        }

        public readonly struct AutomationElementInformation(string name, ControlType controlType)
        {
            public string Name { get; } = name;
            public ControlType ControlType { get; } = controlType;
        }
    }

    public sealed class TreeWalker
    {
        public static readonly TreeWalker ControlViewWalker = new();

        public AutomationElement? GetFirstChild(AutomationElement element) =>
            element.TreeNode.Children.Count > 0 ? new AutomationElement(element.TreeNode.Children[0], element) : null;

        public AutomationElement? GetNextSibling(AutomationElement element)
        {
            var siblings = element.Parent?.TreeNode.Children;
            var index = siblings?.IndexOf(element.TreeNode) ?? -1;
            return index >= 0 && index + 1 < siblings!.Count ? new AutomationElement(siblings[index + 1], element.Parent) : null;
        }
    }

    public sealed class AutomationPattern
    {
    }

    public sealed class ValuePattern(string value)
    {
        public static readonly AutomationPattern Pattern = new();

        public ValuePatternInformation Current { get; } = new(value);

        public readonly struct ValuePatternInformation(string value)
        {
            public string Value { get; } = value;
        }
    }
}
