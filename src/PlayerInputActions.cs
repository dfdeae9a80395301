/*
 * Groups four actions in one Player map, each bound to a keyboard or mouse control and to a
 * gamepad control, and turns them all on or off together; until Enable runs, no action reports a
 * value.
 */
using UnityEngine.InputSystem;

/// <summary>
/// The project's input actions, as the Input System generates them from the project's input action
/// asset: map Player with Move, Look, Fire and GetMenu.
/// </summary>
public class PlayerInputActions
{
    public PlayerActions Player { get; } = new PlayerActions();

    public void Enable()
    {
        Player.Enable();
    }

    public void Disable()
    {
        Player.Disable();
    }

    public class PlayerActions
    {
        public InputAction Move = new InputAction("Move");
        public InputAction Look = new InputAction("Look");
        public InputAction Fire = new InputAction("Fire");
        public InputAction GetMenu = new InputAction("GetMenu");

        public PlayerActions()
        {
            // The composite's order is up, down, left, right, so Move reads (D − A, W − S)
            // normalized: W with D gives about (0.71, 0.71).
            Move.AddCompositeBinding("<Keyboard>/w", "<Keyboard>/s", "<Keyboard>/a", "<Keyboard>/d");
            Move.AddBinding("<Gamepad>/leftStick");
            Look.AddBinding("<Mouse>/position");
            Look.AddBinding("<Gamepad>/rightStick");
            Fire.AddBinding("<Mouse>/leftButton");
            Fire.AddBinding("<Gamepad>/buttonSouth");
            GetMenu.AddBinding("<Keyboard>/escape");
            GetMenu.AddBinding("<Gamepad>/start");
        }

        /// <summary>
        /// A new array on each call, always in this order.
        /// </summary>
        public InputAction[] All => new[] { Move, Look, Fire, GetMenu };

        public void Enable()
        {
            foreach (InputAction action in All)
                action.Enable();
        }

        public void Disable()
        {
            foreach (InputAction action in All)
                action.Disable();
        }
    }
}
