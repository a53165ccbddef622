/*
 * A structured node holding ordered clauses, result pins and two flags, isDeterminate and
 * isAssured, both false by default. Clauses and results grow through add methods or are swapped
 * wholesale through set methods.
 */
using System.Collections.Generic;

namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public class ConditionalNode : StructuredActivityNode {

        public List<Clause> clause = new List<Clause>();
        public bool isDeterminate = false;
        public bool isAssured = false;
        public List<OutputPin> result = new List<OutputPin>();

        public void addClause(Clause clause) {
            this.clause.Add(clause);
        }

        /// <summary>
        /// Keeps the caller's list instance, so changes the caller makes to it afterwards show up
        /// in this node's clauses; setResult behaves the same way.
        /// </summary>
        public void setClause(List<Clause> clauses) {
            clause = clauses;
        }

        public void setIsDeterminate(bool isDeterminate) {
            this.isDeterminate = isDeterminate;
        }

        public void setIsAssured(bool isAssured) {
            this.isAssured = isAssured;
        }

        public void addResult(OutputPin result) {
            this.result.Add(result);
        }

        public void setResult(List<OutputPin> outputs) {
            result = outputs;
        }
    }
}
