using System;

namespace GARVELIO.MelveRel.CommonClass;

/// <summary>
/// Serializable with explicit values; renumbering would change the meaning of stored values.
/// </summary>
[Serializable]
public enum ArgumentType
{
	lookupExpressionSpecification = 0,
	lambdaExpressionSpecification = 1,
	booleanExpressionSpecification = 2,
	stringExpressionSpecification = 3,
	collectionExpressionSpecification = 4,

	// Named by the parts that use them.
	Look = 5,
	UsingExpression = 6,
	booleanLiteral = 7,
	// lambda argument (with parameter and body); distinct from the "THIS" UsingExpression
	usingExpression = 15,
	Class_ = 8,
	ValueBool = 9,
	Variable_ = 10,
	Bool_ = 11,
	Lambda = 12,
	Lookup_ = 13,
	UML_Lookup = 14
}
