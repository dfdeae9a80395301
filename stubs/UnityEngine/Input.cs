// A stand-in for the engine's Input System package: device controls by path, which the host sets,
// and actions that read the controls bound to them.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem;

public class InputControl
{
    static int changes;
    internal int changed;

    internal InputControl(string path) => name = path[(path.LastIndexOf('/') + 1)..];

    public string name { get; }
    public Vector2 value { get; private set; }

    // A button's value is its x: 1 pressed, 0 released.
    public void Set(Vector2 newValue)
    {
        value = newValue;
        changed = ++changes;
    }
}

public static class InputSystem
{
    static readonly Dictionary<string, InputControl> controls = new();

    public static InputControl FindControl(string path) =>
        controls.TryGetValue(path, out InputControl control) ? control : controls[path] = new InputControl(path);
}

public class InputAction
{
    // One control each, or the up, down, left and right keys of a 2D vector composite.
    readonly List<InputControl[]> bindings = new();
    bool enabled;

    public InputAction(string name) => this.name = name;

    public string name { get; }

    // The actuated control set last; null when none is, or while disabled.
    public InputControl activeControl => !enabled ? null
        : bindings.SelectMany(b => b).Where(c => c.value.magnitude > 0).OrderBy(c => c.changed).LastOrDefault();

    public void AddBinding(string path) => bindings.Add(new[] { InputSystem.FindControl(path) });

    public void AddCompositeBinding(string up, string down, string left, string right) =>
        bindings.Add(new[] { up, down, left, right }.Select(InputSystem.FindControl).ToArray());

    public void Enable() => enabled = true;
    public void Disable() => enabled = false;

    public TValue ReadValue<TValue>() where TValue : struct
    {
        InputControl control = activeControl;
        InputControl[] b = control == null ? null : bindings.First(c => c.Contains(control));
        Vector2 value = b == null ? default
            : b.Length == 1 ? b[0].value
            : new Vector2(b[3].value.x - b[2].value.x, b[0].value.x - b[1].value.x).normalized;
        return typeof(TValue) == typeof(float) ? (TValue)(object)value.x : (TValue)(object)value;
    }
}
