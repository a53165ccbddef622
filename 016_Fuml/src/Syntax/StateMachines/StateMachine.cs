/*
 * Behavior subtype that adds no members beyond an empty constructor.
 */
using Fuml.Syntax.CommonBehavior;

namespace Fuml.Syntax.StateMachines
{
    public class StateMachine : Behavior
    {
        public StateMachine()
        {

        }
    }
}
