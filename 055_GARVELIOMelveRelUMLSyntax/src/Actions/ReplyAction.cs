using System.Collections.Generic;

namespace GARVELIO.MelveRel.UMLSyntax.Actions
{
    /// <summary>
    /// Answers a call accepted earlier: replyToCall names the call trigger, returnInformation is
    /// the pin with the value an AcceptCallAction put out, and replyValue the pins sent back.
    /// </summary>
    public class ReplyAction : Actions.Action_
    {
        public void setReplyToCall(GARVELIO.MelveRel.UMLSyntax.CommonBehavior.Trigger trigger)
        {
            this.replyToCall = trigger;
        }

        public void addReplyValue(Actions.InputPin replyValue)
        {
            this.replyValue.Add(replyValue);
        }

        public void setReturnInformation(Actions.InputPin returnInformation)
        {
            this.returnInformation = returnInformation;
        }

        public GARVELIO.MelveRel.UMLSyntax.CommonBehavior.Trigger replyToCall = null;
        public List<Actions.InputPin> replyValue = new List<Actions.InputPin>();
        public Actions.InputPin returnInformation = null;
    }
}
