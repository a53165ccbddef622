using System;


namespace MelveRel.Engine.Scxml2
{
    [Serializable]
    public class Builtin
    {

        /// <summary>
        /// for static evaluation: only one global context
        /// </summary>
        /// <param name="context"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public static bool IsMember(IContext context, String state)
        {
            // Reads the status that GetSystemContext stored under "status" in the platform
            // variables; the cast fails if that entry holds anything other than a Status.
            Status status = (Status)context.GetSystemContext().GetPlatformVariables()["status"];
            return status.IsInState(state);
        }
    }
}
