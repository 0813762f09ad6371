/*
 * Each GameplayActions builds its own map in its constructor. Enable and Disable switch all three
 * actions together, and none of them reacts to keys until Enable is called.
 */
using UnityEngine.InputSystem;

// The project's input actions: one map, Gameplay, with Move (W/A/S/D and the arrow keys), Jump (space) and
// Attack (j).
public class PlayerInputActions
{
    public GameplayActions Gameplay { get; } = new GameplayActions();

    public class GameplayActions
    {
        private readonly InputActionMap map = new InputActionMap("Gameplay");

        public InputAction Move { get; }
        public InputAction Jump { get; }
        public InputAction Attack { get; }

        public GameplayActions()
        {
            Move = map.AddAction("Move", InputActionType.Value);
            Move.AddCompositeBinding("2DVector")
                .With("Up", "<Keyboard>/w").With("Down", "<Keyboard>/s")
                .With("Left", "<Keyboard>/a").With("Right", "<Keyboard>/d");
            // A second 2DVector composite on the same action, so the WASD keys and the arrow keys
            // each drive Move.
            Move.AddCompositeBinding("2DVector")
                .With("Up", "<Keyboard>/upArrow").With("Down", "<Keyboard>/downArrow")
                .With("Left", "<Keyboard>/leftArrow").With("Right", "<Keyboard>/rightArrow");
            Jump = map.AddAction("Jump", binding: "<Keyboard>/space");
            Attack = map.AddAction("Attack", binding: "<Keyboard>/j");
        }

        public void Enable()
        {
            map.Enable();
        }

        public void Disable()
        {
            map.Disable();
        }
    }
}
