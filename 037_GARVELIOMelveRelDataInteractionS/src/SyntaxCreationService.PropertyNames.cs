namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation
{
    /// <summary>
    /// Names of the stored data properties that the action/activity builders read; each constant is
    /// the property name itself.
    /// </summary>
    public static class ExchangeAttrConstant
    {
        public const string association = "association";
        public const string body = "body";
        public const string bodyOutput = "bodyOutput";
        public const string classifier = "classifier";
        public const string decider = "decider";
        public const string endData = "endData";
        public const string inputElement = "inputElement";
        public const string isAssured = "isAssured";
        public const string isDestroyLinks = "isDestroyLinks";
        public const string isDestroyOwnedObjects = "isDestroyOwnedObjects";
        public const string isDeterminate = "isDeterminate";
        public const string mode = "mode";
        public const string operation = "operation";
        public const string outputElement = "outputElement";
        public const string predecessorClause = "predecessorClause";
        public const string regionAsInput = "regionAsInput";
        public const string regionAsOutput = "regionAsOutput";
        public const string result = "result";
        public const string successorClause = "successorClause";
        public const string target = "target";
        public const string test = "test";
    }

    /// <summary>
    /// Names of the stored data properties that the classifier, operation and constraint builders
    /// read, passed on as ToString(); each member's name is the property name.
    /// </summary>
    public enum UMLConstraintProperty
    {
        allowSubstitutable,
        bodyCondition,
        @class,
        classifier,
        concurrency,
        constrainingClassifier,
        datatype,
        general,
        generalization,
        generalizationSet,
        instance,
        @interface,
        isAbstract,
        isCovering,
        isDisjoint,
        isOrdered,
        isQuery,
        isSubstitutable,
        isUnique,
        lower,
        method,
        ownedTemplateSignature,
        parameteredElement,
        postCondition,
        powertype,
        preCondition,
        raisedException,
        redefinedOperation,
        specific,
        templateParameter,
        type,
        upper,
    }
}
