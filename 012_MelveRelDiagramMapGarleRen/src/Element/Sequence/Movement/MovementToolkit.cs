/*
 * Stores the active movement object and its mode in the diagram's key-value store so drag handlers
 * can fetch them later. InitMovement reuses the stored movement when it already has the right type
 * for the requested mode, otherwise it creates one, and then records both entries. The overload
 * taking an element also hands that element to the movement. GetMovement reads the entries back,
 * and Clear calls the movement's Clear before removing both entries.
 */
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Fragment;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline;
using MelveRel.DiagramMap.Core.Interface;
using System.Linq;
using System;
using Avalonia;
using Avalonia.Controls;
using MelveRel.DiagramMap.Core.Common;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.Movement
{
    public static class MovementToolkit
    {
        private static readonly string KEY_MOVEMENT;
        private static readonly string KEY_MOVEMENT_MODE;

        /// <summary>
        /// New GUID strings serve as the keys; because they are private, the entries can be reached
        /// only through these methods.
        /// </summary>
        static MovementToolkit()
        {
            KEY_MOVEMENT_MODE = System.Guid.NewGuid().ToString();
            KEY_MOVEMENT = System.Guid.NewGuid().ToString();
        }

        private static void SetMovementMode(this IDiagram dgm, MovementMode movementMode)
        {
            if (dgm == null)
                return;

            dgm.AddKeyValue(KEY_MOVEMENT_MODE, movementMode);
        }

        public static MovementMode GetMovementMode(this IDiagram dgm)
        {
            object mode = dgm.GetValue(KEY_MOVEMENT_MODE);
            // An absent entry reads as MovementMode.None; a stored value of another type would
            // throw on the unboxing cast.
            if (mode != null)
                return (MovementMode)mode;
            return MovementMode.None;
        }

        public static IElementMovement InitMovement(this IDiagram dgm, MovementMode mode)
        {
            // get movement
            IElementMovement movement = GetMovement(dgm, mode);

            // Example: a stored LifelineMovement with mode Message is replaced by a new
            // MessageMovement, while a stored MessageMovement is kept along with its collected
            // state. Any other mode, including None, gives null.
            switch (mode)
            {
                case MovementMode.Message:
                    if (!(movement is MessageMovement))
                        movement = new MessageMovement(dgm);
                    break;
                case MovementMode.Lifeline:
                    if (!(movement is LifelineMovement))
                        movement = new LifelineMovement(dgm);
                    break;
                case MovementMode.Fragment:
                    if (!(movement is FragmentMovement))
                        movement = new FragmentMovement(dgm);
                    break;
                case MovementMode.MultipleElements:
                    if (!(movement is MultipleSelectionMovement))
                        movement = new MultipleSelectionMovement(dgm);
                    break;
                default:
                    movement = null;
                    break;
            }

            // add key-value: Movement Mode
            SetMovementMode(dgm, mode);

            // add key-value: Movement
            if (movement != null)
                dgm.AddKeyValue(KEY_MOVEMENT, movement);
            else
                dgm.DeleteKeyValue(KEY_MOVEMENT);

            // The mode entry is written even for an unsupported mode, while the movement entry is
            // deleted whenever movement is null, so no stale movement remains.
            return movement;
        }

        /// <summary>
        /// SetMouseClickedElement is skipped when the mode yields no movement, so the element is
        /// then ignored.
        /// </summary>
        public static IElementMovement InitMovement(this IDiagram dgm, MovementMode mode, IElement ele)
        {
            // initialize the movement
            IElementMovement movement = InitMovement(dgm, mode);

            // set mouse clicked element
            if (movement != null)
                movement.SetMouseClickedElement(ele);

            return movement;
        }

        public static IElementMovement GetMovement(this IDiagram dgm)
        {
            return dgm.GetValue(KEY_MOVEMENT) as IElementMovement;
        }

        public static IElementMovement GetMovement(this IDiagram dgm, MovementMode mode)
        {
            // Returns null unless the stored object has the type tied to mode, so asking for the
            // wrong mode gives null rather than the current movement.
            object move = dgm.GetValue(KEY_MOVEMENT);
            switch (mode)
            {
                case MovementMode.Message:
                    return move as MessageMovement;
                case MovementMode.Lifeline:
                    return move as LifelineMovement;
                case MovementMode.Fragment:
                    return move as FragmentMovement;
                case MovementMode.MultipleElements:
                    return move as MultipleSelectionMovement;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Whether any lifeline is selected in the diagram
        /// </summary>
        public static bool IsLifelinesSelected(this IDiagram dgm)
        {
            // True as soon as any selected element is a Lifeline.
            return dgm.Selections.FirstOrDefault(s => s is Lifeline.Lifeline) != null;
        }

        public static void Clear(this IDiagram dgm)
        {
            // The movement is cleared first and then both entries are removed; after this
            // GetMovementMode reports None.
            IElementMovement movement = GetMovement(dgm);
            if (movement != null)
                movement.Clear();

            dgm.DeleteKeyValue(KEY_MOVEMENT);
            dgm.DeleteKeyValue(KEY_MOVEMENT_MODE);
        }
    }
}
